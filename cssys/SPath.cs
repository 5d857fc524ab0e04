/*
 * Wraps a path string as given and computes its name, folder, extension and full form when asked;
 * only IsExists touches the file system. Equality and hashing use the full path with slashes, so
 * different spellings of one file are equal. The string conversion and ToString return the text as
 * given.
 */
using System;

namespace cssys
{
	/// <summary>A file or folder path as given, with its parts.</summary>
	public class SPath
	{
		private readonly string _path;

		public SPath(string path)
		{
			// A null path becomes "", so no member sees null, and FullPath resolves "" to the
			// current folder.
			_path = path ?? "";
		}

		public static SPath FromPath(string path)
		{
			return new SPath(path);
		}

		/// <summary>The local path of a file URI; for other URIs, the URI's path.</summary>
		public static SPath FromUri(Uri uri)
		{
			// File URIs give their local path, other absolute URIs their unescaped path part, and
			// relative URIs their text as written.
			return new SPath(uri.IsAbsoluteUri ? (uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath)) : uri.OriginalString);
		}

		/// <summary>relative under the user's application data folder.</summary>
		public static SPath FromApplicationDataDirectoryBase(string relative)
		{
			return new SPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), relative));
		}

		public static bool IsFullPath(string path)
		{
			return System.IO.Path.IsPathRooted(path);
		}

		public string Path => _path;
		/// <summary>
		/// Trailing separators are trimmed first, so for "a/b/" Name is "b" and Directory is "a".
		/// </summary>
		public string Name => System.IO.Path.GetFileName(_path.TrimEnd('/', '\\'));
		public string Directory => System.IO.Path.GetDirectoryName(_path.TrimEnd('/', '\\'));
		/// <summary>The extension without the dot.</summary>
		public string Extension => System.IO.Path.GetExtension(_path).TrimStart('.');
		public string FullPath => System.IO.Path.GetFullPath(_path.Length == 0 ? "." : _path);
		public string SlashedFullPath => FullPath.ToSlash();
		public bool IsExists => System.IO.File.Exists(FullPath) || System.IO.Directory.Exists(FullPath);
		public bool IsRelative => !IsFullPath(_path);
		public bool IsWildcard => Name.IndexOfAny(new[] { '*', '?' }) >= 0;

		public static implicit operator string(SPath path)
		{
			return path?._path;
		}

		public override bool Equals(object obj)
		{
			// The comparison is ordinal and therefore case-sensitive, and a relative path is
			// resolved against the current folder each time it is compared.
			return obj is SPath other && other.SlashedFullPath == SlashedFullPath;
		}

		public override int GetHashCode()
		{
			return SlashedFullPath.GetHashCode();
		}

		public override string ToString()
		{
			return _path;
		}
	}
}
