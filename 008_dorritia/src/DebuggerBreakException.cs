using System.Runtime.CompilerServices;
using SConsoleInput;

namespace dorritia
{
    /// <summary>
    /// Raised to stop a running script at a debugger break; carries the statement about to execute.
    /// </summary>
    public class DebuggerBreakException : SSkipException
    {
        protected SyntaxBase _syntax = null; // инструкция которая должна была выполниться при прерывании

        /// <summary>
        /// The stored statement may be null, since the constructor does not check it.
        /// </summary>
        public DebuggerBreakException(SyntaxBase syntax)
        {
            _syntax = syntax;
        }

        public SyntaxBase Syntax { get { return _syntax; } }
    }
} // namespace dorritia
