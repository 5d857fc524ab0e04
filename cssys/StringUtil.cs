using System;
using System.Globalization;
using System.IO;

namespace cssys
{
	public static class StringUtil
	{
		/// <summary>The folder of the running program.</summary>
		public static string GetModuleDir()
		{
			return AppContext.BaseDirectory.TrimEnd('/', '\\');
		}

		public static string GetTemporaryDir()
		{
			return Path.GetTempPath().TrimEnd('/', '\\');
		}

		/// <summary>The full path with . and .. resolved.</summary>
		public static string PathNormalize(string path)
		{
			return Path.GetFullPath(path);
		}

		public static string StringFromDate(DateTime date)
		{
			return date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}

	public static class SCulture
	{
		/// <summary>The two-letter region code of the current culture, "jp" for Japanese.</summary>
		public static string GetRegionCode()
		{
			var culture = CultureInfo.CurrentCulture;
			if (culture.TwoLetterISOLanguageName == "ja")
				return "jp";
			try {
				return new RegionInfo(culture.Name).TwoLetterISORegionName.ToLowerInvariant();
			} catch (ArgumentException) {
				return "us";
			}
		}
	}
}
