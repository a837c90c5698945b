/*
 * Pairs a controller URI with an optional SPA configuration and presents the URI for display and
 * hashing.
 */
using System;
using Shared.Client.Spa;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class ControllerUrl 
    {
        public readonly Uri Url;
        public readonly SpaConfig Spa;

        public ControllerUrl(Uri url, SpaConfig spa = null)
        {
            Url = url;
            Spa = spa;
        }

        public override string ToString() =>
            Url.ToString();

        /// <summary>
        /// Only the URL feeds the hash, through GetStableHashCode on its string, so the SPA
        /// configuration has no effect on it. A null URL hashes to 0.
        /// </summary>
        public override int GetHashCode()=>
            Url?.ToString().GetStableHashCode() ?? 0;
            

    }
}
