/*
 * A TextWriter whose Write(string) passes each string to WriterDelegate, when one is set, before
 * the base TextWriter handling; Encoding reports UTF-8.
 */
using System.IO;
using System.Text;

namespace dorritia
{
    public class DebugConsoleWriter : TextWriter
    {
        public delegate void DebugConsoleWriterDelegate( string text );
        public override Encoding Encoding { get { return Encoding.UTF8; } }
        public DebugConsoleWriterDelegate WriterDelegate { get; set; }
        public override void Write( string value )
        {
            if (this.WriterDelegate != null)
                this.WriterDelegate( value );

            base.Write(value);
        }
    }
}
