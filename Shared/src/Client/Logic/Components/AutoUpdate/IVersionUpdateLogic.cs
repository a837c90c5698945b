/*
 * Triggers an update from a URL, reports whether one is pending, and starts it.
 */
using System;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public interface IVersionUpdateLogic
    {
        bool TriggerVersionUpdate(string url);
        bool HasPendingVersionUpdate();
        bool StartUpdating();
    }
}
