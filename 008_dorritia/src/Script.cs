/*
 * Holds the state of one script compilation. This includes the stacks describing the source files
 * being read (paths, lines, resume positions, syntax versions), the global block and global
 * variables, and the block, function, statement and hash stacks that are exposed through Push, Pop
 * and Current members for use while parsing. A caller first loads source with SetScriptCode,
 * SetScriptCodeFromFile or SetScriptCodeFromLines, then calls Parse, which runs the parser over
 * the top entry of the lines stack in phase 0 and again in phase 1. An import pushes a new file,
 * and CloseLines returns to the importing file. FormatFilePaths turns the files read into a
 * SourceFile tree relative to their common root.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SCloudDriveSdk;
using cssys;

namespace dorritia
{
    public class Script
    {
        /// <summary>
        /// Set by the constructors and passed to DummySCopy whenever a placeholder SCopy is
        /// created.
        /// </summary>
        protected string _regionCode;
        protected Parser parser;
        protected Interpreter? _interpreter;
        protected Notifies notifies;

        /// <summary>
        /// Pushed for every loaded file. CurrentSyntaxVersion also returns it when no file is on
        /// the stack.
        /// </summary>
        private int DefaultSyntaxVersion = 15;

        protected string? currentDir;
        protected string? sourceRootPath;
        protected SBlockStatement? globalBlock;
        protected bool _isCompiling;
        /// <summary>
        /// 0 during the first parser pass and 1 during the second. It is included in error messages
        /// and in ScriptUncaughtException.
        /// </summary>
        protected int phase;
        protected SExpressionBase _resultExpr;
        protected bool _rootReduce;       // true: Root reduce
        protected ISCopy _iscopy;
        protected OutputDelegateManager _outputDelegateManager;
        protected List<string> importDirs = new List<string>();

        /// <summary>
        /// These file stacks move together. filePathStack, lines and syntaxVersionStack get one
        /// push per loaded file. fileLineStack and fileNumStack are pushed only by imports, and
        /// hold the line and scanner position in the importing file to resume from.
        /// </summary>
        protected Stack<string> filePathStack = new Stack<string>();
        protected Stack<int> fileLineStack = new Stack<int>();
        protected Stack<int> fileNumStack = new Stack<int>();
        protected Stack<List<string>> lines = new Stack<List<string>>();
        protected Stack<int> syntaxVersionStack = new Stack<int>();

        /// <summary>
        /// Every file path read, in reading order. Index 0 is MainFile. Imports add a path only if
        /// it is not already present.
        /// </summary>
        protected List<string> filePaths = new List<string>();
        protected List<SourceFile> sources = new List<SourceFile>();
        protected Dictionary<string, SExpressionHash> _objects = new Dictionary<string, SExpressionHash>();
        protected List<SVariable> globalVars = new List<SVariable>();
        protected Stack<SBlockStatement> blockStack = new Stack<SBlockStatement>();
        protected Stack<SFunction> functionStack = new Stack<SFunction>();
        protected Stack<SStatementBase> statementStack = new Stack<SStatementBase>();
        protected Stack<SExpressionHash> hashStacks = new Stack<SExpressionHash>();
        /// <summary>
        /// Used as a first-in, first-out queue: PushSyntax appends and PopSyntax removes from the
        /// front.
        /// </summary>
        protected List<SyntaxBase> syntaxStacks = new List<SyntaxBase>();
        /// <summary>
        /// Maps a lower-cased, slash-separated full path to the set of line numbers that carry
        /// syntax. It is filled by AddFileLine and queried by HasCodeAddFileLine.
        /// </summary>
        protected Dictionary<string, HashSet<int>> _fileLines = new Dictionary<string, HashSet<int>>();
        /// <summary>
        /// Objects looked up by name. The constructors register this script under "script".
        /// </summary>
        protected Dictionary<string, object> _specialObjects = new Dictionary<string, object>();
        internal Match _match;

        public string RegionCode
        {
            get { return _regionCode; }
        }

        /// <summary>
        /// Assigning null installs a DummySCopy for this region and also replaces
        /// _outputDelegateManager with a new instance.
        /// </summary>
        internal ISCopy SCopy
        {
            get { return _iscopy; }
            set
            {
                _iscopy = value;
                // Set Dummy Interface object when value is null
                if (value == null)
                {
                    _iscopy = new DummySCopy(_regionCode);
                    _outputDelegateManager = new OutputDelegateManager();
                }
            }
        }

        public OutputDelegateManager OutputDelegateManager
        {
            get { return _outputDelegateManager; }
        }

        public Interpreter? Interpreter
        {
            get { return _interpreter; }
            internal set { _interpreter = value; }
        }

        internal bool IsCompiling
        {
            get { return _isCompiling; }
        }

        /// <summary>
        /// Takes the region code from the current culture.
        /// </summary>
        public Script(string[] args)
            : this(cssys.SCulture.GetRegionCode(), args)
        { }

        /// <summary>
        /// Order matters here. globalBlock must exist before AddGlobalVariable stores ARGS in it.
        /// It is then pushed as the bottom of the block stack, so CurrentBlock returns the global
        /// block until another block is pushed.
        /// </summary>
        public Script(string regionCode, string[] args)
        {
            this._regionCode = regionCode;

            this._iscopy = new DummySCopy(regionCode);
            this.globalBlock = new SBlockStatement(this); // global block
            this.parser = new Parser(this);
            this.notifies = new Notifies(this);
            var arguments = new SVariable(this, "ARGS", args);
            this.AddGlobalVariable(arguments);

            this.PushBlock(this.globalBlock); // Push block object
            _specialObjects.Add("script", this);
            _outputDelegateManager = new OutputDelegateManager();

            CurrentSwitchValue = new SValue(this);
        }
        /// <summary>
        /// Creates a script with its own global block, stacks and ARGS variable, while reusing the
        /// SCopy and output delegate manager of the given script.
        /// </summary>
        public Script(Script script, string[] args)
        {
            this._regionCode = script._regionCode;

            this.globalBlock = new SBlockStatement(this); // global block
            this.parser = new Parser(this);
            this.notifies = new Notifies(this);
            var arguments = new SVariable(this, "ARGS", args);
            this.AddGlobalVariable(arguments);

            this.PushBlock(this.globalBlock); // Push block object
            _specialObjects.Add("script", this);

            this._iscopy = script._iscopy;
            _outputDelegateManager = script._outputDelegateManager;

            CurrentSwitchValue = new SValue(this);
        }

        /// <summary>
        /// Shares, rather than copies, the given script's global block, file stacks, variable list,
        /// block, function, statement and hash stacks, syntax queue and special objects, so pushes
        /// and pops on either script affect both. Its lines stack, importDirs, _fileLines, _objects
        /// and sources start empty. It gets its own parser and Notifies.
        /// </summary>
        public Script(Script script)
        {
            this._regionCode = script._regionCode;

            this.globalBlock = script.globalBlock;
            this.parser = new Parser(this);
            this.notifies = new Notifies(this);

            this.filePathStack = script.filePathStack;
            this.filePaths = script.filePaths;
            this.fileLineStack = script.fileLineStack;
            this.fileNumStack = script.fileNumStack;
            this.syntaxVersionStack = script.syntaxVersionStack;
            this.globalVars = script.globalVars;
            this.blockStack = script.blockStack;
            this.functionStack = script.functionStack;
            this.statementStack = script.statementStack;
            this.hashStacks = script.hashStacks;
            this.syntaxStacks = script.syntaxStacks;
            this._specialObjects = script._specialObjects;

            this._iscopy = script._iscopy;
            _outputDelegateManager = script._outputDelegateManager;
            this.phase = script.phase;
        }

        /// <summary>
        /// Resets the file stacks and the compile-time stacks, but keeps globalVars, globalBlock,
        /// _specialObjects, importDirs and _fileLines. Emptying blockStack also removes the global
        /// block that the constructor pushed.
        /// </summary>
        public void Clear()
        {
            _isCompiling = false;

            filePathStack.Clear();
            filePaths.Clear();
            fileLineStack.Clear();
            fileNumStack.Clear();
            syntaxVersionStack.Clear();
            lines.Clear();
            blockStack.Clear();
            functionStack.Clear();
            statementStack.Clear();
            syntaxStacks.Clear();

            notifies.Clear();
            CurrentSwitchValue = new SValue(this);
        }

        public void AddSpecialObject(string argumentName, object specialObject)
        {
            // Dictionary.Add throws ArgumentException for a name that is already present,
            // including "script".
            _specialObjects.Add(argumentName, specialObject);
        }

        public object? GetSpecialObject(string argumentName) {
            if (_specialObjects.ContainsKey(argumentName)) {
                return _specialObjects[argumentName];
            }
            return null;
        }

        // Using only interpreter
        public void SetScriptCode(string code)
        {
            lines.Clear();

            // An empty path is pushed so that CurrentFilePath is non-null when Parse checks it. No
            // syntax version is pushed, so CurrentSyntaxVersion falls back to the default.
            filePathStack.Push("");
            List<string> ls = new List<string>();
            ls.Add("##" + code + ";");
            lines.Push(ls);
        }

        // Using only interpreter
        internal void SetScriptCodeInner(string code)
        {
            // Same wrapping as SetScriptCode, but filePathStack is left unchanged, so the current
            // file path stays in effect. Clearing lines discards any file lines loaded earlier.
            lines.Clear();

            List<string> ls = new List<string>();
            ls.Add("##" + code + ";");
            lines.Push(ls);
        }

        public int SetScriptCodeFromFile(string filePath)
        {
            return SetScriptCodeFromFile(filePath, false);
        }

        /// <summary>
        /// Reads the whole file as UTF-8 lines, then pushes its path, its lines and the default
        /// syntax version. Returns 0 on success. On failure it reports through notifies and returns
        /// 1, or throws DebuggerException when called for the interpreter.
        /// </summary>
        internal int SetScriptCodeFromFile(string filePath, bool isInterpreter)
        {
            // destFP is the path actually opened. fp supplies the slashed full path that is
            // recorded and reported.
            string destFP = SCopy.ConvertDestinationDriveDir(filePath, _iscopy.CurrentDirectory!);
            var fp = SPath2.FromPath(filePath, _iscopy.ICloudDrive);
            // Set before the read is attempted, so the first load sets MainSourceFilePath even if
            // it fails.
            if (MainSourceFilePath==null) {
                MainSourceFilePath = fp.SlashedFullPath;
            }
            try
            {
                List<string> ls = new List<string>();
                StreamReader sr = new StreamReader(destFP, Encoding.GetEncoding("UTF-8"));
                // The Peek loop reads every remaining line until the end of the stream.
                while (sr.Peek() != -1)
                {
                    ls.Add(sr.ReadLine());
                }
                sr.Close();
                // Records the SCopy current directory at load time. It is exposed as
                // CurrentDirectory.
                currentDir = _iscopy.CurrentDirectory;

                filePathStack.Push(fp.SlashedFullPath);
                filePaths.Add(fp.SlashedFullPath);
                lines.Push(ls);
                syntaxVersionStack.Push(DefaultSyntaxVersion);

                return 0;
            }
            catch (Exception)
            {
                if (!isInterpreter)
                {
                    notifies.OutError("Can not open file '%s'.", fp.SlashedFullPath);
                }
                else
                {
                    throw new DebuggerException(_interpreter?.LastSyntax, "Can not open file '%s'.", fp.SlashedFullPath);
                }
                return 1;
            }
        }

        /// <summary>
        /// Like SetScriptCodeFromFile, but the caller supplies the lines. The file must exist, yet
        /// its content is not read, and the given list is pushed as-is.
        /// </summary>
        public int SetScriptCodeFromLines(string filePath, List<string> lines)
        {
            string destFP = SCopy.ConvertDestinationDriveDir(filePath, _iscopy.CurrentDirectory!);
            var fp = SPath2.FromPath(filePath, _iscopy.ICloudDrive);
            if (!fp.IsExists)
            {
                notifies.OutError("Can not open file '%s'.", fp.SlashedFullPath);
                return 1;
            }
            if (MainSourceFilePath==null) {
                MainSourceFilePath = fp.SlashedFullPath;
            }
            currentDir = _iscopy.CurrentDirectory;

            filePathStack.Push(fp.SlashedFullPath);
            filePaths.Add(fp.SlashedFullPath);
            this.lines.Push(lines);
            syntaxVersionStack.Push(DefaultSyntaxVersion);

            return 0;
        }

        public void AddImportSearchDir(string dir)
        {
            // Paths are compared after ToSlash, so paths that are equal after that conversion are
            // stored once. Import lookups try the directories in insertion order.
            string dir2 = dir.ToSlash();
            if (importDirs.IndexOf(dir2) < 0)
            {
                importDirs.Add(dir2);
            }
        }

        internal int ImportScriptCodeFromFile(QUT.Gppg.LexLocation location, string filePath)
        {
            string destFP = SCopy.ConvertDestinationDriveDir(filePath, this.CurrentFileDirectory!);
            // ImportFilePath converts to slash and Directory is that the directory of import file
            string saveDir = _iscopy.CurrentDirectory!;
            // The SCopy directory is switched temporarily so that relative paths resolve from the
            // importing file. The finally block restores it on every exit path.
            _iscopy.CurrentDirectory = this.CurrentFileDirectory;
            var fp = SPath2.FromPath(filePath, _iscopy.ICloudDrive);
            int dirIndex = 0;
            // Example: importing "lib/x" that is not found next to the importer, with importDirs
            // ["/a","/b"], tries "/a/lib/x" and then "/b/lib/x". If neither exists, fp keeps the
            // last candidate and the read fails into the catch.
            while (!File.Exists(fp) && dirIndex < importDirs.Count)
            {
                fp = SPath2.FromPath(importDirs[dirIndex++] + "/" + filePath, _iscopy.ICloudDrive);
            }
            // The file read is the one found.
            destFP = SCopy.ConvertDestinationDriveDir(fp, this.CurrentFileDirectory!);
            try
            {
                List<string> ls = new List<string>();
                StreamReader sr = new StreamReader(destFP, Encoding.GetEncoding("UTF-8"));
                while (sr.Peek() != -1)
                {
                    ls.Add(sr.ReadLine());
                }
                sr.Close();
                // Captured before LineNumber and SetSource below overwrite the values that
                // CloseLines later restores.
                this.fileLineStack.Push(this.parser.LineNumber);
                this.fileNumStack.Push(this.parser.scanner.currentPos());

                this.filePathStack.Push(fp.SlashedFullPath);
                // A path imported several times is listed once for FormatFilePaths, although
                // filePathStack still gets a push each time.
                if (!this.filePaths.Contains(fp.SlashedFullPath))
                {
                    this.filePaths.Add(fp.SlashedFullPath);
                }
                this.lines.Push(ls);
                this.syntaxVersionStack.Push(DefaultSyntaxVersion);
                this.parser.LineNumber = 1;
                this.parser.scanner.SetSource(this.lines.Peek());

                return 0;
            }
            catch (Exception)
            {
                this.notifies.OutError(location, "Can not open import file '%s'.", fp.SlashedFullPath);
                return 1;
            }
            finally
            {
                _iscopy.CurrentDirectory = saveDir;
            }
        }

        internal bool RootReduce
        {
            get { return _rootReduce; }
            set { _rootReduce = value; }
        }

        internal bool CloseLines()
        {
            if (this.fileLineStack.Count > 0 && this.lines.Count > 1)
            {
                this.parser.LineNumber = this.fileLineStack.Pop() + 1;
                this.filePathStack.Pop();
                this.lines.Pop();
                this.syntaxVersionStack.Pop();
                this.parser.scanner.SetSource(this.lines.Peek(), this.fileNumStack.Pop());

                return false;
            }
            else
            {
                return true;
            }
        }

        internal void SetExpressionBase(SExpressionBase expr)
        {
            _resultExpr = expr;
        }
        internal SExpressionBase ResultExpression
        {
            get { return _resultExpr; }
            set { _resultExpr = value; }
        }


        /// <summary>
        /// Marks the variable as initialized and added by the program, then stores it both in the
        /// list and in the global block's variable dictionary.
        /// </summary>
        public void AddGlobalVariable(SVariable v)
        {
            v.IsInitialized = true;
            v.IsProgramAdded = true;

            this.globalVars.Add(v);
            this.globalBlock.AddVariable(v);
        }

        /// <summary>
        /// Looks the name up in the global block's variables and returns ActualVariable, or null
        /// when the name is absent.
        /// </summary>
        public SValue? GetGlobalVariable(string name)
        {
            Dictionary<string, SVariable> globalVars = globalBlock.Variables;
            if (globalVars.ContainsKey(name))
            {
                return globalVars[name].ActualVariable;
            }
            return null;
        }

        /// <summary>
        /// Throws InvalidOperationException when no source has been loaded. Each pass sets phase
        /// first so that error messages show which pass failed. Any exception is reported to
        /// notifies with file, line and phase, and the error count is returned. Otherwise the count
        /// after both passes is returned, where 0 means success.
        /// </summary>
        public int Parse()
        {
            _isCompiling = true;
            this.notifies.Clear();

            // Runs before each pass, so the second pass sees a sources tree that includes files
            // imported during phase 0.
            this.FormatFilePaths();
            if (this.CurrentFilePath == null)
            {
                _isCompiling = false;
                throw new InvalidOperationException("Had not be initialized yet!");
            }

            try
            {
                this.phase = 0;
                this.parser.Run(this.lines.Peek());
            }
            catch (GeneralException ge)
            {
                _isCompiling = false;
                this.notifies.OutError("An error has been occurred at '%s'(%d):%d.\n%s"
                    , this.parser.FilePath, this.parser.LineNumber, this.phase, ge.ToString());
                return this.notifies.ErrorCount;
            }
            catch (Exception e)
            {
                _isCompiling = false;
                this.notifies.OutError("An error has been occurred at '%s'(%d):%d.\n%s"
                    , this.parser.FilePath, this.parser.LineNumber, this.phase, e.ToString());
                return this.notifies.ErrorCount;
            }

            this.FormatFilePaths();

            try
            {
                this.phase = 1;
                this.parser.Run(this.lines.Peek());
            }
            catch (Exception e)
            {
                _isCompiling = false;
                this.notifies.OutError("An error has been occurred at '%s'(%d):%d.\n%s"
                    , this.parser.FilePath, this.parser.LineNumber, this.phase, e.ToString());
                return this.notifies.ErrorCount;
            }
            _isCompiling = false;
            return this.notifies.ErrorCount;
        }

        /// <summary>
        /// Runs the parser once in the current phase without clearing notifies. Any exception is
        /// wrapped as a parse-kind ScriptUncaughtException carrying the file, line and phase,
        /// instead of being reported.
        /// </summary>
        internal int ParseInner()
        {
            try
            {
                this.parser.Run(this.lines.Peek());
            }
            catch (Exception e)
            {
                throw new ScriptUncaughtException(e, this.parser.FilePath, this.parser.LineNumber, this.phase);
            }

            return this.notifies.ErrorCount;
        }

        /// <summary>
        /// Normalizes the key to a lower-cased, slash-separated full path, so lookups ignore case.
        /// Syntax with an empty file name is not recorded.
        /// </summary>
        internal void AddFileLine(SyntaxBase syntax)
        {
            if (syntax.File != "")
            {
                string file = Path.GetFullPath(syntax.File).ToSlash().ToLower();
                HashSet<int> fc;
                if (!_fileLines.ContainsKey(file))
                {
                    _fileLines[file] = fc = new HashSet<int>();
                }
                else
                {
                    fc = _fileLines[file];
                }
                fc.Add(syntax.Line);
            }
        }
        internal bool HasCodeAddFileLine(string file, int line)
        {
            // Must use the same normalization as AddFileLine, or lookups would miss.
            file = Path.GetFullPath(file).ToSlash().ToLower();
            if (!_fileLines.ContainsKey(file))
            {
                return false;
            }
            return _fileLines[file].Contains(line);
        }

        // GlobalVariables is global variables.
        public List<SVariable> GlobalVariables
        {
            get { return this.globalVars; }
        }
        /// <summary>
        /// Builds a new dictionary on every read from the global block's variables whose type is
        /// Function. Changing the result does not change the block.
        /// </summary>
        public Dictionary<string, SValue> GlobalFunctions
        {
            get { return this.globalBlock.Variables.Where(v => v.Value.Type.IsTypes(STypes.Function, true)).ToDictionary(v => v.Key, v => (SValue)v.Value); }
        }

        internal SBlockStatement? GlobalBlock
        {
            get { return this.globalBlock; }
        }

        /// <summary>
        /// Set by the first SetScriptCodeFromFile or SetScriptCodeFromLines call.
        /// </summary>
        internal string? MainSourceFilePath
        {
            get;
            set;
        }
        public string? CurrentDirectory
        {
            get { return this.currentDir; }
        }
        internal string? CurrentFilePath
        {
            get
            {
                if (this.filePathStack.Count > 0)
                {
                    return this.filePathStack.Peek();
                }
                return null;
            }
        }
        internal string? CurrentFileDirectory
        {
            get
            {
                if (this.filePathStack.Count > 0)
                {
                    return this.filePathStack.Peek().GetDirName();
                }
                return null;
            }
        }

        /// <summary>
        /// The setter replaces only the top entry. With no file pushed, the assignment is ignored
        /// and the getter keeps returning the default.
        /// </summary>
        internal int CurrentSyntaxVersion
        {
            get {
                if (this.syntaxVersionStack.Count > 0)
                {
                    return this.syntaxVersionStack.Peek();
                }
                return DefaultSyntaxVersion;
            }
            set {
                if (this.syntaxVersionStack.Count > 0)
                {
                    this.syntaxVersionStack.Pop();
                    this.syntaxVersionStack.Push(value);
                }
            }
        }

        /// <summary>
        /// The first path in filePaths, which is the first file loaded.
        /// </summary>
        internal string? MainFile
        {
            get
            {
                if (this.filePaths.Count > 0)
                {
                    return this.filePaths[0];
                }
                return null;
            }
        }
        internal string? SourceRoot
        {
            get { return this.sourceRootPath; }
        }
        internal List<SourceFile> SourceFiles
        {
            get { return this.sources; }
        }
        internal Dictionary<string, SExpressionHash> Objects
        {
            get { return this._objects; }
        }
        public Notifies Notifies
        {
            get { return this.notifies; }
        }
        internal int Phase
        {
            get { return this.phase; }
            set { this.phase = value; }
        }

        internal SBlockStatement? CurrentBlock
        {
            get
            {
                if (this.blockStack.Count > 0)
                {
                    return this.blockStack.Peek();
                }
                return null;
            }
        }
        internal void PushBlock(SBlockStatement block)
        {
            this.blockStack.Push(block);
        }
        internal SBlockStatement PopBlock()
        {
            return this.blockStack.Pop();
        }
        internal void PopLines()
        {
            this.lines.Pop();
        }

        internal SFunction? CurrentFunction
        {
            get
            {
                if (this.functionStack.Count > 0)
                {
                    return this.functionStack.Peek();
                }
                return null;
            }
        }
        internal void PushFunction(SFunction function)
        {
            this.functionStack.Push(function);
        }
        internal void PopFunction()
        {
            this.functionStack.Pop();
        }

        internal SStatementBase? CurrentStatement
        {
            get
            {
                if (this.statementStack.Count > 0)
                {
                    return this.statementStack.Peek();
                }
                return null;
            }
        }
        internal void PushStatement(SStatementBase statement)
        {
            this.statementStack.Push(statement);
        }
        internal void PopStatement()
        {
            this.statementStack.Pop();
        }
        internal bool IsInCase
        {
            get;
            set;
        }
        internal SExpressionHash? CurrentHash
        {
            get
            {
                if (this.hashStacks.Count > 0)
                {
                    return this.hashStacks.Peek();
                }
                return null;
            }
        }
        internal void PushHash(SExpressionHash hash)
        {
            this.hashStacks.Push(hash);
        }
        internal void PopHash()
        {
            this.hashStacks.Pop();
        }
        internal void PushSyntax(SyntaxBase syntax)
        {
            this.syntaxStacks.Add(syntax);
        }
        /// <summary>
        /// Removes the oldest queued syntax. It throws ArgumentOutOfRangeException when the queue
        /// is empty.
        /// </summary>
        internal SyntaxBase PopSyntax()
        {
            SyntaxBase se = this.syntaxStacks[0];
            this.syntaxStacks.RemoveAt(0);
            return se;
        }

        /// <summary>
        /// Never returns null; it returns Match.Empty until a match is assigned.
        /// </summary>
        internal Match CurrentMatch
        {
            get
            {
                if (_match==null) {
                    return Match.Empty;
                }
                return _match;
            }
            set
            {
                this._match = value;
            }
        }

        /// <summary>
        /// Reset to a new SValue by the first two constructors and by Clear.
        /// </summary>
        internal SValue? CurrentSwitchValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets sourceRootPath to the longest common prefix of all file paths that ends in '/', or
        /// to the directory of the only file. It then splits each path's remainder into non-empty
        /// segments and builds sources: one leaf per file with increasing ids, placed under shared
        /// directory nodes.
        /// </summary>
        protected void FormatFilePaths()
        {
            if (this.filePaths == null || this.filePaths.Count == 0)
            {
                return;
            }

            // Example: for "/p/src/a.s" and "/p/lib/b.s" the shared prefix "/p/" becomes the root.
            // sources then holds directory "src" with leaf "a.s" (id 0) and directory "lib" with
            // leaf "b.s" (id 1).
            int i = 1;
            this.sourceRootPath = "";
            if (this.filePaths.Count > 1)
            {
                while (true)
                {
                    bool isSame = true;
                    string? comp = null;
                    foreach (var fp in this.filePaths)
                    {
                        string s = fp.Substring(0, i);
                        if (comp == null)
                        {
                            comp = s;
                        }
                        else if (comp != s)
                        {
                            isSame = false;
                            break;
                        }
                    }
                    if (!isSame)
                    {
                        break;
                    }
                    // The root advances only at a '/', so it ends on a directory boundary. For
                    // "/p/ab.s" and "/p/ac.s" the paths share "/p/a", but the root stays "/p/".
                    if (comp[i - 1] == '/')
                    {
                        this.sourceRootPath = comp;
                    }
                    i++;
                }
            }
            else
            {
                // The directory has no trailing slash, so the remainder starts with '/'. The empty
                // segment this produces is dropped by the filter below.
                this.sourceRootPath = Path.GetDirectoryName(this.filePaths[0]).ToSlash();
            }

            i = this.sourceRootPath.Length;
            List<string[]> spaths = new List<string[]>();
            foreach (var w in this.filePaths)
            {
                string[] words = w.Substring(i).Split('/');
                List<string> ws = new List<string>();
                foreach (string ww in words)
                {
                    // Trimming and dropping empty segments removes leading separators and doubled
                    // slashes.
                    string wwtrim = ww.Trim();
                    if (wwtrim.Length > 0)
                    {
                        ws.Add(wwtrim);
                    }
                }
                spaths.Add(ws.ToArray());
            }

            int id = 0;
            int index = 0;
            this.sources = new List<SourceFile>();
            // Keyed by the relative directory path joined with '/'. Files in the same directory
            // share one node, while directories with the same name under different parents stay
            // separate.
            Dictionary<string, SourceFile> directoryEntry = new Dictionary<string, SourceFile>();
            foreach (var w in spaths)
            {
                if (w.Length == 1)
                {
                    this.sources.Add(new SourceFile(w[0], this.filePaths[index], id++));
                }
                else
                {
                    StringBuilder make = new StringBuilder();
                    SourceFile? last = null;
                    for (int j = 0; j < w.Length - 1; j++)
                    {
                        if (make.Length > 0)
                        {
                            make.Append('/');
                        }
                        make.Append(w[j]);
                        if (!directoryEntry.ContainsKey(make.ToString()))
                        {
                            SourceFile sf = new SourceFile(w[j], new List<SourceFile>());
                            if (last != null)
                            {
                                last.children!.Add(sf);
                            }
                            else
                            {
                                this.sources.Add(sf);
                            }
                            directoryEntry.Add(make.ToString(), sf);
                            last = sf;
                        }
                        else
                        {
                            last = directoryEntry[make.ToString()];
                        }

                    }
                    // For paths with two or more segments, the loop has left last pointing at the
                    // innermost directory node. index matches the position of this path in
                    // filePaths.
                    last.children!.Add(new SourceFile(w[w.Length - 1], this.filePaths[index], id++));
                }

                index++;
            }
        }

        /// <summary>
        /// Forwards to the output delegate manager. OutErrorString below uses its Error channel
        /// instead.
        /// </summary>
        public void OutString(string message)
        {
            _outputDelegateManager.Notify(message);
        }
        public void OutErrorString(string message)
        {
            _outputDelegateManager.Error(message);
        }

        /// <summary>
        /// A node in the sources tree. A file leaf has a path, a non-negative id and no children. A
        /// directory node has id -1, no path and a children list.
        /// </summary>
        public class SourceFile
        {
            public string name;
            public string? path;
            public int id;
            public List<SourceFile>? children;

            public SourceFile(string name, string path, int id)
            {
                this.name = name;
                this.id = id;
                this.path = path;
                this.children = null;
            }

            public SourceFile(string name, List<SourceFile> children)
            {
                this.name = name;
                this.id = -1;
                this.path = null;
                this.children = children;
            }
        }
    }
}
