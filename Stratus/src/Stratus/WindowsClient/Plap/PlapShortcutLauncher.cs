/*
 * Handles a shortcut URL by starting the configured executable in the current user's session, with
 * a utility -o argument carrying the URL, and then waiting on that process.
 */
using System;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;
using Windows.Shared.Utils;

namespace Stratus.WindowsClient.Plap
{
    public class PlapShortcutLauncher : IShortcutHandler
    {
        private readonly string _servicePath;

        public PlapShortcutLauncher(string servicePath)
        {
            _servicePath = servicePath;
        }

        public bool HandleUrl(string url)
        {
            try
            {
                // Returns true once start and wait return without throwing; an exception from
                // either is logged and gives false.
                ProcessExtensions.WaitForProcess(ProcessExtensions.StartProcessAsCurrentUser(_servicePath, GetLaunchString(url), null, false), 60000);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Failed to launch application as user $" + e.Message);
                return false;
            }
        }

        private string GetLaunchString(string url)
        {
            // Quotes become %22 so they stay inside the quoted argument: a"b gives ` utility -o
            // "a%22b"`, and a null URL gives an empty quoted value.
            return " utility -o \"" + url?.Replace("\"", "%22") + "\"";
        }
    }
}
