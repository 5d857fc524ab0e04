/*
 * Lets code written for a cloud drive run on the local file system and the current process. SPath2
 * wraps cssys.SPath paths, and FileUtil2 walks local folders and reports each entry to a callback
 * whose answer steers or stops the walk. SCloudDrive builds an SDriveManager for itself and takes
 * its environment variable set from that manager. FileUtil2 and SDriveManager pass environment
 * variable changes and process runs straight to the platform and cssys.SProc, ignoring the drive
 * path they are given. SDriveManager answers directory lookups and searches with null and mode
 * changes with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace SCloudDriveSdk
{
	/// <summary>
	/// Holds no data and is used only as the parameter type of the ChangeModeFile methods.
	/// </summary>
	public class SChMod
	{
	}

	public class SPath2 : cssys.SPath
	{
		public SPath2(string path) : base(path)
		{
		}

		/// <summary>
		/// The drive argument is ignored; the result is the same as calling the constructor with
		/// the path.
		/// </summary>
		public static SPath2 FromPath(string path, ICloudDrive? dummy)
		{
			return new SPath2(path);
		}
	}

    public class FileUtil2 : IFileUtil
    {
		/// <summary>
		/// The callback gets each entry's path, its kind (Directory, File, or Return when a nested
		/// folder is left) and whether it is the last entry of its folder; its answer steers the
		/// walk.
		/// </summary>
		public delegate cssys.FindFirstFileReturn FindFirstAction(SPath2 path, cssys.FileKind kind, bool isLastItem);
		public delegate cssys.FindFirstFileReturn FindFirstAction2(SPath2 path, cssys.FileKind kind, ref SPath2 renamedPath, bool isLastItem);

		/// <summary>Set when an action answers Quit: the walk stops at every level.</summary>
		private bool _quit;

		/// <summary>
		/// Returns the number of entries reported, including those from nested folders. It returns
		/// null when the starting folder cannot be enumerated or when a folder answer of FileFound
		/// ends the walk.
		/// </summary>
		public int? FindFirstFile(string dir, bool procDir, bool subDir, FindFirstAction action, bool firstCall = true)
		{
            int count = 0;
            // Nested calls pass false, so _quit stays set across the recursion and each outer
            // level can see that a deeper level stopped.
            if(firstCall) _quit = false;

            var p = SPath2.FromPath(dir, null);
            var wildcard = "*";
            // For a wildcard path, its name becomes the file pattern and its directory becomes the
            // folder that is searched.
            if(p.IsWildcard)
            {
                wildcard = p.Name;
                p = SPath2.FromPath(p.Directory, null);
            }
            IEnumerable<string> files;
            try
            {
			    // If the EnumerateFiles call itself throws, the folder is treated as unreadable
			    // and the method returns null rather than a count.
			    files = Directory.EnumerateFiles((string)p, wildcard, SearchOption.TopDirectoryOnly);
            }
            catch(Exception)
            {
                return null;
            }
            int findex = 0;
            // The files are counted before any folder is reported because a folder is only flagged
            // as last when the folder has no files, which is shown by flast being -1.
            int flast = files.Count() - 1;
			// ディレクトリ、ファイルの順で判定
			if(procDir)
			{
                // Subfolders are always listed with "*", so every subfolder is visited even when
                // the file pattern would not match its name.
                var dirs = Directory.EnumerateDirectories((string)p, "*", SearchOption.TopDirectoryOnly);
                int dindex = 0;
                int dlast = dirs.Count() - 1;
                foreach(var subDirPath in dirs)
                {
				    // Example: with 2 subfolders and no files, dlast is 1 and flast is -1, so only
				    // the second folder gets isLastItem true. With any files present, no folder is
				    // flagged as last.
				    var rv = action(SPath2.FromPath(subDirPath, null), cssys.FileKind.Directory, (dindex++ >= dlast && flast < 0));
					++count;
					if(rv == cssys.FindFirstFileReturn.Quit) { _quit = true; return count; }
					if(rv == cssys.FindFirstFileReturn.FileFound)
                    {
						// For a folder, FileFound ends the search with null, also from a nested
						// folder. For a file or a Return entry it throws
						// OperationCanceledException, which callers must catch.
						_quit = true;
						return null;
                    }
                    // SkipDescendants reports the folder but does not descend into it.
                    if(rv != cssys.FindFirstFileReturn.SkipDescendants)
                    {
						if(subDir)
						{
							// The same file pattern is applied inside each subfolder, so a "*.txt"
							// search reports only .txt files at every depth.
							var subCount = FindFirstFile(Path.Combine(subDirPath, wildcard), procDir, subDir, action, false);
						    if(subCount != null)
						    {
							    count += subCount.Value;
						    }
						    // After a nested stop, a null from the nested call stays null.
						    // Otherwise the count that includes the nested entries is returned.
						    if(_quit) return subCount == null ? null : count;
						}
                    }
                }
			}
            foreach(var file in files)
            {
		        // Example: with 3 files, flast is 2 and only the third file is reported with
		        // isLastItem true.
		        var rv = action(SPath2.FromPath(file, null), cssys.FileKind.File, (findex++ >= flast));
				++count;
				if(rv == cssys.FindFirstFileReturn.Quit) { _quit = true; return count; }
				if(rv == cssys.FindFirstFileReturn.FileFound)
                {
					throw new OperationCanceledException();
                }
            }
			// In recursive folder walks, each nested folder ends with a Return entry for that
			// folder; the top folder gets none. Only a FileFound answer to it has any effect.
			if(procDir && subDir && !firstCall)
			{
		        if(action(p, cssys.FileKind.Return, false) == cssys.FindFirstFileReturn.FileFound)
				{
					throw new OperationCanceledException();
				}
			}

			return count;
		}

		public string? ChangeModeFile(string path, SChMod chMode)
		{
			// Returns the same message for every path and mode, and touches no file.
			return "Illegal drive.";
		}

		public bool SetEnvironmentVariable(string drivePath, string name, string value)
		{
			// On Windows the variable is written to the user's environment and not to this
			// process. On other systems it is set only for the current process. Either way the
			// method reports true.
			if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.User);
			}
			else
			{
				Environment.SetEnvironmentVariable(name, value);
			}
			return true;
		}

		public SEnvironmentVariables.SEnvironmentVariables GetEnvironmentVariables(string drivePath)
		{
			// Each call returns a new set built with false; drivePath is not used.
			return new SEnvironmentVariables.SEnvironmentVariables(false);
		}

        // ■プロセスを実行する■

        // 標準出力の内容を返す
        public int? ExecuteWait(string drivePath, string commandLine, out string standardOutput, string? workingDirectory = null, Dictionary<string, string?>? variables = null)
        {
            // drivePath is not used; the call goes straight to cssys.SProc with the command line.
            return cssys.SProc.ExecuteWait(commandLine, out standardOutput, workingDirectory, variables);
        }

        // 標準出力をコールバックへ通知する
        public int? ExecuteWait(string drivePath, string commandLine, Action<string /*outputText*/, bool /*isError*/> outputCallback, string? workingDirectory = null, Dictionary<string, string?>? variables = null)
        {
            return cssys.SProc.ExecuteWait(commandLine, outputCallback, workingDirectory, variables);
        }
	}

	public class SCloudDrive
	{
		protected SDriveManager m_driveManager;

		protected SEnvironmentVariables.SEnvironmentVariables m_envVars;

		public static string? Initialize(string aliasFilePath)
		{
			return null;
		}

		public SCloudDrive(string drivePath = "")
		{
			m_driveManager = new SDriveManager(this);
			m_envVars = new SEnvironmentVariables.SEnvironmentVariables(true);
			// The set created on the line above is replaced by whatever the drive manager returns
			// for drivePath. A new set built with false is used only if that result is null.
			m_envVars = m_driveManager.GetEnvironmentVariables(drivePath);
			if(m_envVars == null)
			{
				m_envVars = new SEnvironmentVariables.SEnvironmentVariables(false);
			}
		}

		public IFileUtil GetIFileUtil(string path)
		{
			// Each call returns a new FileUtil2, so every caller gets its own walk state; path is
			// not used.
			return new FileUtil2();
		}
	}

    public class SDriveManager : IFileUtil
    {
		protected SCloudDrive? _cloudDrive;

		public SDriveManager(SCloudDrive cloudDrive)
		{
			_cloudDrive = cloudDrive;
		}

        public string? GetCurrentDirectory(string driveName)
        {
			return null;
        }

		public string? ChangeModeFile(string path, SChMod chMode)
		{
			return "Illegal drive";
		}

		public int? FindFirstFile(string dir, bool procDir, bool subDir, FileUtil2.FindFirstAction action, bool firstCall = true)
		{
			// Never calls action and always returns null.
			return null;
		}

        public bool SetEnvironmentVariable(string drivePath, string name, string value)
        {
			if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.User);
			}
			else
			{
				Environment.SetEnvironmentVariable(name, value);
			}
			return true;
        }

        public SEnvironmentVariables.SEnvironmentVariables GetEnvironmentVariables(string drivePath)
        {
			return new SEnvironmentVariables.SEnvironmentVariables(false);
        }

        // ■プロセスを実行する■

        // 標準出力の内容を返す
        public int? ExecuteWait(string drivePath, string commandLine, out string standardOutput, string? workingDirectory = null, Dictionary<string, string?>? variables = null)
        {
            return cssys.SProc.ExecuteWait(commandLine, out standardOutput, workingDirectory, variables);
        }

        // 標準出力をコールバックへ通知する
        public int? ExecuteWait(string drivePath, string commandLine, Action<string /*outputText*/, bool /*isError*/> outputCallback, string? workingDirectory = null, Dictionary<string, string?>? variables = null)
        {
            return cssys.SProc.ExecuteWait(commandLine, outputCallback, workingDirectory, variables);
        }
	}
}
