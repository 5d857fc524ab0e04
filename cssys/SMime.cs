/*
 * Maps a file path's extension to a MIME type through a fixed table and one shared instance.
 * GetFileExtension takes the extension without its dot and in lower case, so "Index.HTML" finds
 * text/html.
 */
using System.Collections.Generic;

namespace cssys
{
	/// <summary>MIME types by file extension.</summary>
	public class SMime
	{
		public static SMime Instance { get; } = new SMime();

		private static readonly Dictionary<string, string> s_types = new Dictionary<string, string>() {
			{ "html", "text/html; charset=utf-8" },
			{ "htm", "text/html; charset=utf-8" },
			{ "css", "text/css; charset=utf-8" },
			{ "js", "text/javascript; charset=utf-8" },
			{ "json", "application/json" },
			{ "txt", "text/plain; charset=utf-8" },
			{ "xml", "application/xml" },
			{ "png", "image/png" },
			{ "jpg", "image/jpeg" },
			{ "jpeg", "image/jpeg" },
			{ "gif", "image/gif" },
			{ "bmp", "image/bmp" },
			{ "svg", "image/svg+xml" },
			{ "ico", "image/x-icon" },
		};

		public string GetMimeFromFile(string path)
		{
			// A path with no extension gives "", which is not in the table, so it also gets
			// application/octet-stream.
			return s_types.TryGetValue(path.GetFileExtension(), out var type) ? type : "application/octet-stream";
		}
	}
}
