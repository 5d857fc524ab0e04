/*
 * No-op implementations of ICloudDrive and ISCopy. DummySCopy owns one DummyCloudDrive and passes
 * current-directory access and environment variables through it. Every option getter returns a
 * fixed value, and every setter, option setter and input hook does nothing. Copy only prints that
 * the command is not implemented. The working logic is the current-directory handling, which uses
 * the process-wide System.Environment.CurrentDirectory, and the two path converters, which resolve
 * relative paths against a given directory.
 */
using CsSHttpServer;
using SCloudDriveSdk;
using SConsoleInput;
using SEnvironmentVariables;
using System;
using cssys;

namespace dorritia {
	public class DummyCloudDrive:ICloudDrive {
		private SEnvironmentVariables.SEnvironmentVariables _environmentVariables;
		private SCloudDrive _cloudDrive;

		public DummyCloudDrive(string regionCode) {
			_environmentVariables= new SEnvironmentVariables.SEnvironmentVariables(false);
			_cloudDrive = new SCloudDrive("");
		}

		public string CurrentDirectory {
			get {
				// This is process-wide state, so a change made through either class, or by any
				// other code in the process, shows here.
				return System.Environment.CurrentDirectory;
			}
		}

		public SCloudDrive CloudDrive {
			get {
				return this._cloudDrive;
			}
		}

		public SEnvironmentVariables.SEnvironmentVariables EnvironmentVariables {
			get {
				return this._environmentVariables;
			}
		}

		/// <summary>
		/// The bare catch turns any failure to set the directory, such as a missing path, into
		/// false rather than an exception.
		/// </summary>
		public bool ChangeCurrentDirectory(string path) {
			try {
				System.Environment.CurrentDirectory=path;
				return true;
			}
			catch {
				return false;
			}
		}
	}

	public class DummySCopy : ISCopy {
		private DummyCloudDrive _cloudDrive;

		public DummySCopy(string regionCode) {
			this._cloudDrive = new DummyCloudDrive(regionCode);
		}

		public ICloudDrive ICloudDrive {
			get {
				return this._cloudDrive;
			}
		}

		/// <summary>
		/// The arguments are ignored, and the message has no trailing newline. Returning false lets
		/// callers treat every copy as failed.
		/// </summary>
		public bool Copy(string[] arguments) {
			System.Console.Error.Write("The scopy command is not implemented.");
			return false;
		}

		public SEnvironmentVariables.SEnvironmentVariables EnvironmentVariables {
			get {
				return this._cloudDrive.EnvironmentVariables;
			}
			// The setter discards the value, so the getter always returns the object created in
			// the DummyCloudDrive constructor.
			set {
			}
		}

		/// <summary>
		/// This differs from the CurrentDirectory setter, which goes through DummyCloudDrive's
		/// catch. Here a failed assignment throws out of the method, and success always returns
		/// true.
		/// </summary>
		public bool ChangeCurrentDirectory(string directory) {
			System.Environment.CurrentDirectory = directory;
			return true;
		}

		public bool IsOutputToBuffer {
			get {
				return false;
			}
			set {
			}
		}

		public bool TestMode {
			get {
				return false;
			}
		}

		public bool ForcedCopy {
			get {
				return false;
			}
		}

		/// <summary>
		/// Verbos and CopyAllToOneFolder always read -1 because the matching Set methods below have
		/// empty bodies.
		/// </summary>
		public int Verbos {
			get {
				return -1;
			}
		}

		public bool Silent {
			get {
				return false;
			}
		}

		public bool ProcessSubDirectories {
			get {
				return false;
			}
		}

		public bool SynchronizingMode {
			get {
				return false;
			}
		}

		public bool DeleteFileNotInSource {
			get {
				return false;
			}
		}

		public bool HideExcludes {
			get {
				return false;
			}
		}

		public int CopyAllToOneFolder {
			get {
				return -1;
			}
		}

		public string Output {
			get {
				return string.Empty;
			}
		}

		public cssys.OutputDelegateManager OutputDelegateManager {
			get {
				// Output cannot be routed through this object, because no OutputDelegateManager is
				// ever returned.
				return null;
			}
		}

		public bool CanSetMatch {
			get {
				return true;
			}
		}

		public string CurrentDirectory {
			get {
				return this._cloudDrive.CurrentDirectory;
			}
			set {
				this._cloudDrive.ChangeCurrentDirectory(value);
			}
		}

		public Func<SPath2,cssys.FileKind,bool,bool> Delegate {
			get {
				return null;
			}
			set {
			}
		}

		public void SetTestMode(int testMode) {
		}

		public void SetForcedCopy(int forcedCopy,bool isProgramSet = false) {
		}

		public void SetVerbos(int verbos) {
		}

		public void SetSilent(int silent) {
		}

		public void SetProcessSubDirectories(int processSubDirectories) {
		}

		public void SetSynchronizingMode(int synchronizingMode) {
		}

		public void SetDeleteFileNotInSource(int deleteNotInSource) {
		}

		public void SetHideExcludes(int hideExcludes) {
		}

		public void SetCopyAllToOneFolder(int copyAllToOneFolder) {
		}

		public string GetInput(SInputData inputData) {
			// Returns null for any input data, so a caller that waits for a reply gets null at
			// once.
			return null;
		}

		public void SendMessageInput(string message) {
		}

		public void OpenInputGUI(object syntaxBase) {
		}

		public void CloseInputGUI() {
		}

		/// <summary>
		/// An absolute path is returned as SlashedFullPath. A relative one is joined to currentDir
		/// with "/", then passed through ToSlash; for example, currentDir "/work" and "sub/x.txt"
		/// give "/work/sub/x.txt" before ToSlash.
		/// </summary>
		public string ConvertDestinationDriveDir(string fullPath,string currentDir) {
			cssys.SPath p = cssys.SPath.FromPath(fullPath);
			if(!p.IsRelative) {
				return p.SlashedFullPath;
			}
			return (currentDir+ "/" + fullPath).ToSlash();
		}

		public string ConvertOutputDrivePath(string fullPath,string currentDir) {
			cssys.SPath p = cssys.SPath.FromPath(fullPath);
			if(!p.IsRelative) {
				return p.SlashedFullPath;
			}
			// Unlike ConvertDestinationDriveDir, this joins the parsed p.Path rather than the raw
			// fullPath string.
			return (currentDir+ "/" + p.Path).ToSlash();
		}

		public void OutputConvertedDrivePath(string path) {
		}
	}
}
