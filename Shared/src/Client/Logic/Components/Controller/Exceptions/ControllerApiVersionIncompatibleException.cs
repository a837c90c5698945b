using System;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{   
    /// <summary>
    /// Exception to be used with a controller error response. Analogue to <see cref="ApiVersionIncompatibleException"/> 
    /// but with further information included
    /// </summary>
    public class ControllerApiVersionIncompatibleException : ApiVersionIncompatibleException
    {
        /// <summary>
        /// Maximum version supported by the Controller
        /// </summary>
        public int MaxVersion { get; }

        /// <summary>
        /// Minimum version supported by the Controller
        /// </summary>
        public int MinVersion { get; }

        /// <summary>
        /// errorContract must not be null; its supported version range is copied at construction.
        /// </summary>
        public ControllerApiVersionIncompatibleException(string message, Exception e, ControllerErrorContract errorContract) : base(message, e)
        {
            MaxVersion = errorContract.MaxSupportedVersion;
            MinVersion = errorContract.MinSupportedVersion;
        }
    }
}
