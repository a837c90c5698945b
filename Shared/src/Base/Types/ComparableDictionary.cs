/*
 * Dictionary whose Equals compares contents through the ContentEquals extension; only another
 * ComparableDictionary can compare equal, and null or other types give false.
 */
using System.Collections.Generic;
using Shared.Extensions;

namespace Shared.Base.Types
{
    public class ComparableDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// The base constructor copies the given entries into this instance.
        /// </summary>
        public ComparableDictionary(Dictionary<string, object> dictionary) : base(dictionary)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var otherDictionary = obj as ComparableDictionary;
            return otherDictionary != null && Equals(otherDictionary);
        }

        protected bool Equals(ComparableDictionary other)
        {
            return other.ContentEquals(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
