/*
 * Parameterless callback signature for notifying that DNS settings changed.
 */
namespace Shared.Client.Logic.Components.Controller
{
    public delegate void DnsSettingsChanged();
}
