/*
 * Declares the contract for a copy component that takes argument strings in Copy and reports
 * success as a bool. Its behaviour is read through flag properties, each paired with a Set method
 * that takes an int. Most of those properties are bool, while Verbos and CopyAllToOneFolder stay
 * int. Further members handle user input, buffered output and conversion of drive paths against a
 * current directory.
 */
using cssys;
using System;
using SCloudDriveSdk;

namespace dorritia {
    public interface ISCopy {
        ICloudDrive ICloudDrive { get; }
        bool Copy(string[] arguments);
        SEnvironmentVariables.SEnvironmentVariables EnvironmentVariables { get; }
        bool ChangeCurrentDirectory(string directory);
        /// <summary>
        /// Unlike the other flags, this one has a setter, so callers can switch output buffering on
        /// the interface itself.
        /// </summary>
        bool IsOutputToBuffer { get; set; }
        bool TestMode { get; }
        bool ForcedCopy { get; }
        int Verbos { get; }
        bool Silent { get; }
        bool ProcessSubDirectories { get; }
        bool SynchronizingMode { get; }
        bool DeleteFileNotInSource { get; }
        bool HideExcludes { get; }
        int CopyAllToOneFolder { get; }
        string Output { get; }
        OutputDelegateManager OutputDelegateManager { get; }
        /// <summary>
        /// Settable directly, while ChangeCurrentDirectory returns a bool to report whether the
        /// change succeeded.
        /// </summary>
        string CurrentDirectory { get; set; }
        /// <summary>
        /// Takes a path, a file kind and a flag, and returns a bool.
        /// </summary>
        Func<SPath2, cssys.FileKind, bool, bool> Delegate { get; set; }
        bool CanSetMatch { get; }

        void SetTestMode(int testMode);
        /// <summary>
        /// The second parameter defaults to false, so callers may pass only the int.
        /// </summary>
        void SetForcedCopy(int forcedCopy, bool isProgramSet = false);
        void SetVerbos(int verbos);
        void SetSilent(int silent);
        void SetProcessSubDirectories(int processSubDirectories);
        void SetSynchronizingMode(int synchronizingMode);
        void SetDeleteFileNotInSource(int deleteNotInSource);
        void SetHideExcludes(int hideExcludes);
        void SetCopyAllToOneFolder(int copyAllToOneFolder);
        string GetInput(SConsoleInput.SInputData inputData);
        void SendMessageInput(string message);
        void OpenInputGUI(object syntaxBase);
        void CloseInputGUI();
        string ConvertDestinationDriveDir(string fullPath, string currentDir);
        string ConvertOutputDrivePath(string path, string currentDir);
        void OutputConvertedDrivePath(string path);
    }
}
