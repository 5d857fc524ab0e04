namespace dorritia {
    /// <summary>
    /// Return is not a file system kind and sits beside File and Dir.
    /// </summary>
    public enum FileKind {
        File, Dir, Return
    }
}
