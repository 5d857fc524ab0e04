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

		/// <summary>The whole file, or null when it cannot be read.</summary>
		public static byte[] ReadBinaryFile(string path)
		{
			try {
				return File.ReadAllBytes(path);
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
