/*
 * Immutable value describing one gateway entry, serialized under the DataContract names id,
 * address, protocol and weight. Equality compares all four fields, strings by ordinal value, and
 * the == and != operators use that same comparison, so copies with equal fields match as
 * dictionary keys.
 */
using System;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
    [DataContract]
    public struct Gateway
    {
        [DataMember(Name = "id")]
        public readonly string Id;

        [DataMember(Name = "address")]
        public readonly string Address;

        [DataMember(Name = "protocol")]
        public readonly string Protocol;

        [DataMember(Name = "weight")]
        public readonly int Weight;

        public Gateway(
            string id,
            string address,
            string protocol,
            int weight)
        {
            Id = id;
            Address = address;
            Protocol = protocol;
            Weight = weight;
        }

        public override string ToString()
        {
            return $"Id: {Id}, Address: {Address}, Protocol: {Protocol}, Weight: {Weight}";
        }

        #region Equals

        private bool Equals(Gateway other)
        {
            return Weight == other.Weight && string.Equals(Protocol, other.Protocol) && string.Equals(Address, other.Address) && string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            // A null or non-Gateway argument is never equal.
            if (!(obj is Gateway))
            {
                return false;
            }

            return Equals((Gateway)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds the fields in with multiplier 397, letting overflow wrap; a null string
                // adds 0. Example: Weight 2 with all strings null gives 794, then 315218, then
                // 125141546.
                var hashCode = Weight;
                hashCode = (hashCode * 397) ^ (Protocol != null ? Protocol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Address != null ? Address.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Id != null ? Id.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(Gateway left, Gateway right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Gateway left, Gateway right)
        {
            return !left.Equals(right);
        }

        #endregion Equals
    }
}
