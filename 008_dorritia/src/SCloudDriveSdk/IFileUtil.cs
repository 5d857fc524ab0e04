/*
 * Declares path-based file and process operations: directory enumeration driven by a callback,
 * mode changes, environment variables held per drive path, and command execution that waits for
 * the command to finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SCloudDriveSdk
{
    public interface IFileUtil
    {
        //######################################################################
        public int? FindFirstFile(string dir, bool procDir, bool subDir, FileUtil2.FindFirstAction action,
            bool firstCall=true);
        string ChangeModeFile(string path, SChMod chMode);

        /// <summary>
        /// Variables are scoped by drive path; GetEnvironmentVariables takes the same key.
        /// </summary>
        bool SetEnvironmentVariable(string drivePath, string name, string value);
        SEnvironmentVariables.SEnvironmentVariables GetEnvironmentVariables(string drivePath);
        /// <summary>
        /// Gathers standard output into one string returned through the out parameter.
        /// </summary>
        public int? ExecuteWait(string drivePath, string commandLine, out string standardOutput
            , string workingDirectory, Dictionary<string, string> variables);
        /// <summary>
        /// Overload that passes output to a callback with a string and a bool, instead of an out
        /// string.
        /// </summary>
        public int? ExecuteWait(string drivePath, string commandLine
            , Action<string, bool> outputCallback
            , string workingDirectory, Dictionary<string, string> variables);
        //######################################################################
    }
}
