namespace cssys
{
	public static class SExtension
	{
		/// <summary>Backslashes turned into slashes.</summary>
		public static string ToSlash(this string path)
		{
			return path?.Replace('\\', '/');
		}

		/// <summary>The folder part of a path, with slashes.</summary>
		public static string GetDirName(this string path)
		{
			return System.IO.Path.GetDirectoryName(path)?.ToSlash();
		}

		/// <summary>The text with its first letter in lower case ("Add" gives "add").</summary>
		public static string FirstLower(this string text)
		{
			return string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
		}

		/// <summary>The type's name with its namespace, generic arguments written as in C# (System.Collections.Generic.List&lt;System.String&gt;).</summary>
		public static string SpaceName(this System.Type type)
		{
			if (!type.IsGenericType)
				return type.FullName ?? type.Name;
			var name = type.GetGenericTypeDefinition().FullName;
			name = name.Substring(0, name.IndexOf('`'));
			return name + "<" + string.Join(", ", System.Linq.Enumerable.Select(type.GetGenericArguments(), SpaceName)) + ">";
		}

		/// <summary>The extension without the dot, in lower case ("" when there is none).</summary>
		public static string GetFileExtension(this string path)
		{
			return System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
		}
	}
}
