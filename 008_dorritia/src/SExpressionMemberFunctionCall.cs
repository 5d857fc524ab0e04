/*
 * Calls a named method on a receiver value. The method is either a script function stored in a
 * hash object or a method of a system object type. SetArguments has to run before CheckValid or
 * GetResult. CheckValid settles the value type ahead of time only for system object receivers, by
 * looking the method up by name and argument types and rejecting static methods; hash receivers
 * and all others are left to run time. GetResult evaluates the arguments, then the receiver. It
 * looks the name up in the hash, then in the hash's nested static hash, and otherwise calls the
 * method on the receiver's system object.
 */
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
    public class SExpressionMemberFunctionCall : SExpressionBase
    {
        protected Script _script;
        protected List<SExpressionBase> _args;
        protected SExpressionBase _thisExpr;
        protected string _id;
        /// <summary>
        /// Taken from the receiver's static type in CheckValid and from its actual value in
        /// GetResult.
        /// </summary>
        protected SystemObjectType _systemObjectType;
        protected int _isAnyArgs = -1;

        public SExpressionMemberFunctionCall(Script script, SExpressionBase thisExpr, string id)
            : base(ExpressionType.MemberFunctionCall)
        {
            _script = script;
            _args = null;
            _id = id;
            _systemObjectType = null;
            // System object, string and path receivers start with a Null value type. Other
            // receivers keep the type set by the base constructor until CheckValid runs.
            if (thisExpr.ValueType.IsTypes(STypes.SystemObject, true) ||
                thisExpr.ValueType.IsTypes(STypes.String, true) ||
                thisExpr.ValueType.IsTypes(STypes.Path, true))
            {
                _thisExpr = thisExpr;
                _valueType = new SType(STypes.Null);
            }
            else
            {
                _thisExpr = thisExpr;
            }
        }

        public void SetArguments(List<SExpressionBase> args)
        {
            // The parser gives null for an empty argument list.
            _args = args ?? new List<SExpressionBase>();
        }

        /// <summary>
        /// Hash receivers are tested before the system object type, so a hash always gets a
        /// run-time value type here, even when its type also has a SystemObjectType.
        /// </summary>
        public override bool CheckValid()
        {
            if (_thisExpr == null)
            {
                _script.Notifies.OutError(this, "Invalid function call with an object.");
                return false;
            }
            
            // this expression value type.
            _systemObjectType = _thisExpr.ValueType.SystemObjectType;
            if (_thisExpr.ValueType.IsTypes(STypes.Hash, true))
            {
                _valueType = new SType(STypes.RuntimeEvaluate);
            }
            else if (_systemObjectType != null)
            {
                // The overload is picked from the static value types of the argument expressions.
                SType[] argTypes = _args.Select((ex) => { return ex.ValueType; }).ToArray();
                SysMethod method = _systemObjectType.GetMethodWithParameters(_id, argTypes);
                if (method != null)
                {
                    // static methods are can not call.
                    if(method.IsStatic)
                    {
                        _script.Notifies.OutError(this, "function '%s' call is not a instance member.", _id);
                        return false;
                    }
                    // The call takes the method's declared return type.
                    _valueType = method.ReturnType.Type;
                    return true;
                }
                else
                {
                    _script.Notifies.OutError(this, "An object '%s' has no functions '%s'.", _systemObjectType.Name, _id);
                    return false;
                }
            }
            else
            {
                _valueType = new SType(STypes.RuntimeEvaluate);
                return true;
            }

            return true;
        }

        public override SValue GetResult(Interpreter interpreter)
        {
            CheckValid();

            interpreter.LastSyntax = this;

            // Arguments are evaluated before the receiver, so they have already run when a null
            // receiver is reported.
            SValue[] values = _args.Select((ex) => { return ex.GetResult(interpreter); }).ToArray();

            // Check a any argument is fit the type.
            SValue[] arguments;
            if (_isAnyArgs >= 0)
            {
                arguments = new SValue[_isAnyArgs + 1];
                for (int i = 0; i < _isAnyArgs; ++i)
                {
                    arguments[i] = values[i];
                }

                // Gathering a rest arguments to opposit array.
                List<SValue> list = new List<SValue>();
                arguments[_isAnyArgs] = new SValue(interpreter.Script, list);
                for (int i = _isAnyArgs; i < values.Length; ++i)
                {
                    list.Add(values[i]);
                }
            }
            else
            {
                arguments = values;
            }


            SValue thisValue = _thisExpr.GetResult(interpreter);
            if(thisValue == null || thisValue.Value == null)
            {
                throw new DebuggerException(this, "This object is null.");
            }

            _systemObjectType = thisValue.Type.SystemObjectType;
            // The lookup order is a direct hash entry, then the nested static hash, then a method
            // of the system object.
            Dictionary<SValue, SValue> hash = thisValue.Hash;
            if(hash != null)
            {
                SValue pickupKey = new SValue(interpreter.Script, _id);
                if (hash.ContainsKey(pickupKey))
                {
                    SFunction function = hash[pickupKey].Function;
                    // Finding the name but not a callable function, because the entry is a
                    // property or not a function at all, is an error. It does not fall back to
                    // system methods.
                    if (function != null && !function.IsProperty)
                    {
                        // The receiver is passed to the function as its this value.
                        SValue result2 = function.CallFunction(interpreter, arguments, thisValue);
                        _valueType = result2.Type;
                        return result2;
                    }
                    else
                    {
                        throw new DebuggerException(this, "This object member named '%s' is not a function.", _id);
                    }
                }
                SValue hashObjectKey = new SValue(interpreter.Script, HASH_OBJECT_STATIC_KEY);
                if (hash.ContainsKey(hashObjectKey))
                {
                    // From here on, hash refers to the nested static hash.
                    hash = hash[hashObjectKey].Hash;
                    if (hash.ContainsKey(pickupKey))
                    {
                        SFunction function = hash[pickupKey].Function;
                        if (function != null && !function.IsProperty)
                        {
                            SValue result2 = function.CallFunction(interpreter, arguments, thisValue);
                            _valueType = result2.Type;
                            return result2;
                        }
                        else
                        {
                            throw new DebuggerException(this, "This object member named '%s' is not a function.", _id);
                        }
                    }
                }
                else
                {
                    // call a static method
                    SValue result = thisValue.SystemObject.CallMethod(_script, _id, arguments);
                    _valueType = result.Type;
                    return result;
                }

                // Reached only when the nested static hash lacks the name. The method is looked up
                // by the run-time argument types before it is called.
                SType[] argTypes = arguments.Select((arg) => { return arg.Type; }).ToArray();
                if(null == _systemObjectType.GetMethodWithParameters(_id, argTypes))
                {
                    throw new DebuggerException(this, "This object hash no member function named '%s' to call.", _id);
                }

                SValue result3 = thisValue.SystemObject.CallMethod(_script, _id, arguments);
                _valueType = result3.Type;
                return result3;
            }
            else if (_systemObjectType != null)
            {
                // Receivers that are not hashes but have a system type call the method directly,
                // with no lookup first.
                SValue result = thisValue.SystemObject.CallMethod(_script, _id, arguments);
                _valueType = result.Type;
                return result;
            }

            // The receiver is neither a hash nor a system object.
            throw new DebuggerException(this, "This object hash no member function named '%s' to call.", _id);
        }

        public override int GetHashCode()
        {
            return (int)_type * 12345 ^ _args.GetHashCode() ^ _thisExpr.GetHashCode() ^ _id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SExpressionMemberFunctionCall expr = obj as SExpressionMemberFunctionCall;
            if (expr == null)
            {
                return false;
            }
            // Compares the arguments pairwise, then the receiver, then the method name.
            return
                _args.SequenceEqual(expr._args) &&
                _thisExpr.Equals(expr._thisExpr) &&
                _id.Equals(expr._id);
        }
    }
}
