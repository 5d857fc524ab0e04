using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace cssys
{
	public enum FileKind { File, Directory, Return }

	/// <summary>What a FindFirstFile action answers: go on, stop the walk, found (stop), or do not enter this folder.</summary>
	public enum FindFirstFileReturn { Continue, Quit, FileFound, SkipDescendants }

	public static class FileUtil
	{
		public delegate FindFirstFileReturn FindFirstAction(SPath path, FileKind kind);

		/// <summary>
		/// Hands the folders (when procDir) and then the files of dir to action, going into the
		/// folders when subDir, with a Return entry after a folder's own entries. Returns how many
		/// entries were handed on, or null when dir is not a folder.
		/// </summary>
		public static int? FindFirstFile(string dir, bool procDir, bool subDir, FindFirstAction action)
		{
			if (!Directory.Exists(dir))
				return null;
			int count = 0;
			bool quit = false;
			Walk(dir, procDir, subDir, action, ref count, ref quit);
			return count;
		}

		private static void Walk(string dir, bool procDir, bool subDir, FindFirstAction action, ref int count, ref bool quit)
		{
			foreach (var sub in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal)) {
				var rv = FindFirstFileReturn.Continue;
				if (procDir) {
					count++;
					rv = action(SPath.FromPath(sub), FileKind.Directory);
					if (rv == FindFirstFileReturn.Quit || rv == FindFirstFileReturn.FileFound) {
						quit = true;
						return;
					}
				}
				if (subDir && rv != FindFirstFileReturn.SkipDescendants) {
					Walk(sub, procDir, subDir, action, ref count, ref quit);
					if (quit)
						return;
					if (procDir)
						action(SPath.FromPath(sub), FileKind.Return);
				}
			}
			foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)) {
				count++;
				var rv = action(SPath.FromPath(file), FileKind.File);
				if (rv == FindFirstFileReturn.Quit || rv == FindFirstFileReturn.FileFound) {
					quit = true;
					return;
				}
			}
		}
	}

	/// <summary>An assembly loaded from a file.</summary>
	public class SAssembly
	{
		private readonly Assembly _assembly;

		private SAssembly(Assembly assembly)
		{
			_assembly = assembly;
		}

		/// <summary>The assembly of the DLL at path, or null when it cannot be loaded.</summary>
		public static SAssembly LoadFromDLL(string path)
		{
			try {
				return new SAssembly(Assembly.LoadFrom(path));
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>Every type of the assembly (GetTypes may throw ReflectionTypeLoadException).</summary>
		public System.Collections.Generic.IEnumerable<SType> EnumSTypes()
		{
			return _assembly.GetTypes().Select(t => new SType(t));
		}
	}
}
