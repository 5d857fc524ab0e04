/*
 * Builds a hash value from pairs of key and value expressions. The first constructor makes a plain
 * hash, whose values CheckValid tests against an optional forced type. The second makes an object
 * hash: its static keys are gathered into a nested hash stored under HASH_OBJECT_STATIC_KEY, and
 * its base object, when one is set, is stored under BASE_HASH_OBJECT_KEY. GetResult evaluates each
 * key before its value and sets the value type from the built hash.
 */
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
    public class SExpressionHash : SExpressionBase
    {
        protected Script _script;

        /// <summary>
        /// Keys are expressions, so two different key expressions can evaluate to equal values and
        /// end up as one entry.
        /// </summary>
        protected Dictionary<SExpressionBase, SExpressionBase> _elements = new Dictionary<SExpressionBase, SExpressionBase>();
        protected SType _forcedValueType;
        protected bool _isObjectHash;
        protected SExpressionBase _baseObjectHash;

        public SExpressionHash(Script script, SType forcedValueType)
            : base(ExpressionType.Hash)
        {
            _script = script;
            if (forcedValueType != null)
            {
                _forcedValueType = forcedValueType;
            }
            else
            {
                // With no forced type, the element type is RuntimeEvaluate, and CheckValid then
                // skips every element.
                _forcedValueType = new SType(STypes.RuntimeEvaluate);
            }
            _valueType = new SType(STypes.Hash, _forcedValueType);
            _isObjectHash = false;
        }

        /// <summary>
        /// An object hash never forces an element type.
        /// </summary>
        public SExpressionHash(Script script)
            : base(ExpressionType.Hash)
        {
            _script = script;
            _forcedValueType = new SType(STypes.RuntimeEvaluate);
            _valueType = new SType(STypes.Hash, _forcedValueType);
            _isObjectHash = true;
        }

        public Dictionary<SExpressionBase, SExpressionBase> Elements
        {
            get { return _elements; }
        }

        public SExpressionHash ExprHash { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Read only by object hashes. The expression is evaluated again on each GetResult.
        /// </summary>
        public void SetBaseObjectHashExpression(SExpressionBase baseObjectHashExpr)
        {
            _baseObjectHash = baseObjectHashExpr;
        }

        public SExpressionBase BaseObjectHash
        {
            get { return _baseObjectHash; }
        }

        /// <summary>
        /// Reports each element whose value type cannot convert to the forced type, then returns
        /// false if any did.
        /// </summary>
        public override bool CheckValid()
        {
            if (_forcedValueType.IsTypes(STypes.RuntimeEvaluate, true))
            {
                return true;
            }

            bool isValid = true;
            foreach (KeyValuePair<SExpressionBase, SExpressionBase> pair in _elements)
            {
                if (!pair.Value.ValueType.CanConvertTo(_forcedValueType))
                {
                    _script.Notifies.OutError(pair.Value, "Invalid a hash element type.");
                    isValid = false;
                }
            }
            return isValid;
        }

        public override SValue GetResult(Interpreter interpreter)
        {
            interpreter.LastSyntax = this;

            // An object hash's keys are split by IsStatic. A duplicate key keeps the value of the
            // last element enumerated.
            Dictionary<SValue, SValue> staticElements = new Dictionary<SValue, SValue>();
            // For a plain hash every key, static or not, goes into this one dictionary.
            Dictionary<SValue, SValue> dynamicElements = new Dictionary<SValue, SValue>();

            foreach (KeyValuePair<SExpressionBase, SExpressionBase> pair in _elements)
            {
                SValue key = pair.Key.GetResult(interpreter);
                SValue value = pair.Value.GetResult(interpreter);

                if (key.IsStatic && _isObjectHash)
                {
                    staticElements[key] = value;
                }
                else
                {
                    dynamicElements[key] = value;
                }
            }

            if (_isObjectHash)
            {
                // Written after all elements, so this entry replaces any element with an equal
                // key. It is added even when the nested hash is empty.
                dynamicElements[
                    new SValue(interpreter.Script, HASH_OBJECT_STATIC_KEY)] =
                        new SValue(_script, staticElements);
            }

            if (_isObjectHash && _baseObjectHash != null)
            {
                // Also written after the elements, so it replaces a user entry with the same key.
                dynamicElements[
                    new SValue(interpreter.Script, BASE_HASH_OBJECT_KEY)] =
                        _baseObjectHash.GetResult(interpreter);
            }

            SValue result;
            result = new SValue(interpreter.Script, dynamicElements);

            // Update a value type.
            _valueType = result.Type;

            return result;
        }

        public override int GetHashCode()
        {
            // Combines the node kind, the element count and the forced type.
            return (int)_type * 12345 ^ _elements.Count ^ _forcedValueType.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SExpressionHash expr = obj as SExpressionHash;
            if (expr == null)
            {
                return false;
            }
            // SequenceEqual compares the pairs in enumeration order, so the same elements added in
            // a different order may compare unequal. The object-hash flag and the base expression
            // are not compared.
            return
                _elements.SequenceEqual(expr._elements) &&
                _forcedValueType.Equals(expr._forcedValueType);
        }
    }
}
