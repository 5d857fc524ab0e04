/*
 * Identifies a breakpoint by source file and line, storing the file as a full, lower-cased path
 * passed through ToSlash so the same file written differently compares equal. Equals and
 * GetHashCode agree, so instances can serve as set or dictionary keys.
 */
using System.IO;
using cssys;

namespace dorritia
{
    public class Breakpoint
    {
        public string File { get; set; }
        public int Line { get; set; }
        public Breakpoint( string file, int line )
        {
            this.File = Path.GetFullPath(file).ToSlash().ToLower();
            this.Line = line;
        }
        public Breakpoint( SyntaxBase syntax )
        {
            this.File = Path.GetFullPath( syntax.File ).ToSlash().ToLower();
            this.Line = syntax.Line;
        }
        public override int GetHashCode()
        {
            return this.File.GetHashCode() ^ this.Line * 12345;
        }

        public override bool Equals(object? obj)
        {
            var other = obj as Breakpoint;
            if (other == null)
                return false;
            return this.File.Equals( other.File ) && Line == other.Line;
        }
    }
}
