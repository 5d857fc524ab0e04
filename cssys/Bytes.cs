using System;
using System.IO.Hashing;
using K4os.Compression.LZ4;

namespace cssys
{
	public static class XXHash
	{
		/// <summary>32-bit xxHash (seed 0) of data[offset..].</summary>
		public static int GetXXHash(byte[] data, int offset = 0)
		{
			return unchecked((int)XxHash32.HashToUInt32(data.AsSpan(offset)));
		}
	}

	public static class SLZ4
	{
		/// <summary>LZ4 block with the original length in front; highCompression picks the HC level.</summary>
		public static byte[] Compress(byte[] data, bool highCompression)
		{
			return LZ4Pickler.Pickle(data, highCompression ? LZ4Level.L09_HC : LZ4Level.L00_FAST);
		}

		public static byte[] Decompress(byte[] data)
		{
			return LZ4Pickler.Unpickle(data);
		}
	}

	public static class BytesUtil
	{
		public static byte[] CatBytes(byte[] a, byte[] b)
		{
			var result = new byte[a.Length + b.Length];
			Buffer.BlockCopy(a, 0, result, 0, a.Length);
			Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
			return result;
		}
	}
}
