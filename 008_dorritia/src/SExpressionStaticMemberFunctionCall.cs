using System;
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression static member function call. </summary>
    ///==========================================================================
    public class SExpressionStaticMemberFunctionCall : SExpressionBase
    {
        /// <summary>
        /// The script whose Notifies receives the errors reported by CheckValid.
        /// </summary>
        protected Script _script;
        protected List<SExpressionBase> _args;
        protected SystemObjectType _thisType;

        protected string _id;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="script">  	The script.  </param>
        /// <param name="thisType">	Type of the this.   				</param>
        /// <param name="id">		  	The id.   				</param>
        ///==========================================================================
        public SExpressionStaticMemberFunctionCall(Script script, SystemObjectType thisType, string id)
            : base(ExpressionType.StaticMemberFunctionCall)
        {
            _script = script;
            _args = null;
            _id = id;
            _thisType = thisType;
            // Null until CheckValid resolves the method and takes its return type.
            _valueType = new SType(STypes.Null);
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
            if (_thisType == null)
            {
                _script.Notifies.OutError(this, "Invalid function call with an object.");
                return false;
            }

            // Overloads are matched by the static types of the arguments. SetArguments must
            // therefore run before CheckValid, and the argument nodes must already know their
            // types.
            SType[] argTypes = _args.Select(new Func<SExpressionBase, SType>((ex) => { return ex.ValueType; })).ToArray();

            var sys = _thisType.GetMethodWithParameters(_id, argTypes);
            if (sys != null)
            {
                // A matching instance method is reported as an error here rather than looked for
                // elsewhere.
                if (!sys.IsStatic)
                {
                    _script.Notifies.OutError(this, "function '%s' call is not a static member.", _id);
                    return false;
                }
                // The declared return type becomes the static type of the call.
                _valueType = sys.ReturnType.Type;
                return true;
            }

            // Reached both when the name is unknown and when no overload fits the argument types.
            _script.Notifies.OutError(this, "The type '%s' has no functions '%s'.", _thisType.Name, _id);
            return false;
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
            interpreter.LastSyntax = this;
            // There is no receiver; only the arguments are evaluated, in order.
            SValue[] args = _args.Select(new Func<SExpressionBase, SValue>((ex) => { return ex.GetResult(interpreter); })).ToArray();

            var ret = _thisType.CallStaticMethod(_script, _id, args);
            // The static type is replaced by the type of the value actually returned.
            _valueType = ret.Type;
            return ret;
        }

        ///==========================================================================
        /// <summary>	Hash Of object. </summary>
        ///
        /// <returns>	A hash code for this object. </returns>
        ///==========================================================================
        public override int GetHashCode()
        {
            return (int)_type * 12345
                    ^ _args.GetHashCode() ^ _thisType.GetHashCode() ^ _id.GetHashCode();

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
            SExpressionStaticMemberFunctionCall t = obj as SExpressionStaticMemberFunctionCall;

            if (t == null)
                return false;

            return _args.SequenceEqual(t._args)
                    && _thisType.Equals(t._thisType)
                    && _id.Equals(t._id);
        }
    }
}
