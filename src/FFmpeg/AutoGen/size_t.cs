/*
 * Declares a struct named size_t that holds one unsigned 32-bit field, value.
 */
namespace FFmpeg.AutoGen
{
	public struct size_t
	{
		public uint value;
	}
}
