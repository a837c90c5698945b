/*
 * Byte order flag stored in one byte, with LittleEndian as 0 and BigEndian as 1.
 */
namespace Shared.Websocket.ByteExtensions
{
	internal enum ByteOrder : byte
	{
		LittleEndian = 0,
		BigEndian = 1,
	}
}
