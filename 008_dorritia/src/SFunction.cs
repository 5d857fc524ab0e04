/*
 * Represents a callable script function, which can be a named function, a lambda, or a property
 * with a getter block and an optional setter block. Setup checks the argument list and infers the
 * return type from the body's return statements. CallFunctionImpl records the call location, swaps
 * in the call's this, pushes the function and block state, binds the arguments, runs the block,
 * and undoes these steps whether the body ends normally or through SReturnException. A function
 * marked as yielding instead returns a Coprocess whose thread later runs the body in
 * RunWithCoprocess. Thread-static fields let ThisValue and the yield completions find that
 * coprocess's own this and Coprocess object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom;
using System.Text.Json;
using System.Threading;
using System.Diagnostics;
using cssys;


namespace dorritia
{
    /// <summary>
    /// Pairs an argument variable with the expression that supplies its value when a call omits it.
    /// </summary>
    public class FuncArg
    {
        public SVariable Variable { get; set; }

        public SExpressionBase Default { get; set; }

        public FuncArg(SVariable variable, SExpressionBase defaultExpr = null)
        {
            Variable = variable;
            Default = defaultExpr;
        }
    }


    public class SFunction : SyntaxBase
    {
        protected Script _script;

        /// <summary>
        /// Lambdas take this name, and IsConstructor holds only for a function named
        /// ConstructorName.
        /// </summary>
        public const string LambdaName = "#RAMBDA#";
        public const string ConstructorName = "#CONSTRUCTOR#";

        private List<SVariable> _args;
        /// <summary>
        /// Indexed like _args; a null entry means the argument has no default. The named and
        /// property constructors leave it null until SetDefaultExpressions runs.
        /// </summary>
        private SExpressionBase[] _defaultExprs;
        private string _name;
        private bool _isProperty;
        private bool _isLambda;

        public bool IsProperty
        {
            get
            {
                return _isProperty;
            }
        }

        public bool IsConstructor
        {
            get
            {
                return _name == ConstructorName;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool IsStatic { get; set; }

        public bool IsLambda
        {
            get
            {
                return _isLambda;
            }
        }
        private SType _returnType;
        private SBlockStatement _block;
        private SBlockStatement _setBlock; 
        /// <summary>
        /// The hash that was current in the script when the function was constructed, so the
        /// parser's state at that moment decides it.
        /// </summary>
        private SExpressionHash _thisHash;

        public SType ReturnType
        {
            get
            {
                return _returnType;
            }
            set
            {
                _returnType = value;
            }
        }
        private bool _isYield;
        public bool IsYield
        {
            get
            {
                return _isYield;
            }
            set
            {
                _isYield = value;
            }
        }
        /// <summary>
        /// Each coprocess runs on a thread of its own, so its yields find it here.
        /// </summary>
        [ThreadStatic]
        private static Coprocess s_coprocess;
        /// <summary>
        /// The this of the call that started the thread's coprocess.
        /// </summary>
        [ThreadStatic]
        private static SValue s_coprocessThisValue;
        public SFunction(Script script, string name, List<SVariable> args)
        {
            _script = script;
            _name = name;
            _isLambda = false;
            _isProperty = false;
            _args = args;
            _returnType = null;
            _thisHash = _script.CurrentHash;
        }

        public SFunction(Script script, List<SVariable> args)
        {
            _script = script;
            _name = LambdaName;
            _isLambda = true;
            _isProperty = false;
            _args = args;

            // Lambdas start with an all-null default array sized to their arguments.
            _defaultExprs = new SExpressionBase[args.Count];
            _returnType = null;
            _thisHash = _script.CurrentHash;
        }

        public SFunction(Script script, string name)
        {
            _script = script;
            _name = name;
            _isLambda = false;
            // A property starts with no arguments; assigning SetterBlock gives it its single
            // argument.
            _isProperty = true;
            _args = new List<SVariable>();
            _returnType = null;
            _thisHash = _script.CurrentHash;
        }

        public List<SVariable> Arguments
        {
            get
            {
                return _args;
            }
        }
        public SExpressionHash ThisHash
        {
            get
            {
                return _thisHash;
            }
        }
        /// <summary>
        /// Stores the defaults and rejects any argument without a default that comes after one with
        /// a default. For example, [null, e, null] reports argument 3 and returns false; the array
        /// stays stored either way.
        /// </summary>
        public bool SetDefaultExpressions( SExpressionBase[] defaultExprs)
        {
            _defaultExprs = defaultExprs;
            bool hasDefaultExpr = false;
            int i = 0;
            foreach (SExpressionBase expr in _defaultExprs)
            {
                if (expr != null)
                {
                    hasDefaultExpr = true;
                }
                else
                {
                    if (hasDefaultExpr)
                    {
                        _script.Notifies.OutError(
                            _args[i]
                            , "The %d argument should not be specified after one with default expression."
                            , i + 1
                            );
                        return false;
                    }
                }
                i++;
            }
            return true;
        }
        public SBlockStatement Block
        {
            get
            {
                return _block;
            }
            set
            {
                _block = value;
            }
        }

        public SBlockStatement SetterBlock
        {
            get
            {
                return _setBlock;
            }
            set
            {
                _setBlock = value;
                // A setter takes exactly one argument named "value" whose type is resolved at run
                // time, which replaces whatever argument list was there before.
                _args = new List<SVariable>() { new SVariable(_script, "value", new SType(STypes.RuntimeEvaluate))}; 
            }
        }
        /// <summary>
        /// Must run after Block and IsYield are set, because it rewrites the return statements of a
        /// yielding body and derives the return type from them.
        /// </summary>
        public void Setup()
        {
            bool hasAnyArgs = false;
            for (int i = 0; i < _args.Count; i++)
            {
                SVariable variable = _args[i];
                // Every argument after the first one flagged IsAny is reported, whether or not it
                // is itself an IsAny argument.
                if (hasAnyArgs)
                {
                    _script.Notifies.OutError(variable, "The %d argument is multiple '...' type.", i + 1);
                }
                else
                {
                    if( variable.IsAny)
                    {
                        hasAnyArgs = true;
                    }
                }
            }
            SType returnType = null;
            if (_block != null)
            {
                _block.EachStatements(
                    (statement) =>
                    {
                        if (statement.Type == StatementType.Return)
                        {
                            SReturnStatement ret = (SReturnStatement)statement;
                            SType type = ret.Expression?.ValueType;
                            // The first return sets the type. A bare return gives null here, so
                            // the next return's type takes its place.
                            if (returnType == null)
                            {
                                returnType = type;
                            }
                            else
                            {
                                // A later return whose type does not convert to the type so far
                                // makes the result Null, and the callback returns false.
                                if (type != null && type.CanConvertTo(returnType) == false)
                                {
                                    returnType = new SType(STypes.Null);
                                    return false;
                                }
                            }
                            if (_isYield)
                            {
                                // In a yielding body, each return's previous IsYield flag becomes
                                // its HasNext flag, every return is marked as yielding, and the
                                // function's type becomes Coprocess.
                                ret.HasNext = ret.IsYield;
                                ret.IsYield = true;
                                returnType = new SType(SystemObjectManager.GetSystemObjectType(nameof(Coprocess)));
                            }
                        }
                        return true;
                    }
                );
            }
            if (returnType == null)
            {
                // A body without returns, or with no block at all, is typed for run-time
                // evaluation.
                _returnType = new SType(STypes.RuntimeEvaluate);
            }
            else
            {
                _returnType = returnType;
            }
        }


        /// <summary>
        /// Set the call arguments before function running.
        /// </summary>
        /// <param name="interpreter">Called Interpreter</param>
        /// <param name="args">Parameter list</param>
        protected void SetArguments(Interpreter interpreter, SValue[] args)
        {
            // A null args array binds nothing, not even defaults; CallGetter relies on this.
            if( args == null)
            {
                return;
            }
            int argNo = 0;
                SExpressionBase expr;
            // Arguments are bound by position, and extra values beyond _args are ignored. For
            // three parameters, one value and defaults [null, null, e]: argument 0 is copied,
            // argument 1 is set to null, and argument 2 gets e evaluated now.
            foreach (SVariable arg in _args)
            {
                if (argNo < args.Length)
                {
                    SValue  value = args[argNo];
                    arg.ActualVariable.CopyFrom(value);

                    argNo++;
                }
                else
                {
                    if (_defaultExprs != null && argNo < _defaultExprs.Length)
                    {
                        if( ( expr = _defaultExprs[argNo]) != null)
                        {
                            SValue value = expr.GetResult(interpreter);
                            arg.ActualVariable.CopyFrom(value);
                            argNo++;
                            continue;
                        }
                    }
                    arg.ActualVariable.Value = null;
                    argNo++;

                }
            }
        }
        internal void CallSetter(Interpreter interpreter, SValue arg, SValue thisValue)
        {
            if (_isProperty == false)
            {
                throw new InvalidOperationException($"No proerties or setter.");
            }
            if (_setBlock == null)
            {
                throw new InvalidOperationException($"No proerties or setter.");
            }
            // Passing a one-element args array makes CallFunctionImpl pick the setter block and
            // bind the value to the "value" argument.
            CallFunctionImpl(interpreter, new SValue[] {arg}, thisValue, null);
        }

        internal SValue CallGetter(Interpreter interpreter, SValue thisValue)
        {
            if (_isProperty == false)
            {
                throw new InvalidOperationException($"No proerties or getter.");
            }
            if (_block == null)
            {
                throw new InvalidOperationException($"No proerties or getter.");
            }
            // Null args make CallFunctionImpl run the getter block and skip argument binding.
            return CallFunctionImpl(interpreter, null, thisValue, null);
        }

        internal SValue CallFunction(Interpreter interpreter, SValue[] args, SValue thisValue, Stack<SStack> lambdaStacks = null)
        {
            return CallFunctionImpl(interpreter, args, thisValue, lambdaStacks);
        }

        /// <summary>
        /// The non-yielding path returns either the value carried by SReturnException or, when the
        /// block ends without a return, a new SValue built from the script alone.
        /// </summary>
        protected SValue CallFunctionImpl(Interpreter interpreter, SValue[] args, SValue thisValue, Stack<SStack> lambdaStacks)
        {
            if (lambdaStacks != null)
            {
                interpreter.PushLambdaStacks(lambdaStacks);
            }
            SyntaxBase last = interpreter.LastSyntax;
            SStack stack = interpreter.CurrentStack;
            // The caller's LastSyntax, which SExpressions.GetResult sets, becomes the stack's call
            // location; a call with no syntax node gets an empty path and line -1.
            if (last != null)
            {
                stack.SetCallLocation(last);
            }
            else
            {
                stack.FilePath = "";
                stack.LineNo = -1;
            }
            // A recursive call's this is put back for the caller when it returns.
            var outerThisValue = _thisValue;
            // A missing this becomes a new SValue built from the script alone.
            _thisValue = thisValue == null ? new SValue(interpreter.Script) : thisValue;
            // Has to be set before PushFunctionState and PopFunctionState, which push and pop
            // through this field rather than through the interpreter argument.
            _coprocessInterpreter = interpreter;
            if( _isYield == false)
            {
                try
                {
                    // The same test that picks the setter block below also decides which block is
                    // pushed here.
                    PushFunctionState(interpreter, _isProperty && args != null)
                        ;
                    SetArguments(interpreter, args);
                    interpreter.Polling(this, 1, false);
                    if (_isProperty && args != null)
                    {
                        _setBlock.Run(interpreter);
                    }
                    else
                    {
                        _block.Run(interpreter);
                    }
                    // The normal end undoes the steps in reverse order: state, this, call
                    // location, lambda stacks, then the polling count.
                    PopFunctionState();
                    _thisValue = outerThisValue;
                    stack.RestoreCallLocation();
                    if (lambdaStacks != null)
                    {
                        interpreter.PopLambdaStacks();
                    }
                    interpreter.Polling(this, -1, false);
                    return new SValue(interpreter.Script);
                }
                catch (SReturnException e)
                {
                    PopFunctionState();
                    _thisValue = outerThisValue;
                    stack.RestoreCallLocation();
                    if (lambdaStacks != null)
                    {
                        interpreter.PopLambdaStacks();
                    }
                    SValue result = e.ReturnValue;
                    interpreter.Polling(this, -1, false);
                    return result;
                }
                catch (DebuggerException)
                {
                    // Only the call location is restored before the error propagates.
                    stack.RestoreCallLocation();
                    throw;
                }
            }
            else
            {
                if( lambdaStacks != null)
                {
                    // The lambda stacks pushed above are popped at once and handed to the
                    // Coprocess instead.
                    interpreter.PopLambdaStacks();
                }
                // Coprosess.
                var coprocessThisValue = _thisValue;
                Coprocess coprocess = null;
                // The lambda captures the variable rather than its value, so it sees the assigned
                // Coprocess when the thread runs.
                coprocess = new Coprocess(new ThreadStart(() => RunWithCoprocess(coprocess, args, coprocessThisValue)), this, interpreter, lambdaStacks);

                coprocess.IsPropertySetter = _isProperty && args != null;
                coprocess.Start();

                return new SValue(interpreter.Script, coprocess);
            }
        }
        /// <summary>
        /// Blocks until the first resume before binding the arguments. A yield inside a setter is
        /// rejected. A return ends the sequence once it has unwound the body, after its value if
        /// it has one.
        /// </summary>
        protected void RunWithCoprocess(Coprocess coprocess, SValue[] args, SValue thisValue)
        {
            // These thread-static fields are visible only on the coprocess's own thread, which is
            // what ThisValue and the SetYield methods read.
            s_coprocess = coprocess;
            s_coprocessThisValue = thisValue;
            try
            {
                coprocess.Wait(true); // Start onece.
                // Next, wait next value.
                SetArguments(_coprocessInterpreter, args);
                _coprocessInterpreter.Polling(this, 1, false);
                // This is checked only after the first resume, so a yielding setter fails on its
                // thread rather than at the call.
                if (_isProperty && args != null)
                {
                    throw new InvalidOperationException("Invalid yield return for setter proterty.");
                }
                _block.Run(_coprocessInterpreter);
                _coprocessInterpreter.Polling(this, -1, false);
                // A body that runs to its end closes the sequence with no final value.
                SetYieldEndReturn();
            }
            catch (SReturnException e)
            {
                // A null value (a return without one) ends the sequence with no further item.
                SetYieldReturnValue(e.ReturnValue, false);
            }
            catch (DebuggerException)
            {
                throw;
            }
        }
        /// <summary>
        /// Must run on the coprocess's thread, since s_coprocess is thread-static; it pops the
        /// coprocess and function state before handing the value to the waiting side.
        /// </summary>
        public void SetYieldReturnValue(SValue returnValue, bool hasNext)
        {
            _coprocessInterpreter.PopCoprocess();
            PopFunctionState();
            s_coprocess.SetReturnValue(returnValue, hasNext);
        }

        /// <summary>
        /// The end-of-sequence counterpart of SetYieldReturnValue, with the same thread and
        /// ordering rules.
        /// </summary>
        public void SetYieldEndReturn()
        {
            _coprocessInterpreter.PopCoprocess();
            PopFunctionState();
            s_coprocess.SetReturn();
        }

        /// <summary>
        /// Pushes the function and then its block. Pushing the setter block ignores stack. The
        /// pushed block's stack is then set from the interpreter.
        /// </summary>
        public void PushFunctionState(
            Interpreter interpreter
            , bool isSetter
            , SStack stack = null
            )
        {
            _coprocessInterpreter.PushFunction(this);
            if( isSetter == false)
            {
                _coprocessInterpreter.PushBlock(_block, stack);
                _block.SetStack(interpreter);
            }
            else
            {
                _coprocessInterpreter.PushBlock(_setBlock);
                _setBlock.SetStack(interpreter);
            }
        }

        /// <summary>
        /// Pops in the reverse order of PushFunctionState: block first, then function.
        /// </summary>
        public void PopFunctionState(
            )
        {
            _coprocessInterpreter.PopBlock();
            _coprocessInterpreter.PopFunction();
        }

        /// <summary>
        /// Call system function from script function.
        /// </summary>
        internal SValue CallScriptFunction(Interpreter interpreter, SValue[] args, SValue thisValue, Stack<SStack> lambdaStacks = null)
        {
            // The debugger's IsInSystemFunction flag is true for the length of the call and is
            // cleared after it returns.
            if( interpreter.Debugger != null)
            {
                interpreter.Debugger.IsInSystemFunction = true;
            }
            SValue ret = CallFunctionImpl(interpreter, args, thisValue, lambdaStacks);
            if( interpreter.Debugger != null)
            {
                interpreter.Debugger.IsInSystemFunction = false;
            }
            return ret;
        }
        protected SValue _thisValue;

        /// <summary>
        /// A coprocess's body reads the this of its own call.
        /// </summary>
        public SValue ThisValue
        {
            get
            {
                // On a coprocess thread running this function, the this captured for that
                // coprocess wins over the shared field.
                return s_coprocess?.Function == this ? s_coprocessThisValue : _thisValue;
            }
        }
        protected Interpreter _coprocessInterpreter;

        public override int GetHashCode()
        {
            // List<T> does not override Equals or GetHashCode, so two functions match only when
            // they have the same name and share the same argument list instance.
            return _args.GetHashCode() ^ _name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SFunction right = obj as SFunction;
            if (right == null)
            {
                return false;
            }
            if (_name.Equals(right._name) == false)
            {
                return false;
            }
            return _args.Equals(right._args);
        }
        public override string ToString()
        {
            return base.ToString() + ":" + _name + "()";
        }
    }
}
