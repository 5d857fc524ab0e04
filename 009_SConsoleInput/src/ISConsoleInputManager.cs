/*
 * Supplies the file-system side of path prompts: it resolves full paths, lists entries for
 * completion, rebuilds the typed path from an entry and swaps the working directory.
 */
using System.Text;

namespace SConsoleInput;
public interface ISConsoleInputManager
    {
    public string GetFullPath (string path);
    SStringItems GetFileList (string path, bool isDirectoryOnly, string[] fileExtensions);
    StringBuilder GetNewPathStringBuilder (StringBuilder sb, SStringItems stringItems, int index);
    string SetTemporaryCurrentDirectory (string? path);
    void RestoreTemporaryCurrentDirectory (string path);
    void OnForcedStopped ();
    }
