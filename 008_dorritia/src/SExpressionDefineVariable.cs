using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression define variable. </summary>
    ///==========================================================================
    public class SExpressionDefineVariable : SExpressionBase
    {
        protected Script _script;
        protected SVariable _variable;
        protected SExpressionBase _initExpr;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="script">  	The script.  </param>
        /// <param name="variable">	The variable.   				</param>
        ///==========================================================================
        public SExpressionDefineVariable(Script script, SVariable variable)
            : base(ExpressionType.DefineVariable)
        {
            _script = script;
            _variable = variable;

            // A variable declared without a type reports runtime-evaluated until an initializer or
            // the first run supplies one.
            _valueType = variable.Type.IsTypes(STypes.Null, true) ? new SType(STypes.RuntimeEvaluate) : variable.Type;
            // The variable is added to the current block as soon as the node is built, so later
            // code in the same block can refer to it.
            _script.CurrentBlock.AddVariable(variable);
        }

        ///==========================================================================
        /// <summary>	Gets the actual variable. </summary>
        ///
        /// <value>	The value. </value>
        ///==========================================================================
        public SVariable Value
        {
            get
            {
                return _variable.ActualVariable;
            }
        }

        ///==========================================================================
        /// <summary>	Gets or sets the initialise expression. </summary>
        ///
        /// <value>	The value. </value>
        ///==========================================================================
        public SExpressionBase InitExpression
        {
            get
            {
                return _initExpr;
            }
            set
            {
                _initExpr = value;
                // Untyped declarations take the initializer's type. Typed ones keep their declared
                // type, and CheckValid then checks the initializer against it.
                if (_variable.Type.IsTypes(STypes.Null, true) || _variable.Type.IsTypes(STypes.RuntimeEvaluate, true))
                {
                    _variable.Type = _valueType = _initExpr.ValueType;
                }
                else
                {
                    _valueType = _variable.Type;
                }
            }
        }

        ///==========================================================================
        /// <summary>	This method returns true of the expression is valid. </summary>
        ///
        /// <returns>	True if it succeeds, false if it fails. </returns>
        ///==========================================================================
        public override bool CheckValid()
        {
            // A declaration without an initializer is always valid.
            if (_initExpr != null && !_initExpr.ValueType.CanConvertTo(_variable.Type))
            {
                _script.Notifies.OutError(_initExpr, "Invalid expression type %s with definition a variable '%s'.", _initExpr.ValueType.ToString(), _variable.Name);
                return false;
            }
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
            interpreter.LastSyntax = this;
            SVariable result = Value;

            if (_initExpr != null)
            {
                // With an initializer, its runtime value replaces any default.
                result.CopyFrom(_initExpr.GetResult(interpreter));
            }
            else
            {
                // Without an initializer each type gets a default: false, 0.0, empty string, a new
                // path object, an empty regex that matches any input, an empty list or an empty
                // hash. Any other type gets null.
                switch (_valueType.Type)
                {
                    case STypes.Bool:
                        result.Value = false;
                        break;
                    case STypes.Number:
                        result.Value = 0.0;
                        break;
                    case STypes.String:
                        result.Value = string.Empty;
                        break;
                    case STypes.Path:
                        result.Value = new SFile(_script);
                        break;
                    case STypes.Regex:
                        result.Value = new Regex(string.Empty);
                        break;
                    case STypes.Array:
                        result.Value = new List<SValue>();
                        break;
                    case STypes.Hash:
                        result.Value = new Dictionary<SValue, SValue>();
                        break;
                    default:
                        result.Value = null; break;
                }
            }
            // Both types follow the runtime value, so a runtime-evaluated variable holds a
            // concrete type after its first run.
            _variable.Type = result.Type;
            _valueType = result.Type;
            return _variable;
        }

        ///==========================================================================
        /// <summary>	Hash Of object. </summary>
        ///
        /// <returns>	A hash code for this object. </returns>
        ///==========================================================================
        public override int GetHashCode()
        {
            // A missing initializer contributes 0 to the hash.
            return (int)_type * 12345 ^ _variable.GetHashCode() ^ (_initExpr != null ? _initExpr.GetHashCode() : 0);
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
            SExpressionDefineVariable t = obj as SExpressionDefineVariable;

            if (t == null)
                return false;
            // The variable and the initializer must both match.
            return _variable.Equals(t._variable) && Equals(_initExpr, t._initExpr);
        }
    }
}
