/*
 * Runs a parsed Script and holds its runtime frames: a stack of SStack activations, a stack of
 * called functions and a stack of active coprocesses. While a coprocess has the turn it sits on
 * top of _coprocesses, so CurrentStack, PushBlock and PopBlock act on its own frame list, and
 * PushCoprocess and PopCoprocess swap the interpreter's frames and rebind each block to its frame.
 * The constructor pushes the global block; Run binds it, copies the initial globals, executes the
 * block and turns exceptions into notifications. CopyLambdaStacks captures frames, which
 * PushLambdaStacks and PopLambdaStacks install and remove.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace dorritia
{
    public class Interpreter
    {
        protected Script _script;
        protected Debugger _debugger;
        /// <summary>
        /// Holds the debugger while TemporaryDebugOff has cleared _debugger.
        /// </summary>
        protected Debugger _saveDebugger;
        protected bool _isTemporaryDebugOff;
        protected SVariable _args;
        protected SStack _globalStack;
        protected Stack<SStack> _stacks = new Stack<SStack>();
        /// <summary>
        /// Frame lists replaced by PushLambdaStacks, restored newest first by PopLambdaStacks.
        /// </summary>
        protected Stack<Stack<SStack>> _saveLambdaStacks = new Stack<Stack<SStack>>();
        protected Stack<SFunction> _functionStack = new Stack<SFunction>();
        protected Stack<Coprocess> _coprocesses = new Stack<Coprocess>();
        protected int _lastCommandExit;
        protected SyntaxBase _lastSyntax;
        /// <summary>
        /// Set by Abort; the next Polling clears it and throws.
        /// </summary>
        protected bool _abort;
        protected bool _isStart = true;
        public string DebuggerTitle { get; set; } = string.Empty;
        public string DebuggerPageIcon { get; set; } = string.Empty;

        public Interpreter(Script script, bool withDebugger, string ipAddressAndPort = null)
        {
            _script = script;
            _script.Interpreter = this;
            _debugger = withDebugger ? new Debugger(script, this, ipAddressAndPort) : null;
            // No frame is current yet, so the global frame's ParentStack stays null.
            _globalStack = this.PushBlock(script.GlobalBlock);
        }

        /// <summary>
        /// Replaces ${name} with the value of the variable found from the current frame outward,
        /// falling back to the environment variable of that name, and replaces $${name} with an
        /// empty string. Names use letters, digits and underscores only, so ${a-b} is left as it
        /// is. With x holding 3, a${x}b becomes a3b.
        /// </summary>
        internal string DecodeStringValues(string str)
        {
            var rStr = Regex.Replace(str, @"([\$]{1,2})\{([0-9_a-zA-Z]+)\}", m =>
            {
                var varname = m.Groups[2].Value;
                if (m.Groups[1].Length == 1)
                {
                    // with search block
                    var expr = this.CurrentStack.SearchVar(varname, true);
                    if (expr != null) { return expr.String; }
                    return _script.SCopy.EnvironmentVariables[varname];
                }
                return "";
            });
            return rStr;
        }

        internal Script Script { get { return _script; } }
        internal Debugger Debugger { get { return _debugger; } }

        public DebugOperation DebugOperation
        {
            get
            {
                // Without a debugger the getter reads Pause and the setter does nothing.
                if (_debugger == null) { return DebugOperation.Pause; }
                return _debugger.Operation;
            }
            set
            {
                if (_debugger != null)
                {
                    _debugger.Operation = value;
                }
            }
        }

        /// <summary>
        /// スクリプト内からデバッガーのURLをWebブラウザに渡す際によびだされます。
        /// 主に、独自の名称でデバッガーのウィンドウを開くために使用します。
        /// ホスト側でWebページの偽装を行ってください。
        /// 独自のデバッガーページで、必ず何らかのアプリケーションにデバッガーのURLを
        /// パラメーターで与える場合はこのプロパティの実装は必須です。
        /// </summary>
        public Debugger.DebugDelegate DebugDelegate
        {
            get
            {
                if (_debugger == null) { return null; }
                return _debugger.Delegate;
            }
            set
            {
                if (_debugger != null)
                {
                    _debugger.Delegate = value;
                }
            }
        }

        internal SStack GlobalStack { get { return _globalStack; } }
        internal Stack<SStack> Stacks { get { return _stacks; } }
        internal SStack CurrentStack
        {
            get
            {
                // While a coprocess is active only its frames count: an empty list gives null,
                // with no fall back to the interpreter's frames.
                if (_coprocesses.Count > 0)
                {
                    var stacks = _coprocesses.Peek().Stacks;
                    if (stacks.Count > 0)
                    {
                        return stacks.Peek();
                    }
                    return null;
                }
                if (_stacks.Count > 0)
                {
                    return _stacks.Peek();
                }
                return null;
            }
        }

        internal int LastCommandExitCode
        {
            get
            {
                return _lastCommandExit;
            }
            set
            {
                _lastCommandExit = value;
            }
        }

        internal SyntaxBase LastSyntax
        {
            get
            {
                return _lastSyntax;
            }
            set
            {
                _lastSyntax = value;
            }
        }

        /// <summary>
        /// デバッガーが切断された時によばれるデリゲートをセットします。
        /// </summary>
        public Action OnDebuggerClosed { get; set; }

        internal void TemporaryDebugOff()
        {
            // Must pair with RestoreTemporaryDebugOff and cannot nest. A second call before
            // restoring throws. It pairs also while no debugger is attached.
            if (_isTemporaryDebugOff) { throw new InvalidOperationException(); }
            _isTemporaryDebugOff = true;
            _saveDebugger = _debugger;
            _debugger = null;
        }

        internal void RestoreTemporaryDebugOff()
        {
            if (!_isTemporaryDebugOff) { throw new InvalidOperationException(); }
            _isTemporaryDebugOff = false;
            _debugger = _saveDebugger;
            _saveDebugger = null;
        }

        internal void Polling(SyntaxBase syntax, int levelUpDown = 0, bool isCoprocessing = false)
        {
            // An abort is reported once: the flag is cleared before the exception is thrown. A
            // null syntax falls back to the last recorded one.
            if (_abort)
            {
                _abort = false;
                throw new DebuggerException(_lastSyntax, "Abort processing.");
            }
            if (syntax == null)
            {
                syntax = _lastSyntax;
            }
            if (_debugger != null)
            {
                _debugger.Polling(syntax, levelUpDown, isCoprocessing);
            }
        }

        internal SStack PushBlock(SBlockStatement blockStatement, SStack own = null)
        {
            SStack stack;
            var cached = blockStatement.CurrentStack;
            if (_coprocesses.Count == 0)
            {
                // A block's stack is created once, cached on the block, and reused on every later
                // push of that block while it is not running. A block that is still running (a
                // recursive call) gets a stack of its own, and PopBlock binds the outer one again.
                // A new stack's parent is the stack that is current when it is created.
                stack = own ?? (cached == null || cached.IsRunning ? this.CreateStackFromBlock(blockStatement) : cached);
                blockStatement.CurrentStack = stack;
                _stacks.Push(stack);
            }
            else
            {
                var coprocess = _coprocesses.Peek();
                stack = own ?? (cached == null || cached.IsRunning ? coprocess.CreateStackFromBlock(blockStatement) : cached);
                blockStatement.CurrentStack = stack;
                coprocess.PushStack(stack);
            }
            // A newly made frame remembers the frame the block had cached, null if there was none.
            // Example: f calling f creates S1 on the first push; the inner push finds S1 running,
            // makes S2 with OuterStack S1, and popping S2 points the block at S1 again.
            if (stack != cached)
            {
                stack.OuterStack = cached;
            }
            stack.IsRunning = true;
            return stack;
        }

        internal void PopBlock()
        {
            if (_stacks.Count > 0)
            {
                // Pops from the top coprocess when one is active, otherwise from the interpreter's
                // frames.
                var stack = _coprocesses.Count == 0 ? _stacks.Pop() : _coprocesses.Peek().PopStack();
                stack.IsRunning = false;
                // Rebinding happens only while the outer frame still runs; otherwise the block
                // keeps the popped frame cached, and the next push reuses it.
                if (stack.OuterStack != null && stack.OuterStack.IsRunning)
                {
                    stack.Block.CurrentStack = stack.OuterStack;
                    stack.Block.SetStack(stack.OuterStack);
                }
            }
            else
            {
                throw new InvalidOperationException("No block statement exists to pop!");
            }
        }

        internal SFunction CurrentFunction
        {
            get
            {
                if (_functionStack.Count > 0)
                {
                    return _functionStack.Peek();
                }
                return null;
            }
        }

        internal void PushFunction(SFunction function)
        {
            _functionStack.Push(function);
            // Mirrored onto the top coprocess so its function chain can be pushed back when it
            // next takes the turn.
            if (_coprocesses.Count > 0)
            {
                _coprocesses.Peek().PushFunction(function);
            }
        }

        internal void PopFunction()
        {
            if (_functionStack.Count > 0)
            {
                _functionStack.Pop();
                if (_coprocesses.Count > 0)
                {
                    _coprocesses.Peek().PopFunction();
                }
            }
            else
            {
                throw new InvalidOperationException("No block statement exists to pop!");
            }
        }

        internal void PushLambdaStacks(Stack<SStack> stacks)
        {
            // Saves the current frame list and makes the given list the interpreter's frames.
            _saveLambdaStacks.Push(_stacks);
            _stacks = stacks;
            BindBlocks(stacks);
        }

        /// <summary>
        /// Points each block at its stack in the list, the innermost last, so that a block listed
        /// twice (a recursive call) reads its innermost stack.
        /// </summary>
        private static void BindBlocks(Stack<SStack> stacks)
        {
            foreach (var s in stacks.Reverse())
            {
                s.Block.SetStack(s);
            }
        }

        /// <summary>
        /// Restores the saved list without rebinding blocks; PopCoprocess rebinds after calling it.
        /// </summary>
        internal void PopLambdaStacks()
        {
            if (_saveLambdaStacks.Count > 0)
            {
                _stacks = _saveLambdaStacks.Pop();
            }
            else
            {
                throw new InvalidOperationException("No rambda stacks exists to pop!");
            }
        }

        internal void PushCoprocess(Coprocess coprocess)
        {
            _coprocesses.Push(coprocess);
            this.PushLambdaStacks(coprocess.Stacks);
            // Pushes one entry for each function the coprocess holds; PopCoprocess pops the same
            // count, so the interpreter's own entries below are kept.
            foreach (var n in coprocess.FunctionStack)
            {
                _functionStack.Push(n);
            }
        }

        internal void PopCoprocess()
        {
            if (_coprocesses.Count > 0)
            {
                var coprocess = _coprocesses.Peek();
                this.PopLambdaStacks();
                // The caller's blocks read their own stacks again.
                BindBlocks(_stacks);
                foreach (var v in coprocess.FunctionStack)
                {
                    _functionStack.Pop();
                }
                _coprocesses.Pop();
            }
            else
            {
                throw new InvalidOperationException("No coprocess exists to pop!");
            }
        }

        /// <summary>
        /// Innermost frame first, from the interpreter's own list only.
        /// </summary>
        internal SStack[] GetCallStacks()
        {
            return _stacks.ToArray();
        }

        /// <summary>
        /// Takes effect at the next Polling call; Run clears the flag when it starts.
        /// </summary>
        public void Abort()
        {
            _abort = true;
        }

        public bool Run(bool isDebuggerEnd = true)
        {
            _abort = false;
            _globalStack.Block.SetStack(this);
            // Each global's actual variable is filled from the declared global before the block
            // runs.
            foreach (var g in _script.GlobalVariables)
            {
                g.ActualVariable.CopyFrom(g);
            }

            _globalStack.FilePath = Path.GetFullPath(_script.CurrentFilePath);
            // LineNo -1 marks no call location; SStack.ToString then leaves the location out.
            _globalStack.LineNo = -1;
            if (_debugger != null)
            {
                _debugger.Start();
                // Polls every 50 ms until the debugger's web page is ready, before any script code
                // runs.
                while (!_debugger.IsWebPageReady)
                {
                    Thread.Sleep(50);
                }
            }
            // Returns true only when the global block completes, and every caught exception leads
            // to false. A debugger break ends the debugger quietly, other DebuggerExceptions go
            // through ExceptionProcess, and any other exception is reported at its own location or
            // at the last syntax.
            try
            {
                // Run script
                _globalStack.Block.Run(this);
                if (_debugger != null && isDebuggerEnd)
                {
                    this.EndDebugger();
                }
                return true;
            }
            catch (DebuggerException n)
            {
                if (n.Message == DebuggerException.DebuggerBreakId)
                {
                    // デバッガーを終了
                    this.EndDebugger();
                }
                else
                {
                    this.ExceptionProcess(n);
                }
                return false;
            }
            catch (ScriptUncaughtException n)
            {
                _script.Notifies.OutError("An error has been occurred at '%s'(%d).\n%s", n.SourcePath, n.Line, n.ToString());
                return false;
            }
            catch (Exception n)
            {
                if (_lastSyntax != null)
                {
                    _script.Notifies.OutError("An error has been occurred at '%s'(%d).\n%s", _lastSyntax.File, _lastSyntax.Line, n.ToString());
                }
                else
                {
                    _script.Notifies.OutError("An error has been occurred.\n%s", n.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// ラムダ関数コールバック時の情報を取得したり、コルーチンのスタック初期化に使用するために
        /// 現在のスタックリストをコピーします
        /// </summary>
        /// <returns>現時点のコールスタックのコピー</returns>
        internal Stack<SStack> CopyLambdaStacks()
        {
            // Clones frames from the innermost outward, stopping before the global frame or after
            // the first function frame. The clones are then pushed outermost first, each one's
            // ParentStack set to the clone below it, while the outermost keeps the parent copied
            // by Clone. With frames if-block, function and global, the result holds if-block' on
            // function', and if-block'.ParentStack is function'. At global level nothing is cloned
            // and null is returned.
            var array = new List<SStack>();
            foreach (var l in _stacks)
            {
                var block = l.Block;
                // global stackなら戻る
                if (block.BlockType == BlockType.Global)
                {
                    break;
                }
                var nstack = l.Clone();
                array.Add(nstack);
                if (block.BlockType == BlockType.Function)
                {
                    break;
                }
            }
            var stacks = new Stack<SStack>();
            SStack parentStack = null;
            foreach (var s in array.Reverse<SStack>())
            {
                if (parentStack != null)
                {
                    s.ParentStack = parentStack;
                }
                stacks.Push(s);
                parentStack = s;
            }
            if (stacks.Count > 0)
            {
                // 見つかった
                return stacks;
            }
            return null;
        }

        /// <summary>
        /// デバッガーを終了します
        /// (内部的な呼び出しではありません、スクリプトの実行をスキップして途中でデバッガー
        /// を終了するために使用可能です)
        /// </summary>
        public void EndDebugger()
        {
            if (_debugger != null)
            {
                // Closes the debugger, waits for its end and clears the field, so later calls do
                // nothing.
                _debugger.CloseDebugger(true);
                _debugger.WaitDebuggerEnd();
                _debugger.End();
                _debugger = null;
            }
        }

        /// <summary>
        /// 文章を評価して結果をSValue型で返します。
        /// </summary>
        /// <param name="exprString">スクリプトの文章</param>
        /// <returns>結果の値</returns>
        public SValue GetExpressionResult(string exprString)
        {
            // The text is parsed inside the current frame's block so that its names resolve there;
            // the script's line and block state are popped on both paths.
            _script.SetScriptCode(exprString);
            _script.PushBlock(this.CurrentStack.Block);
            if (_script.Parse() > 0)
            {
                _script.PopLines();
                _script.PopBlock();
                return null;
            }
            _script.PopLines();
            _script.PopBlock();

            // Copies the frame list in the same order, since this constructor pushes the
            // bottom-first sequence, and puts it back after evaluation whatever the outcome.
            var stacks = new Stack<SStack>(_stacks.Reverse());
            try
            {
                var result = _script.ResultExpression.GetResult(this);
                _stacks = stacks;
                return result;
            }
            catch (DebuggerException)
            {
                // A DebuggerException gives an empty SValue; any other exception is wrapped with
                // the expression's location.
                _stacks = stacks;
                return new SValue(_script);
            }
            catch (Exception e)
            {
                _stacks = stacks;
                throw new ScriptUncaughtException(e, _script.ResultExpression.File, _script.ResultExpression.Line);
            }
        }

        public void ThrowDebuggerException(string format, params object[] args)
        {
            throw new DebuggerException(this.LastSyntax, format, args);
        }

        protected void ExceptionProcess(DebuggerException e)
        {
            // Sets Pause, prints file(line:column) and the message to the error output, runs the
            // exception loop of an attached debugger, then ends the debugger.
            this.DebugOperation = DebugOperation.Pause;
            _script.OutErrorString(OldC.sprintf("'%s'(%d:%d) : %s", e.Syntax.File, e.Line, e.Column, e.Message) + "\n");
            if (_debugger != null)
            {
                _debugger.ExceptionLoop(e.Syntax, e);
            }
            this.EndDebugger();
        }

        protected SStack CreateStackFromBlock(SBlockStatement blockStatement)
        {
            // The parent is the frame current at creation, null for the global frame.
            return new SStack(_script, this, blockStatement)
            {
                ParentStack = this.CurrentStack
            };
        }

        internal static SValue ConvertCoprocessToArray(Script script, SValue v, SyntaxBase syntaxBase, string errorMessage)
        {
            // Converts v to an SValue array. A system object with a non-null enumerator is
            // drained, taking Value from KeyValuePair<object, object> items; a null enumerator
            // returns v unchanged. A hash yields its values and an array returns v itself.
            // Anything else throws errorMessage formatted with the type name when syntaxBase is
            // given, and otherwise yields an empty SValue.
            var co = v.Type.IsTypes(STypes.SystemObject, true) ? v.SystemObject : null;
            if (co != null)
            {
                var e = co.GetEnumerator();
                if (e != null)
                {
                    // 配列化
                    var l = new List<object>();
                    var bMove = true;
                    if (e != null)
                    {
                        bMove = e.MoveNext();
                    }
                    if (e != null && bMove)
                    {
                        do
                        {
                            if (e.Current is KeyValuePair<object, object>)
                            {
                                var kv = (KeyValuePair<object, object>)e.Current;
                                l.Add(kv.Value);
                            }
                            else
                            {
                                l.Add(e.Current);
                            }
                        } while (e.MoveNext());
                    }
                    return new SValue(script, l);
                }
                else { return v; }
            }
            if (v.Hash != null)
            {
                var hash = v.Hash;
                return new SValue(script, hash.Select(n => n.Value).ToArray());
            }
            if (v.Array != null)
            {
                return v;
            }
            if (syntaxBase != null)
            {
                throw new DebuggerException(syntaxBase, errorMessage, v.Type.ToString());
            }
            return new SValue(script);
        }
    }
}
