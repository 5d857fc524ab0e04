/*
 * An exception tied to the syntax element where a debugger error arose, with a sprintf-formatted
 * message, an optional wrapped exception, and Line and Column read from that element.
 */
using System;

namespace dorritia
{
    public class DebuggerException : Exception
    {
        public const string DebuggerBreakId = "{DebuugerBreak}";

        protected Exception exception;
        protected string message;
        protected SyntaxBase syntax;

        public DebuggerException( SyntaxBase syntax, string format, params object[] args )
        {
            this.message = OldC.sprintf( format, args );
            this.syntax = syntax;
        }
        public DebuggerException( Exception e, SyntaxBase syntax, string format, params object[] args ) : this( syntax, format, args )
        {
            this.exception = e;
        }

        /// <summary>
        /// The new keyword hides Exception.InnerException, which these constructors never set.
        /// </summary>
        public new Exception InnerException { get { return this.exception; } }
        /// <summary>
        /// A message of "bad x" wrapping an exception whose message is "boom" reads "bad x (boom)".
        /// </summary>
        public override string Message { get { return this.exception != null ? this.message + " (" + this.exception.Message + ")" : this.message; } }
        public virtual SyntaxBase Syntax { get { return this.syntax;} }
        public virtual int Line { get { return this.syntax.Line; } }
        public virtual int Column { get { return this.syntax.Column; } }
    }
}
