/*
 * Base class for expressions. It holds an ExpressionType and the SType of the value, which starts
 * as STypes.Null until a subclass or caller assigns one. Both values are exposed as settable
 * properties.
 */
using System;
namespace dorritia
{
    public class SExpressionBase : SyntaxBaseResultRunnerble
    {
        protected ExpressionType _type;
        protected SType _valueType = new SType(STypes.Null);

        public SExpressionBase(ExpressionType type)
        {
            this._type = type;
        }

        public ExpressionType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }
        public SType ValueType
        {
            get { return this._valueType; }
            set { this._valueType = value; }
        }
        public override string ToString()
        {
            return base.ToString() + " : Expression" + base.ToString() + ":" + this._valueType.ToString() + ":" + this._type.ToString();
        }
    }
}
