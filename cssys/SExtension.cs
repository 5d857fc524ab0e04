namespace cssys
{
	public static class SExtension
	{
		/// <summary>Backslashes turned into slashes.</summary>
		public static string ToSlash(this string path)
		{
			return path?.Replace('\\', '/');
		}

		/// <summary>The extension without the dot, in lower case ("" when there is none).</summary>
		public static string GetFileExtension(this string path)
		{
			return System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
		}
	}
}
