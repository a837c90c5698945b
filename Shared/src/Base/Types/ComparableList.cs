/*
 * String list whose Equals compares contents through the ContentEquals extension; only another
 * ComparableList can be equal, and null or other types give false.
 */
using System.Collections.Generic;
using Shared.Extensions;

namespace Shared.Base.Types
{
    public class ComparableList : List<string>
    {
        public ComparableList()
        {
        }

        /// <summary>
        /// The base constructor copies the given items into this list.
        /// </summary>
        public ComparableList(IEnumerable<string> list) : base(list)
        {
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }

            var otherList = obj as ComparableList;
            return otherList != null && Equals(otherList);
        }

        protected bool Equals(ComparableList other)
        {
            return other.ContentEquals(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
