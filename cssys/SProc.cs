using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace cssys
{
	/// <summary>Starts programs.</summary>
	public static class SProc
	{
		/// <summary>Opens url in the default browser.</summary>
		public static void OpenUrl(string url)
		{
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}

		/// <summary>
		/// A command line run by the shell (/bin/sh -c, or cmd /c on Windows) in workingDirectory,
		/// with variables added to this process's environment.
		/// </summary>
		private static ProcessStartInfo Shell(string commandLine, string workingDirectory, Dictionary<string, string> variables)
		{
			var windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
			var info = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh") { UseShellExecute = false, RedirectStandardOutput = true };
			info.ArgumentList.Add(windows ? "/c" : "-c");
			info.ArgumentList.Add(commandLine);
			if (!string.IsNullOrEmpty(workingDirectory))
				info.WorkingDirectory = workingDirectory;
			if (variables != null) {
				foreach (var v in variables)
					info.Environment[v.Key] = v.Value;
			}
			return info;
		}

		/// <summary>Runs the command line and waits; its standard output comes back. Null when it cannot run.</summary>
		public static int? ExecuteWait(string commandLine, out string standardOutput, string workingDirectory, Dictionary<string, string> variables)
		{
			standardOutput = null;
			try {
				using var process = Process.Start(Shell(commandLine, workingDirectory, variables));
				standardOutput = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>Runs the command line and waits, handing each output line (isError for standard error) to outputCallback.</summary>
		public static int? ExecuteWait(string commandLine, Action<string, bool> outputCallback, string workingDirectory, Dictionary<string, string> variables)
		{
			try {
				var info = Shell(commandLine, workingDirectory, variables);
				info.RedirectStandardError = true;
				using var process = new Process() { StartInfo = info };
				process.OutputDataReceived += (s, e) => { if (e.Data != null) outputCallback(e.Data, false); };
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) outputCallback(e.Data, true); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.WaitForExit();
				return process.ExitCode;
			} catch (Exception) {
				return null;
			}
		}
	}
}
