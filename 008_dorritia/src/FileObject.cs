/*
 * An FFile that carries a FileKind tag callers may change.
 */
namespace dorritia
{
    public class FileObject : FFile
    {
        public FileObject(SFile path, FileKind kind) : base(path)
        {
            Kind = kind;
        }

        public FileKind Kind { get; set; }
    }
}
