using System;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression command. </summary>
    ///==========================================================================
    public class SExpressionCommand : SExpressionBase
    {
        protected Script _script;
        protected SExpressionBase _commandLineExpr;
        /// <summary>
        /// Each constructor sets exactly one of _commandLineExpr and _commandLine; the other stays
        /// null.
        /// </summary>
        protected String _commandLine;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="scrpt">	The script.   </param>
        /// <param name="commandLine">	The expr.   				</param>
        ///==========================================================================
        public SExpressionCommand(Script scrpt, SExpressionBase commandLine)
            : base(ExpressionType.Command)
        {
            _script = scrpt;
            _commandLineExpr = commandLine;
            _commandLine = null;
            _valueType = new SType(STypes.String);
        }

        public SExpressionCommand(Script scrpt, string commandLine)
            : base(ExpressionType.Command)
        {
            _script = scrpt;
            _commandLine = commandLine;
            _commandLineExpr = null;
            _valueType = new SType(STypes.String);
        }

        ///==========================================================================
        /// <summary>	This method returns true of the scbeess is valid. </summary>
        ///
        /// <returns>	True if valid, false if not. </returns>
        ///==========================================================================
        public override bool CheckValid()
        {
            // Valid with a literal line, or with an expression whose type is String.
            if ((_commandLineExpr != null && _commandLineExpr.ValueType.IsTypes(STypes.String, false))
                || _commandLine != null)
            {
                return true;
            }
            else
            {
                _script.Notifies.OutError(this, "A command line statements is invalid.");
            }

            return false;
        }

        ///==========================================================================
        /// <summary>	Gets the given interpreter. </summary>
        ///
        /// <param name="interpreter">	The interpreter.    </param>
        ///
        /// <returns>	The result. </returns>
        ///==========================================================================
        public override SValue GetResult(Interpreter interpreter)
        {
            interpreter.LastSyntax = this;
            // The expression form is evaluated on every run; the literal form is used as given.
            string commandLine = _commandLineExpr != null ? _commandLineExpr.GetResult(interpreter).String : _commandLine;

            // Both forms pass through DecodeStringValues before they run.
            commandLine = interpreter.DecodeStringValues(commandLine);

            Int32? xResult;
            string xString;
            var cp = interpreter.Script.SCopy;
            string main = interpreter.Script.MainFile;

            // The command runs through the file utility for the main script file, in the copy's
            // current directory and with its environment variables. Output comes back in xString.
            xResult = interpreter.Script.SCopy.ICloudDrive.CloudDrive.GetIFileUtil(main).ExecuteWait(main, commandLine, out xString, cp.CurrentDirectory, cp.EnvironmentVariables.Variables);

            // A null result means no exit code came back. The error is reported, the exit code is
            // set to -1, an empty value is returned and the script goes on.
            if (xResult == null)
            {
                _script.Notifies.OutError(this, "An error occured in command line '%s'.", commandLine);
                interpreter.LastCommandExitCode = -1;
                return new SValue(interpreter.Script);
            }
            else
            {
                // The exit code is kept on the interpreter, and the command's output text becomes
                // the value.
                interpreter.LastCommandExitCode = xResult.Value;
                return new SValue(interpreter.Script, xString);
            }
        }

        ///==========================================================================
        /// <summary>	Hash Of object. </summary>
        ///
        /// <returns>	A hash code for this object. </returns>
        ///==========================================================================
        public override int GetHashCode()
        {
            // One of the literal line and the expression is set.
            return (int)_type * 12345 ^ (_commandLine != null ? _commandLine.GetHashCode() : _commandLineExpr.GetHashCode());
        }

        ///==========================================================================
        /// <summary>	Determines whether the specified object is equal to the current object. </summary>
        ///
        /// <param name="obj">	The object to compare with the current object. </param>
        ///
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        ///==========================================================================
        public override bool Equals(object obj)
        {
            SExpressionCommand t = obj as SExpressionCommand;

            if (t == null)
                return false;

            return Equals(_commandLine, t._commandLine) && Equals(_commandLineExpr, t._commandLineExpr);
        }
    }
}
