/*
 * OTP contract whose constructor sets the inherited Type to "Radius" and adds a State field
 * serialized as state; ToString shows only State.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RadiusOtpContract : OtpContract
    {
        public RadiusOtpContract() : base()
        {
            Type = "Radius";
        }
        
        [DataMember(Name = "state")]
        public string State;

        public override string ToString()
        {
            return "State: " + State;
        }
    }
}
