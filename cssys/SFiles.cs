using System;
using System.IO;

namespace cssys
{
	public static class SFiles
	{
		/// <summary>The whole file as UTF-8 text, or null when it cannot be read.</summary>
		public static string ReadTextFile(string path)
		{
			try {
				return File.ReadAllText(path);
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>The first length bytes of the file (-1: the whole file), or null when it cannot be read.</summary>
		public static byte[] ReadBinaryFile(string path, int length = -1)
		{
			try {
				var data = File.ReadAllBytes(path);
				return length < 0 || length >= data.Length ? data : data[..length];
			} catch (Exception) {
				return null;
			}
		}

		public static bool WriteBinaryFile(string path, byte[] data)
		{
			try {
				File.WriteAllBytes(path, data);
				return true;
			} catch (Exception) {
				return false;
			}
		}
	}
}
