using System;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression cast. </summary>
    ///==========================================================================
    public class SExpressionCast : SExpressionBase

    {
        protected Script _script;
        protected SExpressionBase _expr;
        protected SType _stype;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="script">	The script.   </param>
        /// <param name="expr">  	A s expression base to process.  </param>
        /// <param name="type">	The type.   			</param>
        ///==========================================================================
        public SExpressionCast(Script script, SExpressionBase expr, SType type) : base(ExpressionType.Cast)
        {
            _script = script;
            _expr = expr;
            // _stype keeps the requested type. A cast to Integer is therefore performed as Integer
            // but reports its static type as Number.
            _stype = type;
            if (type.IsTypes(STypes.Integer, true))
            {
                type = new SType(STypes.Number);
            }
            _valueType = type;
        }

        ///==========================================================================
        /// <summary>	This method returns true of the scbeess is valid. </summary>
        ///
        /// <returns>	True if valid, false if not. </returns>
        ///==========================================================================
        public override bool CheckValid()
        {
            SType type = _expr.ValueType;
            // A runtime-evaluated source skips the static check, so an impossible cast only shows
            // up in CastTo at run time.
            if (!type.IsTypes(STypes.RuntimeEvaluate, true) && !type.CanConvertTo(_stype))
            {
                _script.Notifies.OutError(this, "A type %s can not cast to %s.", type.ToString(), _stype.ToString());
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
            // The source is evaluated first, then converted to the requested type, not to
            // _valueType.
            return _expr.GetResult(interpreter).CastTo(_script, _stype);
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
            SExpressionCast t = obj as SExpressionCast;

            if (t == null)
                return false;

            return _expr.Equals(t._expr) && _stype.Equals(t._stype);
        }
    }
}
