using System;

namespace Shared.Websocket.ByteExtensions
{
    static class ByteOrderExtensions
    {
        /// <summary>
        /// True when the given order matches this machine's byte order.
        /// </summary>
        public static bool IsHostOrder(this ByteOrder order)
        {
            var isLittleEndian = BitConverter.IsLittleEndian;
            return (isLittleEndian == (order == ByteOrder.LittleEndian));
        }
    }
}
