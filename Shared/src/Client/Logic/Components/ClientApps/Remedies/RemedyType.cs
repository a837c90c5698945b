/*
 * Wraps the remedy type strings in a small value type that is compared by its Value string.
 * GetRemedyType maps a raw string to one of the static kinds, and any unmatched string, null
 * included, becomes Unknown.
 */
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Remedies
{
    public class RemedyType
    {
        private RemedyType(string value)
        {
            Value  = value;
        }

        public string Value { get; }
        
        /// <summary>
        /// Each access builds a new instance, so compare kinds with Equals or IsDisplayMessage.
        /// Never use ==, which checks reference identity here.
        /// </summary>
        public static RemedyType DisplayMessage => new RemedyType("DisplayMessage");
        public static RemedyType Otp => new RemedyType("OtpAuthentication");
        public static RemedyType Password => new RemedyType("Reason");
        public static RemedyType Reason => new RemedyType("PasswordAuthentication");
        public static RemedyType Unknown => new RemedyType("Unknown");
        
        public bool IsDisplayMessage()
        {
            return Value == DisplayMessage.Value;
        }
        
        /// <summary>
        /// Reads only the remedy's Type; Active and Params play no part.
        /// </summary>
        public static RemedyType GetRemedyType(ClientAppRemedy appRemedy)
        {
            return GetRemedyType(appRemedy.Type);
        }
        
        public static RemedyType GetRemedyType(string type)
        {
            switch (type)
            {
                case "DisplayMessage":
                    return DisplayMessage;
                case "OtpAuthentication":
                    return Otp;
                case "Reason":
                    return Reason;
                case "PasswordAuthentication":
                    return Password;
                default:
                    return Unknown;
            }
        }
        
        public override bool Equals(object obj)
        {
            return obj is RemedyType type && type.Value == Value;
        }

        public override int GetHashCode()
        {
            // Hashes by Value to stay consistent with Equals; a null Value hashes to 0.
            return Value?.GetHashCode() ?? 0;
        }
    }
}
