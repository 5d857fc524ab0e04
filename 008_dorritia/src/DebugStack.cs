/*
 * Describes one call-stack frame by file, line and SStack; the constructor leaves Variables unset.
 */
using System.Collections.Generic;

namespace dorritia
{
    public class DebugStack
    {
        public string File { get; set; }
        public int Line { get; set; }
        public SStack Stack { get; set; }
        public List<DebugVariable> Variables { get; set; }

        public DebugStack( string file, int line, SStack stack  )
        {
            File = file;
            Line = line;
            Stack = stack;
        }
        public override string ToString()
        {
            // A negative line marks the global frame: "a.cs" with 12 gives "a.cs(12)", and with -1
            // gives "a.cs(Global)".
            if (0 <= this.Line)
                return $"{this.File}({this.Line})";
            else
                return this.File + "(Global)";
        }
    }
}
