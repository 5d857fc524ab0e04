/*
 * Base classes for syntax nodes: SyntaxBase records a node's source file and its start and end
 * positions and formats them for messages. The derived classes add overridable hooks for
 * validation, execution and reading or writing a result. The defaults accept every node, do
 * nothing when run, return null as a result and throw when a result is set, so subclasses override
 * only what they support.
 */
using System;
using System.IO;

namespace dorritia
{
    public class SyntaxBase
    {
        public const string BASE_HASH_OBJECT_KEY = "#BASE#";
        public const string HASH_OBJECT_STATIC_KEY = "#STATIC#";

        /// <summary>
        /// The location fields are skipped by serializers that honor NonSerialized; -1 marks an
        /// unknown position.
        /// </summary>
        [NonSerialized]
        protected string _filePath;
        [NonSerialized]
        protected int _startLine = -1;
        /// <summary>
        /// Columns are stored as short, and the setters narrow by cast, so values above 32767 are
        /// not kept intact.
        /// </summary>
        [NonSerialized]
        protected short _startColumn = -1;
        [NonSerialized]
        protected int _endLine = -1;
        [NonSerialized]
        protected short _endColumn = -1;

        public SyntaxBase()
        {
        }

        /// <summary>
        /// Copies only the location, which derived copy constructors use to keep a node's source
        /// position.
        /// </summary>
        public SyntaxBase(SyntaxBase s)
        {
            _filePath = s._filePath;
            _startLine = s._startLine;
            _endLine = s._endLine;
            _startColumn = s._startColumn;
            _endColumn = s._endColumn;
        }

        /// <summary>
        /// Each read builds a new LexLocation, so changing the returned object does not move the
        /// node.
        /// </summary>
        public virtual QUT.Gppg.LexLocation Location
        {
            get
            {
                return new QUT.Gppg.LexLocation(_filePath, _startLine, _startColumn, _endLine, _endColumn);
            }
            set
            {
                _filePath = value.FilePath;
                _startLine = value.StartLine;
                _endLine = value.EndLine;
                _startColumn = (short)value.StartColumn;
                _endColumn = (short)value.EndColumn;
            }
        }

        public string File
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// Line and Column give the start position, while EndLine and EndColumn give the end.
        /// </summary>
        public int Line
        {
            get
            {
                return _startLine;
            }
            set
            {
                _startLine = value;
            }
        }

        public int Column
        {
            get
            {
                return _startColumn;
            }
            set
            {
                _startColumn = (short)value;
            }
        }

        public int EndLine
        {
            get
            {
                return _endLine;
            }
            set
            {
                _endLine = value;
            }
        }

        public int EndColumn
        {
            get
            {
                return _endColumn;
            }
            set
            {
                _endColumn = (short)value;
            }
        }

        public override string ToString()
        {
            if (_startLine >= 0) {
                if (_filePath!=null) {
                    return ":" + _filePath + "(" + _startLine + ":" + _startColumn + ")";
                }
                else {
                    return "(" + _startLine + ":" + _startColumn + ")";
                }
            }
            return "(:)";
        }
    }

    public class SyntaxBaseCheckerble : SyntaxBase
    {
        public SyntaxBaseCheckerble() { }
        public SyntaxBaseCheckerble(SyntaxBaseCheckerble s) : base(s) {
        }
        public virtual bool CheckValid()
        {
            return true;
        }
    }

    public class SyntaxBaseRunnerble : SyntaxBaseCheckerble
    {
        public virtual void Run(Interpreter interpreter) { }
    }

    public class SyntaxBaseResultRunnerble : SyntaxBaseCheckerble
    {
        public virtual SValue GetResult(Interpreter interpreter) { return null; }

        /// <summary>
        /// Only subclasses that override this accept a value; the default raises a
        /// DebuggerException that carries this node.
        /// </summary>
        public virtual void SetResult(SValue value, Interpreter interpreter)
        {
            throw new DebuggerException(this, "Can not set value to this object.");
        }
    }
}
