/*
 * Static built-ins for scripts: output, formatted text, loading another script, text file input
 * and output, parts of paths, the working directory, environment variables and random numbers.
 * Most of them take the calling Script as object and cast it with as. File reads map their path
 * with SCopy.ConvertDestinationDriveDir against the script's current directory, and writes go
 * through ConvertOutputDrivePath and are then reported with OutputConvertedDrivePath. Each SFile
 * overload passes its FullPath to the string overload.
 */
using dorritia;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Numerics;
using System.Runtime.Remoting;
using System.Text;

namespace dorritia
{
    class GlobalFunctions
    {
        public static void print(object _script, string output)
        {
            var script = _script as Script;
            script.OutString(output);
        }

        public static void error(object _script, string output)
        {
            var script = _script as Script;
            script.OutErrorString(output);
        }

        /// <summary>
        /// Formats with OldC.sprintf, the same %s and %d formatting the interpreter uses for its
        /// error messages.
        /// </summary>
        public static void printf(object _script, string format, params object[] args)
        {
            var script = _script as Script;
            script.OutString(OldC.sprintf(format, args));
        }

        public static void errorf(object _script, string format, params object[] args)
        {
            var script = _script as Script;
            script.OutErrorString(OldC.sprintf(format, args));
        }

        public static string sprintf(string format, params object[] args)
        {
            return OldC.sprintf(format, args);
        }

        public static SValue readScript(object _script, SFile filePath, Dictionary<SValue, SValue> globalVariables)
        {
            return readScript(_script, filePath.FullPath, globalVariables);
        }

        /// <summary>
        /// Returns a hash that always holds success. A parse failure and a run failure both add
        /// errors, the messages of all notifications of the child script. A successful run adds
        /// vars, which maps each global of the child by name to its actual variable. A parse with
        /// two errors gives {success: false, errors: [two messages]}.
        /// </summary>
        public static SValue readScript(object _script, string filePath, Dictionary<SValue, SValue> globalVariables)
        {
            // スクリプトを読み込んで、その戻り値をスクリプト内で使用できるようにします。
            var parentScript = _script as Script;
            var newScript = new Script(parentScript, new string[] { });
            var copiedPath = parentScript.SCopy.ConvertDestinationDriveDir(filePath, parentScript.CurrentDirectory);
            newScript.SetScriptCodeFromFile(copiedPath, true);
            // デバッガーがアタッチされている場合は、新スクリプト側でアタッチすることは出来ません。
            var result = new SValue(newScript, new Dictionary<SValue, SValue>());
            // グローバル変数を追加
            foreach (var g in globalVariables)
            {
                // Each key's String becomes a global name in the child, added before Parse runs.
                newScript.AddGlobalVariable(new SVariable(newScript, g.Key.String, g.Value));
            }
            var errorCount = newScript.Parse();
            if (errorCount != 0)
            {
                // 文法エラー
                result.Hash[new SValue(newScript, "success")] = new SValue(newScript, false);
                var errors = new List<SValue>();
                foreach (var notify in newScript.Notifies.AllNotifies)
                {
                    errors.Add(new SValue(newScript, notify.Message));
                }
                result.Hash[new SValue(newScript, "errors")] = new SValue(newScript, errors);
            }
            else
            {
                // The child runs in an Interpreter of its own without a debugger; Run returns
                // false when execution fails.
                var inter = new Interpreter(newScript, false);
                if (!inter.Run(true))
                {
                    // 実行エラー
                    result.Hash[new SValue(newScript, "success")] = new SValue(newScript, false);
                    var errors = new List<SValue>();
                    foreach (var notify in newScript.Notifies.AllNotifies)
                    {
                        errors.Add(new SValue(newScript, notify.Message));
                    }
                    result.Hash[new SValue(newScript, "errors")] = new SValue(newScript, errors);
                }
                else
                {
                    // 正常終了
                    result.Hash[new SValue(newScript, "success")] = new SValue(newScript, true);
                    var vars = new Dictionary<SValue, SValue>();
                    foreach (var v in newScript.GlobalBlock.Variables)
                    {
                        vars.Add(new SValue(newScript, v.Key), v.Value.ActualVariable);
                    }
                    result.Hash[new SValue(newScript, "vars")] = new SValue(newScript, vars);
                }
            }
            return result;
        }

        public static string[] readText(object _script, SFile path, string encoding = "UTF-8")
        {
            return readText(_script, path.FullPath, encoding);
        }

        /// <summary>
        /// Only IOException is caught, and then the lines read so far are returned, possibly none.
        /// An unknown encoding name makes GetEncoding throw, and that exception propagates.
        /// </summary>
        public static string[] readText(object _script, string path, string encoding = "UTF-8")
        {
            var script = _script as Script;
            var result = new List<string>();

            try
            {
                path = script.SCopy.ConvertDestinationDriveDir(path, script.CurrentDirectory);
                using var reader = new StreamReader(path, System.Text.Encoding.GetEncoding(encoding));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    result.Add(line);
                }
                reader.Close();

                return result.ToArray();
            }
            catch (IOException) { }
            return result.ToArray();
        }

        public static bool writeText(object _script, SFile path, string[] lines, string encoding = "UTF-8")
        {
            return writeText(_script, path.FullPath, lines, encoding);
        }

        /// <summary>
        /// Overwrites the file, since append is false, and returns true; an IOException returns
        /// false. The output path is reported only after a successful close.
        /// </summary>
        public static bool writeText(object _script, string path, string[] lines, string encoding = "UTF-8")
        {
            var script = _script as Script;
            try
            {
                path = script.SCopy.ConvertOutputDrivePath(path, script.CurrentDirectory);
                var writer = new StreamWriter(path, false, System.Text.Encoding.GetEncoding(encoding));
                foreach (var line in lines)
                {
                    writer.WriteLine(line);
                }
                writer.Close();
                script.SCopy.OutputConvertedDrivePath(path);
                return true;
            }
            catch (IOException) { return false; }
        }

        public static string currentDir(object _script)
        {
            var script = _script as Script;
            return script.SCopy.CurrentDirectory;
        }

        public static bool changeCurrentDir(object _script, string path)
        {
            var script = _script as Script;
            return script.SCopy.ChangeCurrentDirectory(path);
        }

        public static string getDirectory(object _script, string path)
        {
            var p = new SFile(_script as Script, path);
            return (string)p.Directory;
        }

        public static string getFileExtension(object _script, string path)
        {
            var p = new SFile(_script as Script, path);
            return p.Extension;
        }

        public static string getFileName(object _script, string path)
        {
            var p = new SFile(_script as Script, path);
            return p.Name;
        }

        public static string getFileNameWithoutExtension(object _script, string path)
        {
            var p = new SFile(_script as Script, path);
            return p.NameWithoutExtension;
        }

        public static string lastModified(object _script, string path)
        {
            var p = new SFile(_script as Script, path);
            return cssys.StringUtil.StringFromDate(p.LastModified);
        }

        public static void setEnvironmentVariable(object _script, string name, string value)
        {
            var script = _script as Script;
            // An empty value is passed on as null, both to the file utility of the main file and
            // to the SCopy environment table.
            if (String.IsNullOrEmpty(value)) { value = null; }
            var ifutil = script.SCopy.ICloudDrive.CloudDrive.GetIFileUtil(script.MainFile);
            ifutil.SetEnvironmentVariable(script.MainFile, name, value);
            script.SCopy.EnvironmentVariables.Set(name, value);
        }

        public static int rand()
        {
            // One shared generator, so calls in quick succession give different numbers.
            return Random.Shared.Next();
        }
    }
}
