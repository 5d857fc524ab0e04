using System;
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression base member function call. </summary>
    ///==========================================================================
    public class SExpressionBaseMemberFunctionCall : SExpressionBase
    {
        /// <summary>
        /// The script whose Notifies receives the errors reported by CheckValid.
        /// </summary>
        protected Script _script;
        protected List<SExpressionBase> _args;
        protected SExpressionBase _thisExpr;

        protected string _id;

        /// <summary>
        /// Index from which trailing arguments are packed into one array value; a negative value
        /// passes the arguments through unchanged.
        /// </summary>
        protected int _isAnyArgs = -1;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="script">  	The script.  </param>
        /// <param name="thisExpr">	The ex.   				</param>
        /// <param name="id">		  	The id.   				</param>
        ///==========================================================================
        public SExpressionBaseMemberFunctionCall(Script script, SExpressionBase thisExpr, string id)
            : base(ExpressionType.BaseMemberFunctionCall)
        {
            _script = script;
            _args = null;
            _id = id;
            _thisExpr = thisExpr;
        }

        ///==========================================================================
        /// <summary>	Sets an arguments. </summary>
        ///
        /// <param name="args">	The arguments.  </param>
        ///==========================================================================
        public void SetArguments(List<SExpressionBase> args)
        {
            // The parser gives null for an empty argument list.
            _args = args ?? new List<SExpressionBase>();
        }

        ///==========================================================================
        /// <summary>	This method returns true of the scbeess is valid. </summary>
        ///
        /// <returns>	True if valid, false if not. </returns>
        ///==========================================================================
        public override bool CheckValid()
        {
            // A base call needs a receiver expression; without one the node is reported and
            // rejected.
            if (_thisExpr == null)
            {
                _script.Notifies.OutError(this, "Invalid function call with an object.");
                return false;
            }

            _thisExpr.ValueType.IsTypes(STypes.Hash, true);

            // The target function is found only by walking the object at run time, so the static
            // type stays runtime-evaluated.
            _valueType = new SType(STypes.RuntimeEvaluate);
            return true;
        }

        ///==========================================================================
        /// <summary>	Gets the given interpreter. </summary>
        ///
        /// <param name="interpreter">	The interpreter.    </param>
        ///
        /// <returns>	The result. </returns>
        ///==========================================================================
        public override SValue GetResult(Interpreter interpreter)
        {
            CheckValid();
            interpreter.LastSyntax = this;

            SValue[] args = _args.Select(new Func<SExpressionBase, SValue>((ex) => { return ex.GetResult(interpreter); })).ToArray();

            // With _isAnyArgs = n, the first n arguments pass through and the rest go into a list
            // in slot n. For example, n = 1 with 4 arguments gives 2 slots: args[0], then a list
            // of args[1..3].
            if (_isAnyArgs >= 0)
            {
                SValue[] narg = new SValue[_isAnyArgs + 1];
                for (int i = 0; i < _isAnyArgs; i++)
                {
                    narg[i] = args[i];
                }
                List<SValue> anyValues = new List<SValue>();
                narg[_isAnyArgs] = new SValue(interpreter.Script, anyValues);
                for (int i = _isAnyArgs; i < args.Length; i++)
                {
                    anyValues.Add(args[i]);
                }
                args = narg;
            }

            // The receiver is evaluated after all arguments, so side effects in the arguments
            // happen first.
            SValue thisObject = _thisExpr.GetResult(interpreter);
            if (thisObject == null || thisObject.Value == null)
            {
                throw new DebuggerException(this, "This object is null.");
            }

            var hash = thisObject.Hash;
            SValue IDValue = new SValue(interpreter.Script, _id);
            SValue baseValue = new SValue(interpreter.Script, BASE_HASH_OBJECT_KEY);
            SFunction callingFunction = interpreter.CurrentFunction;

            // The search starts at the object's base, never at the object itself, and each pass
            // climbs one level through the base key.
            while (true)
            {
                // Reaching a level with no base key before finding the name ends the call with an
                // error.
                if (!hash.ContainsKey(baseValue))
                {
                    throw new DebuggerException(this, "This object member named base is not a object.");
                }

                hash = hash[baseValue]?.Hash;
                if (hash == null)
                {
                    throw new DebuggerException(this, "This object hash no member function named '%s' to call.", _id);
                }
                else
                {
                    if (hash.ContainsKey(IDValue))
                    {
                        var fnc = hash[IDValue].Function;
                        if (fnc != null)
                        {
                            // If the match is the function now running, it is skipped. The next
                            // pass then looks one level higher, so an override can reach its
                            // parent's function of the same name without calling itself.
                            if (callingFunction != fnc)
                            {
                                // The original object is passed as this, so the parent's function
                                // works on the derived instance.
                                var result = fnc.CallFunction(interpreter, args, thisObject);
                                _valueType = result.Type;
                                return result;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // The name exists at this level but holds no function; this leads to the
                        // error below.
                        break;
                    }
                    else
                    {
                        throw new DebuggerException(this, "This object hash no member function named '%s' to call.", _id);
                    }
                }
            }

            throw new DebuggerException(this, "This object member named '%s' is not a function.", _id);
        }

        ///==========================================================================
        /// <summary>	Hash Of object. </summary>
        ///
        /// <returns>	A hash code for this object. </returns>
        ///==========================================================================
        public override int GetHashCode()
        {
            return (int)_type * 12345
                    ^ _args.Count ^ _thisExpr.GetHashCode() ^ _id.GetHashCode();

        }

        ///==========================================================================
        /// <summary>	Determines whether the specified object is equal to the current object. </summary>
        ///
        /// <param name="obj">	The object to compare with the current object. </param>
        ///
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        ///==========================================================================
        public override bool Equals(object obj)
        {
            SExpressionBaseMemberFunctionCall t = obj as SExpressionBaseMemberFunctionCall;

            if (t == null)
                return false;

            return _args.SequenceEqual(t._args)
                    && _thisExpr.Equals(t._thisExpr)
                    && _id.Equals(t._id);
        }
    }
}
