/*
 * Collects diagnostics of three severities, drops exact duplicates and keeps a running count per
 * severity. Each OutError, OutWarn or OutNotify overload formats its text with OldC.sprintf and
 * builds a Notify, taking the path from the script's CurrentFilePath at the moment of the call. It
 * then passes the Notify to Add, which checks a hash set before appending to an ordered list. The
 * matching counter rises only when Add accepts the entry, so the counts track distinct entries
 * until Clear resets everything. Sort orders the list in place, and the filtered list properties
 * return new lists on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace dorritia
{
    public class Notifies
    {
        /// <summary>
        /// Severity of a Notify; its numeric order (Notify, Warning, Error) is the first key in
        /// CompareTo, so sorting puts notes first and errors last.
        /// </summary>
        public enum NotifyType
        {
            Notify,
            Warning,
            Error,
        }

        /// <summary>
        /// One diagnostic: its severity, file path, raw message and a line/column span, with value
        /// equality over all seven fields and an ordering used by Notifies.Sort.
        /// </summary>
        public class Notify : IComparable<Notify>
        {
            internal NotifyType type;
            internal string path;
            internal string message;
            internal int startLine;
            internal int endLine;
            /// <summary>
            /// Columns are held as short, so each constructor casts the int it receives.
            /// </summary>
            internal short startColumn;
            internal short endColumn;

            /// <summary>
            /// A negative endLine or endColumn falls back to the start value, so a call with only a
            /// start line gives a one-point span. The default startColumn of -1 stays stored, which
            /// makes Message and MessageForBuild choose their line-only forms.
            /// </summary>
            public Notify(NotifyType type, string path, string message,
                          int startLine, int endLine, int startColumn = -1, int endColumn = -1)
            {
                this.type = type;
                this.path = path;
                this.message = message;
                this.startLine = startLine;
                if (endLine >= 0)
                {
                    this.endLine = endLine;
                }
                else
                {
                    this.endLine = this.startLine;
                }
                this.startColumn = (short)startColumn;
                if (endColumn >= 0)
                {
                    this.endColumn = (short)endColumn;
                }
                else
                {
                    this.endColumn = this.startColumn;
                }
            }

            /// <summary>
            /// Copies the span from a parser location as it is, with none of the negative-value
            /// fallbacks of the first constructor.
            /// </summary>
            public Notify(NotifyType type, string path, string message, QUT.Gppg.LexLocation location)
            {
                this.type = type;
                this.path = path;
                this.message = message;
                this.startLine = location.StartLine;
                this.endLine = location.EndLine;
                this.startColumn = (short)location.StartColumn;
                this.endColumn = (short)location.EndColumn;
            }

            /// <summary>
            /// Takes the span from a syntax node's Line, EndLine, Column and EndColumn, again with
            /// no fallback for negative values.
            /// </summary>
            public Notify(NotifyType type, string path, string message, SyntaxBase syntaxBase)
            {
                this.type = type;
                this.path = path;
                this.message = message;
                this.startLine = syntaxBase.Line;
                this.endLine = syntaxBase.EndLine;
                this.startColumn = (short)syntaxBase.Column;
                this.endColumn = (short)syntaxBase.EndColumn;
            }

            public NotifyType Type => type;

            public string Path => path;

            public string OriginalMessage => message;

            /// <summary>
            /// Picks a format from what is known. A positive line together with a positive column
            /// gives "(line:column)", a positive line alone gives "(line)", and each of these has a
            /// quoted path in front when path is set. For example, startLine 3 with the default
            /// startColumn -1 and a path fails the first two tests and takes the third branch. A
            /// line of 0 or below uses the last branch, which shows only the raw message.
            /// </summary>
            public string Message
            {
                get
                {
                    string message;
                    if (this.startLine > 0 && this.startColumn > 0 && this.path != null)
                    {
                        message = OldC.sprintf("'%s'(%d:%d) : %s : %s", this.path, this.startLine, this.startColumn, this.type.ToString(), this.message);
                    }
                    else if (this.startLine > 0 && this.startColumn > 0 && this.path == null)
                    {
                        message = OldC.sprintf("(%d:%d) : %s : %s", this.startLine, this.startColumn, this.type.ToString(), this.message);
                    }
                    else if (this.startLine > 0 && this.path != null)
                    {
                        message = OldC.sprintf("'%s'(%d) : %s : %s", this.path, this.startLine, this.type.ToString(), this.message);
                    }
                    else if (this.startLine > 0 && this.path == null)
                    {
                        message = OldC.sprintf("(%d) : %s : %s", this.startLine, this.type.ToString(), this.message);
                    }
                    else
                    {
                        message = OldC.sprintf("Error : %s", this.message);
                    }
                    return message;
                }
            }

            /// <summary>
            /// Follows the same branches as Message, but the column form also shows the end column,
            /// and the path is turned into a full path.
            /// </summary>
            public string MessageForBuild
            {
                get
                {
                    string message;
                    if (this.startLine > 0 && this.startColumn > 0 && this.path != null)
                    {
                        // Shows the path in its full form; the stored path, which equality and the
                        // hash read, stays as it is.
                        message = OldC.sprintf("'%s'(%d:%d-%d) : %s : %s", System.IO.Path.GetFullPath(this.path), this.startLine, this.startColumn, this.endColumn, this.type.ToString(), this.message);
                    }
                    else if (this.startLine > 0 && this.startColumn > 0 && this.path == null)
                    {
                        message = OldC.sprintf("(%d:%d-%d) : %s : %s", this.startLine, this.startColumn, this.endColumn, this.type.ToString(), this.message);
                    }
                    else if (this.startLine > 0 && this.path != null)
                    {
                        message = OldC.sprintf("'%s'(%d) : %s : %s", System.IO.Path.GetFullPath(this.path), this.startLine, this.type.ToString(), this.message);
                    }
                    else if (this.startLine > 0 && this.path == null)
                    {
                        message = OldC.sprintf("(%d) : %s : %s", this.startLine, this.type.ToString(), this.message);
                    }
                    else
                    {
                        message = OldC.sprintf("Error : %s", this.message);
                    }
                    return message;
                }
            }

            public int StartLine => startLine;
            public int StartColumn => startColumn;
            public int EndLine => endLine;
            public int EndColumn => endColumn;

            /// <summary>
            /// Mixes the same seven fields that Equals compares, so equal Notifies hash alike.
            /// Because * binds tighter than ^, each line is multiplied by its column plus one
            /// before the XOR. With the default column of -1 that factor is 0: for example,
            /// startLine 3 with startColumn -1 adds 3 * 0 = 0.
            /// </summary>
            public override int GetHashCode()
            {
                return (int)this.type * 12345 ^ (this.path != null ? this.path.GetHashCode() : 0) ^ this.message.GetHashCode() ^ this.startLine * (this.startColumn + 1) ^ this.endLine * (this.endColumn + 1);
            }

            /// <summary>
            /// Two Notifies are equal only when severity, path, message and the whole span all
            /// match; this is what lets the hash set in Add drop repeats.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is Notify other))
                {
                    return false;
                }
                return this.type == other.type && string.Equals(this.path, other.path) && this.message.Equals(other.message) && this.startLine == other.startLine && this.startColumn == other.startColumn && this.endLine == other.endLine && this.endColumn == other.endColumn;
            }

            /// <summary>
            /// Orders first by severity, then by path, then by start line. Columns and end
            /// positions are ignored, so two entries on the same line of the same file and severity
            /// compare as 0. The path test uses string value equality, and string.Compare puts a
            /// null path before any non-null one.
            /// </summary>
            public int CompareTo(Notify other)
            {
                if (other == null)
                {
                    return 1;
                }
                if (this.type != other.type)
                {
                    return (int)this.type - (int)other.type;
                }
                if (this.path != other.path)
                {
                    return string.Compare(this.path, other.path);
                }
                return this.startLine - other.startLine;
            }

            public override string ToString()
            {
                return this.Message;
            }
        }

        /// <summary>
        /// Counters per severity. Only the Out methods raise them, and only after Add has accepted
        /// a new entry.
        /// </summary>
        protected int errorCount = 0;
        protected int warningCount = 0;
        protected int notifyCount = 0;

        /// <summary>
        /// Entries in the order they were reported. notifyHashes holds the same entries for fast
        /// duplicate lookup, and the two must change together.
        /// </summary>
        protected List<Notify> notifies = new List<Notify>();
        protected HashSet<Notify> notifyHashes = new HashSet<Notify>();

        /// <summary>
        /// Read on every report for CurrentFilePath, so each entry records the file that was
        /// current when it was raised.
        /// </summary>
        protected Script script;

        public Notifies(Script script)
        {
            this.script = script;
        }

        /// <summary>
        /// [en] Clear the reference information. [/en]
        /// [ja] 参照情報を消去します。[/ja]
        /// </summary>
        internal void Clear()
        {
            this.notifies.Clear();
            this.notifyHashes.Clear();
            this.errorCount = 0;
            this.warningCount = 0;
            this.notifyCount = 0;
        }

        public int ErrorCount => this.errorCount;
        public int WarningCount => this.warningCount;
        public int NotifyCount => this.notifyCount;

        /// <summary>
        /// Each of these properties filters into a new list on every read, so changing the result
        /// does not touch the stored entries.
        /// </summary>
        public List<Notify> ErrorList => this.notifies.Where(item => item.Type == NotifyType.Error).ToList();
        public List<Notify> WarningList => this.notifies.Where(item => item.Type == NotifyType.Warning).ToList();
        public List<Notify> NotifyList => this.notifies.Where(item => item.Type == NotifyType.Notify).ToList();
        public List<Notify> OtherThanErrorNotifies => this.notifies.Where(item => item.Type != NotifyType.Error).ToList();

        /// <summary>
        /// Sorts in place by Notify.CompareTo. List.Sort is not stable, so entries that compare as
        /// 0 may change their relative order.
        /// </summary>
        internal void Sort()
        {
            this.notifies.Sort();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy. Changes made through it skip notifyHashes
        /// and the counters.
        /// </summary>
        public List<Notify> AllNotifies => this.notifies;

        internal void OutError(string format, params object[] parameters)
        {
            // Every position is -1, so the entry carries no location and its Message takes the
            // final, message-only branch.
            OutError(-1, -1, -1, -1, format, parameters);
        }

        internal void OutError(int line, string format, params object[] parameters)
        {
            OutError(line, -1, -1, -1, format, parameters);
        }

        /// <summary>
        /// The parameters arrive as start line, start column, end line, end column, but the Notify
        /// constructor expects both lines first, so the call reorders them.
        /// </summary>
        internal void OutError(int startLine, int startColumn, int endLine, int endColumn, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            // A duplicate of an entry already stored is dropped here and leaves errorCount
            // unchanged.
            if (Add(new Notify(NotifyType.Error, this.script.CurrentFilePath, message, startLine, endLine, startColumn, endColumn)))
            {
                this.errorCount++;
            }
        }

        internal void OutError(QUT.Gppg.LexLocation location, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Error, this.script.CurrentFilePath, message, location)))
            {
                this.errorCount++;
            }
        }

        internal void OutError(SyntaxBase syntaxBase, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Error, this.script.CurrentFilePath, message, syntaxBase)))
            {
                this.errorCount++;
            }
        }

        internal void OutWarn(string format, params object[] parameters)
        {
            // Like OutError(format): no location, so it is shown as the bare message.
            OutWarn(-1, -1, -1, -1, format, parameters);
        }

        internal void OutWarn(string path, int line, string format, params object[] parameters)
        {
            OutWarn(line, -1, -1, -1, format, parameters);
        }

        /// <summary>
        /// Same reordering and duplicate handling as the matching OutError, counting into
        /// warningCount.
        /// </summary>
        internal void OutWarn(int startLine, int startColumn, int endLine, int endColumn, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Warning, this.script.CurrentFilePath, message, startLine, endLine, startColumn, endColumn)))
            {
                this.warningCount++;
            }
        }

        internal void OutWarn(QUT.Gppg.LexLocation location, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Warning, this.script.CurrentFilePath, message, location)))
            {
                this.warningCount++;
            }
        }

        internal void OutWarn(SyntaxBase syntaxBase, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Warning, this.script.CurrentFilePath, message, syntaxBase)))
            {
                this.warningCount++;
            }
        }

        internal void OutNotify(string format, params object[] parameters)
        {
            // Reports a note with every position at -1, the same pattern as the other
            // location-less overloads.
            OutNotify(-1, -1, -1, -1, format, parameters);
        }

        internal void OutNotify(string path, int line, string format, params object[] parameters)
        {
            OutNotify(line, -1, -1, -1, format, parameters);
        }

        /// <summary>
        /// Same reordering and duplicate handling as the matching OutError, counting into
        /// notifyCount.
        /// </summary>
        internal void OutNotify(int startLine, int startColumn, int endLine, int endColumn, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Notify, this.script.CurrentFilePath, message, startLine, endLine, startColumn, endColumn)))
            {
                this.notifyCount++;
            }
        }

        internal void OutNotify(QUT.Gppg.LexLocation location, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Notify, this.script.CurrentFilePath, message, location)))
            {
                this.notifyCount++;
            }
        }

        internal void OutNotify(SyntaxBase syntaxBase, string format, params object[] parameters)
        {
            string message = OldC.sprintf(format, parameters);
            if (Add(new Notify(NotifyType.Notify, this.script.CurrentFilePath, message, syntaxBase)))
            {
                this.notifyCount++;
            }
        }


        /// <summary>
        /// Returns true and stores the entry in both collections only when no equal Notify exists,
        /// so a repeated report with the same severity, path, message and span is ignored.
        /// </summary>
        private bool Add(Notify notify)
        {
            if (!this.notifyHashes.Contains(notify))
            {
                this.notifyHashes.Add(notify);
                this.notifies.Add(notify);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Summary line built from the three counters, which count only distinct accepted entries.
        /// </summary>
        public override string ToString()
        {
            return "Errors:" + this.errorCount + " Warnings:" + this.warningCount + " Notifies:" + this.notifyCount;
        }
    }
}
