/*
 * A read-only view of an SFile. Every property forwards to the wrapped path, and Path gives
 * FullPath passed through ToSlash.
 */
using cssys;
using System;

namespace dorritia
{
    public class FFile
    {
        /// <summary>
        /// Set once by the constructor; no member changes it.
        /// </summary>
        SFile _path;
        public FFile(SFile path)
        {
            _path = path;
        }

        public string Name
        {
            get { return _path.Name; }
        }

        public string Path
        {
            get { return _path.FullPath.ToSlash(); }
        }

        public SFile Directory
        {
            get { return _path.Directory; }
        }

        public string NameWithoutExtension
        {
            get { return _path.NameWithoutExtension; }
        }

        public string Extension
        {
            get { return _path.Extension; }
        }

        public int Size
        {
            get { return (int)_path.Size; }
        }

        public bool Exists
        {
            get { return _path.Exists; }
        }

        public DateTime LastModified
        {
            get { return _path.LastModified; }
        }

        public bool IsFile
        {
            get { return _path.IsFile; }
        }

        public bool IsDirectory
        {
            get { return _path.IsDirectory; }
        }
    }
}
