using System;
using System.IO;
using System.Linq;
using System.Text;

namespace cssys
{
	/// <summary>Embedded resources, named by their path in the project ("resources/x.txt").</summary>
	public static class Resource
	{
		/// <summary>
		/// The bytes of the resource of anchor's assembly whose manifest name is resourcePath, or
		/// ends with it written with dots (the default manifest naming); null when there is none.
		/// </summary>
		public static byte[] ReadBinaryResource(string resourcePath, Type anchor)
		{
			var assembly = anchor.Assembly;
			var dotted = "." + resourcePath.TrimStart('/').Replace('/', '.').Replace('\\', '.');
			var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == resourcePath || n.EndsWith(dotted, StringComparison.Ordinal));
			if (name == null)
				return null;
			using var stream = assembly.GetManifestResourceStream(name);
			var memory = new MemoryStream();
			stream.CopyTo(memory);
			return memory.ToArray();
		}

		public static string ReadTextResource(string resourcePath, string encodingName, Type anchor)
		{
			var bytes = ReadBinaryResource(resourcePath, anchor);
			return bytes == null ? null : Encoding.GetEncoding(encodingName).GetString(bytes).TrimStart('\uFEFF');
		}
	}
}
