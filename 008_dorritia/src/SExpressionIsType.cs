using System;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression is type. </summary>
    ///==========================================================================
    public class SExpressionIsType : SExpressionBase
    {
        protected SExpressionBase _expr;
        protected SType _stype;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="expr">  	A s expression base to process.  </param>
        /// <param name="type">	The type.   			</param>
        ///==========================================================================
        public SExpressionIsType(SExpressionBase expr, SType type) : base(ExpressionType.IsType)
        {
            _expr = expr;
            _stype = type;
            // The result is the number 1 or 0, not a Bool.
            _valueType = new SType(STypes.Number);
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

            // This tests for exact equality with the runtime value's type; a value that could only
            // be converted to _stype gives 0.
            if (_expr.GetResult(interpreter).Type.Equals(_stype))
            {
                return new SValue(interpreter.Script, 1);
            }
            else
            {
                return new SValue(interpreter.Script, 0);
            }
        }

        ///==========================================================================
        /// <summary>	Hash Of object. </summary>
        ///
        /// <returns>	A hash code for this object. </returns>
        ///==========================================================================
        public override int GetHashCode()
        {
            return (int)_type * 12345 ^ _expr.GetHashCode() ^ _stype.GetHashCode();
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
            SExpressionIsType t = obj as SExpressionIsType;

            if (t == null)
                return false;

            return _expr.Equals(t._expr) && _stype.Equals(t._stype);
        }
    }
}
