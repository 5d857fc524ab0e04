/*
 * Reads a static property of a system object type named directly, with no receiver. CheckValid
 * finds the property by name, rejects instance properties, and takes the property's declared type.
 * GetResult runs that check again, reads the value through the type's GetStaticValue, and replaces
 * the value type with the type of the result.
 */
namespace dorritia
{
    public class SExpressionStaticPropertyReference : SExpressionBase
    {
        protected Script _script;
        protected SystemObjectType _thisType;
        protected string _id;

        public SExpressionStaticPropertyReference(Script script, SystemObjectType thisType, string id)
            : base(ExpressionType.StaticPropertyReference)
        {
            _script = script;
            _thisType = thisType;
            _id = id;

            // Stays RuntimeEvaluate until CheckValid finds the property.
            _valueType = new SType(STypes.RuntimeEvaluate);
        }

        public override bool CheckValid()
        {
            SysProperty sysProperty = _thisType.GetProperty(_id, null);
            if (sysProperty != null)
            {
                // Instance properties need a receiver and belong to SExpressionPropertyReference.
                if (!sysProperty.IsStatic)
                {
                    _script.Notifies.OutError(this, "Reference property '%s' is not static one.", _id);
                    return false;
                }

                _valueType = sysProperty.Type.Type;
                return true;
            }
            else
            {
                _script.Notifies.OutError(this, "An object '%s' has no properties '%s'.", _thisType.Name, _id);
                return false;
            }
        }

        public override SValue GetResult(Interpreter interpreter)
        {
            CheckValid();

            interpreter.LastSyntax = this;
            // A null result is reported as a missing static member.
            SValue result = _thisType.GetStaticValue(_script, _id);
            if (result == null)
            {
                throw new DebuggerException(this, "An type '%s' has no static member named '%s'.", _thisType.Name, _id);
            }

            // Update a value type.
            _valueType = result.Type;

            return result;
        }

        public override int GetHashCode()
        {
            // Combines the node kind, the type's hash and the name's hash.
            return (int)_type * 12345 ^ _thisType.GetHashCode() ^ _id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SExpressionStaticPropertyReference expr = obj as SExpressionStaticPropertyReference;
            if (expr == null)
            {
                return false;
            }
            // Equal when both the type and the property name are equal.
            return
                _thisType.Equals(expr._thisType) &&
                _id.Equals(expr._id);
        }
    }
}
