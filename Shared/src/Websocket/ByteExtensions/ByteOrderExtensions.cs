/*
 * Extension methods that read and write 16- and 64-bit integers in a chosen byte order. They swap
 * bytes through ToHostOrder whenever that order differs from the machine's.
 */
using System;

namespace Shared.Websocket.ByteExtensions
{
    static class ByteOrderExtensions
    {
        public static bool IsHostOrder(this ByteOrder order)
        {
            var isLittleEndian = BitConverter.IsLittleEndian;
            // True when the requested order is the one BitConverter uses on this machine.
            return (isLittleEndian == (order == ByteOrder.LittleEndian));
        }

        public static ushort ToUInt16(this byte[] data, ByteOrder order)
        {
            // Only the first two bytes are read; a shorter array throws in Array.Copy.
            return BitConverter.ToUInt16(ToHostOrder(data, 2, order), 0);
        }

        public static ulong ToUInt64(this byte[] data, ByteOrder order)
        {
            return BitConverter.ToUInt64(ToHostOrder(data, 8, order), 0);
        }

        public static byte[] ToByteArray(this ushort value, ByteOrder order)
        {
            // Example: 0x0102 in big-endian order on a little-endian host gives bytes 02 01 from
            // GetBytes, which are reversed to 01 02.
            return ToHostOrder(BitConverter.GetBytes(value), 2, order);
        }

        public static byte[] ToByteArray(this long value, ByteOrder order)
        {
            return ToHostOrder(BitConverter.GetBytes(value), 8, order);
        }

        public static int ToBit(this bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// The first length bytes, reversed unless the order is the host's (the same swap works
        /// both ways).
        /// </summary>
        private static byte[] ToHostOrder(byte[] data, int length, ByteOrder order)
        {
            var bytes = new byte[length];
            Array.Copy(data, bytes, length);
            if (!order.IsHostOrder())
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
