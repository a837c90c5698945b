using System;
using System.Reflection;

namespace Shared.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Checks if object is empty.
        ///     Note: Currently this method only checks strings objects since there is no use for it with other objects atm.
        ///     If you used it for another type and it fails - please add support here.
        /// </summary>
        /// <param name="instance">Object instance.</param>
        /// <returns>True if object is assumed empty.</returns>
        public static bool IsEmpty(this object instance)
        {
            // Only public instance properties are read, and only string values count as content. A
            // property of any other type is treated as empty, and a null instance throws.
            foreach (var prop in instance.GetType().GetProperties())
            {
                if (!string.IsNullOrEmpty(prop.GetValue(instance) as string))
                {
                    return false;
                }
            }

            // An object with no string properties, or only null or empty ones, counts as empty.
            return true;
        }
    }
}
