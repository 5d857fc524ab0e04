using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;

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

		/// <summary>The file URI of a path.</summary>
		public static Uri Uri(SPath file)
		{
			return new Uri(file.FullPath);
		}

		/// <summary>The WPF resources of the running program whose names match the regular expression filter (all of them without one), as pack URIs.</summary>
		public static IEnumerable<Uri> EnumerateResourceFiles(string filter)
		{
			return EnumerateResourceFiles(Assembly.GetEntryAssembly(), filter);
		}

		/// <summary>The same for the DLL of that name (with or without ".dll") beside the program.</summary>
		public static IEnumerable<Uri> EnumerateResourceFiles(string dllName, string filter)
		{
			var name = dllName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? dllName[..^4] : dllName;
			return EnumerateResourceFiles(Assembly.Load(new AssemblyName(name)), filter);
		}

		private static IEnumerable<Uri> EnumerateResourceFiles(Assembly assembly, string filter)
		{
			var regex = new Regex(filter ?? "", RegexOptions.IgnoreCase);
			var assemblyName = assembly.GetName().Name;
			var uris = new List<Uri>();
			foreach (var resources in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".g.resources", StringComparison.Ordinal))) {
				using var reader = new ResourceReader(assembly.GetManifestResourceStream(resources));
				foreach (DictionaryEntry entry in reader) {
					var path = (string)entry.Key;
					if (regex.IsMatch(path))
						uris.Add(new Uri($"pack://application:,,,/{assemblyName};component/{path}"));
				}
			}
			return uris;
		}

		public static string ReadTextResource(string resourcePath, string encodingName, Type anchor)
		{
			var bytes = ReadBinaryResource(resourcePath, anchor);
			return bytes == null ? null : Encoding.GetEncoding(encodingName).GetString(bytes).TrimStart('\uFEFF');
		}
	}
}
