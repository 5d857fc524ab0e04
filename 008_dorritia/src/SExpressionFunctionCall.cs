/*
 * Builds and runs a call expression. The constructor sorts the callee expression's static type
 * into four cases: a script function, a single system method, an overloaded set of system methods,
 * or a callee whose type is known only at run time. Any other type leaves the callee unset.
 * SetArguments has to run before CheckValid or GetResult, because both read _args. CheckValid
 * compares the arguments with the declared parameters, replaces convertible arguments with cast
 * expressions in place, and records where the variable-length parameter sits. GetResult runs that
 * check again, evaluates the callee and the arguments, packs trailing arguments into one list,
 * dispatches on the callee's run-time value, and takes the value type from the actual result.
 */
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
    public class SExpressionFunctionCall : SExpressionBase
    {
        /// <summary>
        /// Used to report errors, to build cast expressions and to fetch the special objects that
        /// some system methods receive.
        /// </summary>
        protected Script _script;
        /// <summary>
        /// Argument expressions in call order. This is null until SetArguments runs, and CheckValid
        /// may swap entries for cast wrappers.
        /// </summary>
        protected List<SExpressionBase> _args;
        /// <summary>
        /// Null when the callee's static type cannot be called. CheckValid then reports an invalid
        /// call, and GetResult would fail on it.
        /// </summary>
        protected SExpressionBase _funcExpr;
        protected SFunction _function;
        protected SysMethod _systemFunction;
        /// <summary>
        /// True when the callee is a set of system methods. The method is then picked only at run
        /// time, from the argument value types.
        /// </summary>
        protected bool _isOverloadFunction;
        /// <summary>
        /// Index of the variable-length parameter, or -1 when there is none. CheckValid sets it
        /// from the statically known callee, and the script-function branch of GetResult recomputes
        /// it from the function actually called.
        /// </summary>
        protected int _isAnyArgs = -1;
        /// <summary>
        /// Receiver passed to a script function when the callee is not a member reference that has
        /// a receiver expression.
        /// </summary>
        protected SValue _thisValue;

        public SExpressionFunctionCall(Script script, SExpressionBase funcExpr)
            : base(ExpressionType.FunctionCall)
        {
            _script = script;
            _args = null;

            // Function is tested before the system cases. Null and RuntimeEvaluate callees are
            // accepted with a run-time value type, so they are resolved only when evaluated.
            if (funcExpr.ValueType.IsTypes(STypes.Function))
            {
                _funcExpr = funcExpr;
                // Going through the Function property also sets this call's value type from the
                // function's return type.
                this.Function = funcExpr.ValueType.Function;
            }
            else if (funcExpr.ValueType.IsTypes(STypes.SystemFunction, true))
            {
                _funcExpr = funcExpr;
                _systemFunction = funcExpr.ValueType.SystemFunction;
                _valueType = new SType(STypes.RuntimeEvaluate);
            }
            else if (funcExpr.ValueType.IsTypes(STypes.SystemFunctions, true))
            {
                _funcExpr = funcExpr;
                _isOverloadFunction = true;
                _valueType = new SType(STypes.RuntimeEvaluate);
            }
            else if (funcExpr.ValueType.IsTypes(STypes.RuntimeEvaluate, true) ||
                funcExpr.ValueType.IsTypes(STypes.Null, true))
            {
                _funcExpr = funcExpr;
                _valueType = new SType(STypes.RuntimeEvaluate);
            }
            else
            {
                _funcExpr = null;
                this.Function = null;
            }
        }

        public void SetArguments(List<SExpressionBase> args)
        {
            // The parser gives null for an empty argument list.
            _args = args ?? new List<SExpressionBase>();
        }

        /// <summary>
        /// Setting this replaces the call's value type. A function with a known return type gives
        /// that type, and anything else gives RuntimeEvaluate.
        /// </summary>
        public SFunction Function
        {
            get { return _function; }
            set
            {
                _function = value;
                if (value != null)
                {
                    // A recursive call is met before the function's return type is known.
                    _valueType = _function.ReturnType != null ? new SType(_function.ReturnType) : new SType(STypes.RuntimeEvaluate);
                }
                else
                {
                    _valueType = new SType(STypes.RuntimeEvaluate);
                }
            }
        }

        /// <summary>
        /// Reports every problem it finds through Notifies and returns whether the call is valid.
        /// Because arguments are wrapped in casts only when they are not casts already, running it
        /// again does not wrap them twice.
        /// </summary>
        public override bool CheckValid()
        {
            // System functions does not need to check.
            // Because multiple functions
            if (_isOverloadFunction)
            {
                return true;
            }

            if (_funcExpr == null)
            {
                _script.Notifies.OutError(this, "Invalid function call.");
                return false;
            }

            // Check argument
            if (_systemFunction != null)
            {
                bool isValid = true;
                bool hasAnyArg = false;
                // The parameter types and their count come from the system method's declared
                // signature.
                SysType[] arguments = _systemFunction.Arguments.Types;
                int argc = _systemFunction.ArgumentCount;
                for(int i = 0; i < argc; ++i)
                {
                    if (hasAnyArg)
                    {
                        _script.Notifies.OutError(this, "A not fixed argument can not define multiply.");
                        continue;
                    }

                    // A parameter of type object[], SValue[] or string[] marks the variable-length
                    // position. Its own arguments are checked after the loop.
                    if (arguments[i].NativeType.Equals(typeof(object[])) ||
                        arguments[i].NativeType.Equals(typeof(SValue[])) ||
                        arguments[i].NativeType.Equals(typeof(string[])))
                    {
                        hasAnyArg = true;
                        _isAnyArgs = i;
                        continue;
                    }
                    else if (i >= _args.Count)
                    {
                        // Too few arguments for a fixed parameter makes the call invalid. The loop
                        // goes on, so each missing parameter gets its own error.
                        _script.Notifies.OutError(this, "Argument count is not enought.");
                        isValid = false;
                        continue;
                    }
                    else if (!_args[i].ValueType.CanConvertTo(arguments[i].Type))
                    {
                        _script.Notifies.OutError(_args[i], "The %d argument type %s is invalid on function call.",
                            i + 1, _args[i].ValueType.ToString());
                        isValid = false;
                        continue;
                    }
                    else
                    {
                        // A convertible argument is replaced by a cast to the parameter type, and
                        // that new cast is checked at once.
                        if (_args[i].Type != ExpressionType.Cast)
                        {
                            _args[i] = new SExpressionCast(_script, _args[i], arguments[i].Type);
                            _args[i].CheckValid();
                        }
                    }
                }

                // Arguments from the variable-length position on are checked against its element
                // type. For example, with f(int a, object[] rest) and four arguments, indexes 1 to
                // 3 are checked here. Index 1 is skipped in the loop above.
                if(_isAnyArgs >= 0 && _isAnyArgs < _args.Count)
                {
                    // Each extra argument has to convert to the ForcedValueType of the array
                    // parameter's type, and it is cast to that type.
                    SysType anyType = arguments[_isAnyArgs];
                    for(int i = _isAnyArgs; i < _args.Count; ++i)
                    {
                        if (!_args[i].ValueType.CanConvertTo(anyType.Type.ForcedValueType))
                        {
                            _script.Notifies.OutError(this, "A %d argument type %s on function call.",
                                i + 1, _args[i].Type.ToString());
                            isValid = false;
                            continue;
                        }
                        else
                        {
                            if (_args[i].Type != ExpressionType.Cast)
                            {
                                _args[i] = new SExpressionCast(_script, _args[i], anyType.Type.ForcedValueType);
                                _args[i].CheckValid();
                            }
                        }
                    }
                }
                return isValid;
            }
            else if (_function != null)
            {
                bool isValid = true;
                bool hasAnyArg = false;
                // For script functions the parameters are SVariables, and IsAny marks the
                // variable-length one.
                List<SVariable> arguments = _function.Arguments;
                int argc = arguments.Count;
                for (int i = 0; i < argc; ++i)
                {
                    if (hasAnyArg)
                    {
                        _script.Notifies.OutError(this, "A not fixed argument can not define multiply.");
                        continue;
                    }

                    if(arguments[i].IsAny)
                    {
                        hasAnyArg = true;
                        _isAnyArgs = i;
                        continue;
                    }

                    // A short argument list stops the loop here without making the call invalid.
                    if (i >= _args.Count)
                    {
                        // Argument is not enough.
                        // We do not check later.
                        break;
                    }
                    
                    if (!_args[i].ValueType.CanConvertTo(arguments[i].Type))
                    {
                        _script.Notifies.OutError(_args[i], "The %d argument type %s is invalid on function call.", 
                            i + 1, _args[i].ValueType.ToString());
                        isValid = false;
                        continue;
                    }
                    else
                    {
                        if (_args[i].Type != ExpressionType.Cast)
                        {
                            _args[i] = new SExpressionCast(_script, _args[i], arguments[i].Type);
                            _args[i].CheckValid();
                        }
                    }
                }
                // The same check on the extra arguments as in the system branch, using the IsAny
                // parameter's ForcedValueType.
                if (_isAnyArgs >= 0 && _isAnyArgs < _args.Count)
                {
                    SVariable anyValue = arguments[_isAnyArgs];
                    for (int i = _isAnyArgs; i < _args.Count; ++i)
                    {
                        if (!_args[i].ValueType.CanConvertTo(anyValue.Type.ForcedValueType))
                        {
                            _script.Notifies.OutError(this, "A %d argument type %s on function call.",
                                i + 1, _args[i].Type.ToString());
                            isValid = false;
                            continue;
                        }
                        else
                        {
                            if (_args[i].Type != ExpressionType.Cast)
                            {
                                _args[i] = new SExpressionCast(_script, _args[i], anyValue.Type.ForcedValueType);
                                _args[i].CheckValid();
                            }
                        }
                    }
                }

                return isValid;
            }

            // A callee known only at run time has nothing to check here.
            return true;
        }

        /// <summary>
        /// Calls CheckValid on every evaluation, then evaluates the callee before any argument.
        /// Dispatch follows the callee's run-time value, except that an overloaded callee always
        /// takes the first branch.
        /// </summary>
        public override SValue GetResult(Interpreter interpreter)
        {
            CheckValid();

            interpreter.LastSyntax = this;
            SValue funcValue = _funcExpr.GetResult(interpreter);
            SFunction function = funcValue.Function;
            SysMethod systemFunction = funcValue.SystemFunction;

            if(_isOverloadFunction)
            {
                // overloaded function.
                // It can be call a system function or a script function.

                // Get a function name
                string functionName = null;
                // The function name is read from the first key only. A key whose run-time type is
                // a subclass of SysTypesWithName raises an error.
                Dictionary<SysTypesWithName, SysMethod> systemFunctions = funcValue.SystemFunctions;
                foreach(KeyValuePair<SysTypesWithName, SysMethod> sysfunc in systemFunctions)
                {
                    if(sysfunc.Key.GetType() != typeof(SysTypesWithName))
                    {
                        throw new DebuggerException(this, "An object type is not a function to call.");
                    }
                    functionName = sysfunc.Key.Name;
                    break;
                }

                // Build an argument type
                SValue[] arguments = this._args.Select((ex) => { return ex.GetResult(interpreter); }).ToArray();
                // The argument values are computed left to right. Their run-time types, together
                // with the name, form the lookup key, so a method is found only when name and
                // types match a key exactly. For example, two values of types A and B build the
                // key (name, [A, B]).
                SType[] argumentTypes = arguments.Select((v) => { return v.Type; }).ToArray();
                SysTypesWithName argsWithName = new SysTypesWithName(functionName, argumentTypes);
                if (systemFunctions.ContainsKey(argsWithName))
                {
                    systemFunction = systemFunctions[argsWithName];
                    object specialArg = null;
                    // When the method declares a special argument name, it receives the object
                    // that the script returns for that name. Otherwise null is passed.
                    if(systemFunction.SpecialArgumentName != null)
                    {
                        specialArg = _script.GetSpecialObject(systemFunction.SpecialArgumentName);
                    }

                    // It calls a system static function
                    SValue result = systemFunction.CallStaticMethod(_script, specialArg, arguments);
                    _valueType = result.Type;
                    return result;
                }
                // Reached when no overload matches the argument types.
                throw new DebuggerException(this, "A function '%s' is not found.", functionName);
            }
            else if (function != null)
            {
                // It calls a script function.
                SValue[] ret = _args.Select((ex) => { return ex.GetResult(interpreter); }).ToArray();

                // Check a any argument is fit the type.
                SValue[] arguments;
                // Fixed arguments are copied, and the rest go into one list at the variable-length
                // index. For example, _isAnyArgs = 1 with values v0..v3 gives [v0, list(v1, v2,
                // v3)]. The index is the called function's own, also for a callee known only at
                // run time.
                _isAnyArgs = function.Arguments.FindIndex(v => v.IsAny);
                if(_isAnyArgs >= 0)
                {
                    // One slot for each fixed parameter, plus one slot for the list of extra
                    // values.
                    arguments = new SValue[_isAnyArgs + 1];
                    for(int i = 0; i < _isAnyArgs; ++i)
                    {
                        arguments[i] = ret[i];
                    }

                    // Gathering a rest arguments to opposit array.
                    List<SValue> list = new List<SValue>();
                    arguments[_isAnyArgs] = new SValue(interpreter.Script, list);
                    for(int i = _isAnyArgs;i < ret.Length; ++i)
                    {
                        list.Add(ret[i]);
                    }
                }
                else
                {
                    arguments = ret;
                }

                // It call a script functionl. A method reached through a member reference (called
                // by its name alone) runs on the object that the reference reads from.
                SValue thisValue = (_funcExpr as SExpressionPropertyReference)?.ThisExpression?.GetResult(interpreter) ?? _thisValue;
                // The evaluation order is callee, then arguments, then the receiver expression
                // read just above. The call's value type becomes the type of the actual result.
                SValue result = function.CallFunction(interpreter, arguments, thisValue, funcValue.LambdaStacks);
                _valueType = result.Type;
                return result;
            }
            else if (systemFunction != null)
            {
                // It call a system functionl
                SValue[] ret = _args.Select((ex) => { return ex.GetResult(interpreter); }).ToArray();

                // Check a any argument is fit the type.
                SValue[] arguments;
                // For system functions, an Array argument alone at the variable-length position
                // is passed through as the variable-length argument itself instead of being
                // wrapped again. With no arguments at all, an empty list is still built.
                if(_isAnyArgs >= 0 && 
                    (ret.Length != _isAnyArgs + 1 || !ret[ret.Length - 1].Type.IsTypes(STypes.Array, true)))
                {
                    // Here _isAnyArgs is whatever CheckValid found for the system method known
                    // when the call was built. Unlike the script branch, it is not recomputed from
                    // the method reached at run time.
                    arguments = new SValue[_isAnyArgs + 1];
                    for(int i = 0; i < _isAnyArgs; ++i)
                    {
                        arguments[i] = ret[i];
                    }

                    // Gathering a rest arguments to opposit array.
                    List<SValue> list = new List<SValue>();
                    arguments[_isAnyArgs] = new SValue(interpreter.Script, list);
                    for(int i = _isAnyArgs;i < ret.Length; ++i)
                    {
                        list.Add(ret[i]);
                    }
                }
                else
                {
                    arguments = ret;
                }

                // It calls a system static function
                object specialArgument = null;
                // Special objects are looked up by name on each call, the same way as in the
                // overload branch.
                if (systemFunction.SpecialArgumentName != null)
                {
                    specialArgument = _script.GetSpecialObject(systemFunction.SpecialArgumentName);
                }

                SValue result = systemFunction.CallStaticMethod(_script, specialArgument, arguments);

                // Update a valuetype.
                _valueType = result.Type;

                return result;
            }

            // The callee value is neither a script function nor a system method.
            throw new DebuggerException(this, "An object type %s is not a function to call.", funcValue.Type.ToString());
        }

        /// <summary>
        /// Uses only the argument count, not the arguments themselves. Calls that differ only in
        /// their argument expressions share a hash, and Equals then tells them apart element by
        /// element.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_type * 12345 ^ _args.Count ^ _funcExpr.GetHashCode();
        }

        /// <summary>
        /// Compares the argument expressions pairwise and in order, then the callee expressions.
        /// The node kind and the resolved function are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            SExpressionFunctionCall expr = obj as SExpressionFunctionCall;
            if (expr == null)
            {
                return false;
            }
            return
                _args.SequenceEqual(expr._args) &&
                _funcExpr.Equals(expr._funcExpr);
        }
    }
}
