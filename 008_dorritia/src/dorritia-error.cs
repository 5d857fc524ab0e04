/*
 * Exception types for the script engine. GeneralException carries only a message.
 * ScriptUncaughtException wraps another exception together with the source path, the line and, for
 * parse failures, the phase, and renders them as a multi-line report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace dorritia
{
    public class GeneralException : Exception{
        public GeneralException(string message) : base(message)
        {
        }
    }
    public class ScriptUncaughtException : Exception
    {
        public enum ExceptionKind
        {
            /// <summary>
            /// Parse error
            /// </summary>
            Parse,
            /// <summary>
            /// when dorritia running.
            /// </summary>
            Run,
        }

        public ScriptUncaughtException.ExceptionKind Kind { private set; get; }
        public string SourcePath { private set; get;  }
        public int Line { private set; get;  }
        public int Phase { private set; get;  }

        /// <summary>
        /// Marks a parse failure, as raised by Script.ParseInner. The message comes from the
        /// wrapped exception, which is kept as InnerException.
        /// </summary>
        public ScriptUncaughtException(Exception e, string sourcePath, int line, int phase) : base(e.Message, e)
        {
            this.Kind = ExceptionKind.Parse;
            this.SourcePath = sourcePath;
            this.Line = line;
            this.Phase = phase;
        }

        /// <summary>
        /// Marks a runtime failure. Phase is set to -1 because no parser phase applies.
        /// </summary>
        public ScriptUncaughtException(Exception e, string sourcePath, int line) : base(e.Message, e)
        {
            this.Kind = ExceptionKind.Run;
            this.SourcePath = sourcePath;
            this.Line = line;
            this.Phase = -1;
        }

        /// <summary>
        /// Builds the report: a header with the inner exception's type name, then the message, the
        /// quoted and space-separated arguments, the source location (with the phase only for parse
        /// failures) and the inner stack trace. For example, arguments ["a","b c"] give: Command
        /// line : [ "a" "b c" ].
        /// </summary>
        public string ToString(string[] arguments){
            string kind = this.Kind == ExceptionKind.Parse ? "Script parse" : "Script runtime";
            string mess = $"<< {kind} uncaught exception '{this.InnerException!.GetType().Name}' occurred >>\n";
            mess += "Description : " + this.Message + "\n";
            mess += "Command line : [ " + string.Join(' ', arguments.Select(i => "\""+i+"\"")) + " ]\n";
            if (this.Kind == ExceptionKind.Parse){
                mess += $"Script source : {this.SourcePath}({this.Line}) Phase : {this.Phase}\n";
            }else{
                mess += $"Script source : {this.SourcePath}({this.Line})\n";
            }
            mess += "-------- Stack trace --------\n" + this.InnerException!.StackTrace + "\n-----------------------------\n";
            return mess;
        }
    }
}
