/*
 * Serializable description of one ring-fence rule (name, action, protocol, direction, hosts and
 * ports) with value-style equality and a labelled ToString.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Provider.Contracts
{
    [DataContract]
    public class RingfenceContract
    {
        /// <summary>
        /// Unlike the other members this is a field, and DataMember serializes fields as well.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name;

        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "direction")]
        public string Direction { get; set; }

        [DataMember(Name = "hosts")]
        public List<string> Hosts { get; set; }

        [DataMember(Name = "ports")]
        public List<string> Ports { get; set; }

        private bool Equals(RingfenceContract other)
        {
            return string.Equals(Name, other.Name) && string.Equals(Action, other.Action) && string.Equals(Protocol, other.Protocol) && string.Equals(Direction, other.Direction) && Equals(Hosts, other.Hosts) && Equals(Ports, other.Ports);
        }

        /// <summary>
        /// An exact runtime type match is required, so a derived instance never equals a base one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((RingfenceContract) obj);
        }

        /// <summary>
        /// A null field contributes 0. Each step multiplies by 397 and XORs in the next field, and
        /// unchecked lets it wrap. Example: with only Name set the result is Name's hash times 397
        /// to the fifth power, wrapped to 32 bits.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Protocol != null ? Protocol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Direction != null ? Direction.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Hosts != null ? Hosts.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Ports != null ? Ports.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Yields "Name: x, Action: y, ..." with each label before its value; a null value prints
        /// as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}, {10}: {11}", "Name", Name, "Action", Action, "Protocol", Protocol, "Direction", Direction, "Hosts", Hosts, "Ports", Ports);
        }
    }
}
