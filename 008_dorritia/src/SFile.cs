/*
 * Describes a script-level file path along with its file name, timestamp and size. SetCloudDrive
 * parses every path that is not null. A path whose text before the first colon is longer than one
 * character is split into a lowercased drive name and the rest, and no file-system information is
 * read for it. Any other path has its separators converted to slashes and gets its timestamp and
 * size from FileInfo. Ordering operators compare timestamps, while equality, hashing and ToString
 * use the stored path text.
 */
using System;
using System.Text.Json;
using System.IO;
using cssys;

namespace dorritia
{
    /// <summary>
    /// An instance of FileInfo is exists, TimeStamp is FileInfo.LastWriteTime.
    /// An instance of FileInfo is not exists, size is zero.
    /// </summary>
    public class SFile  : SyntaxBaseCheckerble
    {
        /// <summary>
        /// Only set for paths without a drive-name prefix; while it is null, IsDirectory and IsFile
        /// both return false.
        /// </summary>
        FileInfo _info;
        string _driveName;
        Script _script;
        string _path;
        string _name;
        DateTime _time;
        Int64 _size;
        bool _relative;

        public SFile(Script script)
        {
            _script = script;
            _path = null;
            _name = null;
            _size = 0;
            _relative = false;
        }

        public SFile(Script script, string path)
        {
            _script = script;
            if (path != null)
            {
                SetCloudDrive(path);
            }
            else
            {
                _path = null;
                _name = null;
                _size = 0;
                _relative = false;
            }
        }

        /// <summary>
        /// Converts to FullPath, which is resolved against the current directory; ToString returns
        /// the stored path instead.
        /// </summary>
        public static implicit operator string(SFile path)
        {
            return path.FullPath;
        }

        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // Assigning a path parses it again, which refreshes the name, relative flag,
                // timestamp and size together.
                if (value != null)
                {
                    SetCloudDrive(value);
                }
                else
                {
                    _path = null;
                    _name = null;
                    _size = 0;
                    _relative = false;
                }
            }
        }

        public DateTime LastModified
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        public Int64 Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        public string FullPath
        {
            get
            {
                // Relative paths are combined with SCopy.CurrentDirectory, which is a different
                // source from the _script.CurrentDirectory that SetCloudDrive uses.
                if (_relative)
                {
                    return StringUtil.PathNormalize(System.IO.Path.Combine(_script.SCopy.CurrentDirectory, _path));
                }
                string fullPath = _path;
                // A path without a colon borrows the current directory's prefix up to and
                // including its first colon; for example, "/a/b" with a current directory of
                // "D:/w" becomes "D:/a/b".
                if (fullPath.IndexOf(':') < 0)
                {
                    int n;
                    if ((n = _script.SCopy.CurrentDirectory.IndexOf(':')) >= 0)
                    {
                        fullPath = _script.SCopy.CurrentDirectory.Substring(0, n + 1) + fullPath;
                    }
                }
                return StringUtil.PathNormalize(fullPath);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string NameWithoutExtension
        {
            get
            {
                // An empty path gives an empty name, while a null path fails on the Length read.
                if (_path.Length == 0)
                {
                    return "";
                }
                return System.IO.Path.GetFileNameWithoutExtension(_path);
            }
        }

        public SFile Directory
        {
            get
            {
                return new SFile(_script, StringUtil.PathNormalize(System.IO.Path.GetDirectoryName(FullPath)));
            }
        }

        public string DirectoryWithoutDrive
        {
            get
            {
                string dirName = StringUtil.PathNormalize(System.IO.Path.GetDirectoryName(FullPath));
                int n;
                // Drops everything up to and including the first colon. Without a colon, the
                // directory is wrapped again and converted through FullPath.
                if ((n = dirName.IndexOf(':')) >= 0)
                {
                    return dirName.Substring(n + 1);
                }
                return (string)new SFile(_script, dirName);
            }
        }

        public string Extension
        {
            get
            {
                if (_path.Length == 0)
                {
                    return "";
                }
                // GetExtension returns ".txt" for "a/b.txt", and the leading dot is cut off to
                // give "txt".
                string extension = SExtension.ToSlash(System.IO.Path.GetExtension(_path));
                if (extension != "")
                {
                    return extension.Substring(1);
                }
                return "";
            }
        }

        public bool HasExtension
        {
            get
            {
                if (_path.Length == 0)
                {
                    return false;
                }
                return System.IO.Path.HasExtension(_path);
            }
        }

        public bool IsRelative
        {
            get
            {
                return _relative;
            }
        }

        public bool IsRoot
        {
            get
            {
                if (_path.Length == 0)
                {
                    return false;
                }
                // Compares case-insensitively with slashes: for "C:/", the root "C:\" becomes
                // "C:/" and equals the full path, so the result is true.
                return SExtension.ToSlash(System.IO.Path.GetPathRoot(FullPath)).ToLower() == SExtension.ToSlash(FullPath).ToLower();
            }
        }

        public bool IsDirectory
        {
            get
            {
                return _info != null && (_info.Attributes & FileAttributes.Directory) != 0;
            }
        }

        public bool IsFile
        {
            get
            {
                return _info != null && (_info.Attributes & FileAttributes.Directory) == 0;
            }
        }

        public bool Exists
        {
            get
            {
                if (_path == null)
                {
                    return false;
                }
                // Tests the stored _path rather than FullPath, and accepts either a file or a
                // directory.
                return System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);
            }
        }


        public SFile Clone()
        {
            // The object initializer runs after the one-argument constructor and overwrites every
            // field, so no path is parsed again and no file-system access happens.
            SFile copy = new SFile(_script)
            {
                _info = _info,
                _driveName = _driveName,
                _script = _script,
                _path = _path,
                _name = _name,
                _time = _time,
                _size = _size,
                _relative = _relative
            };

            return copy;
        }

        /// <summary>
        /// Takes the relative flag from the raw path, then makes a relative path absolute against
        /// the script's current directory before splitting off any drive name.
        /// </summary>
        protected void SetCloudDrive(string path)
        {
            _relative = !SPath.IsFullPath(path);
            if (_relative)
            {
                path = System.IO.Path.Combine(_script.CurrentDirectory, path);
            }
            int n = path.IndexOf(":");
            // "ab:/x/y.txt" takes this branch and gives the drive name "ab" and the path
            // "/x/y.txt". "C:/x" has a one-character prefix and goes to the local branch.
            if (n >= 0 && path.Substring(0, n).Length > 1)
            {
                _path = path.Substring(n + 1);
                _driveName = path.Substring(0, n).ToLower();
                _name = System.IO.Path.GetFileName(path);
                _time = default(DateTime);
                _size = 0;
                // The flag is recomputed on the part after the colon, so it reflects the remainder
                // rather than the whole input.
                _relative = !SPath.IsFullPath(_path);
            }
            else
            {
                try
                {
                    path = _path = SExtension.ToSlash(path);
                    _name = System.IO.Path.GetFileName(path);
                    _info = new FileInfo(path);
                    _time = _info.LastWriteTime;
                    // FileInfo.Length throws for a missing file or for a directory; the catch
                    // below then keeps a FileInfo and sets the size to 0.
                    _size = _info.Length;
                }
                catch (Exception)
                {
                    _info = new FileInfo(path);
                    _size = 0;
                }
            }
        }

        internal static SFile Combine(Script script, SFile o1, SFile o2)
        {
            // Combines the stored paths without their drive names, and the result is parsed again
            // by the constructor.
            return new SFile(script, System.IO.Path.Combine(o1._path, o2._path));
        }

        public static bool operator <(SFile o1, SFile o2)
        {
            // Paths with a drive-name prefix keep the default timestamp, so they compare equal to
            // one another.
            return o1._time < o2._time;
        }

        public static bool operator <=(SFile o1, SFile o2)
        {
            return o1._time <= o2._time;
        }

        public static bool operator >(SFile o1, SFile o2)
        {
            return o1._time > o2._time;
        }

        public static bool operator >=(SFile o1, SFile o2)
        {
            return o1._time >= o2._time;
        }

        public override bool Equals(object o)
        {
            // Equality looks only at the stored path text, so drive names and case differences are
            // not considered.
            return o is SFile && _path == ((SFile)o)._path;
        }

        public override int GetHashCode()
        {
            return _path.GetHashCode();
        }

        public override string ToString()
        {
            return _path;
        }
    }
}
