/*
 * Reads or writes a named member on a receiver value, or a global system property when there is no
 * receiver. On a hash receiver, a direct entry is checked first, then the nested static hash, then
 * a property of the receiver's system type. A stored function marked as a property runs its getter
 * or setter with the receiver as its this value. Receivers that are system objects use GetValue
 * and SetValue. CheckValid settles the value type ahead of time where it can, and GetResult and
 * SetResult reset it to the type of the last value read or written. ThisExpression lets
 * SExpressionFunctionCall pass the receiver on when a reference names a method.
 */
using System.Collections.Generic;

namespace dorritia
{
    public class SExpressionPropertyReference : SExpressionBase
    {
        protected Script _script;
        protected SExpressionBase _thisExpr;
        protected string _id;
        /// <summary>
        /// Taken from the receiver's static type in CheckValid and from its actual value at run
        /// time.
        /// </summary>
        protected SystemObjectType _systemObjectType;

        public SExpressionPropertyReference(Script script, SExpressionBase thisExpr, string id)
            : base(ExpressionType.PropertyReference)
        {
            _script = script;
            _thisExpr = thisExpr;
            _id = id;

            _valueType = new SType(STypes.RuntimeEvaluate);
            _systemObjectType = null;
        }

        /// <summary>
        /// Null for a reference to a global system property.
        /// </summary>
        public SExpressionBase ThisExpression => _thisExpr;

        /// <summary>
        /// Reports problems through Notifies. Without a receiver, the name has to be a global
        /// system property.
        /// </summary>
        public override bool CheckValid()
        {
            if (_thisExpr != null)
            {
                _systemObjectType = _thisExpr.ValueType.SystemObjectType;
                if (_thisExpr.ValueType.IsTypes(STypes.Hash, true))
                {
                    // Object Hash type does not return a codable type.
                    // But check if the property is static one.
                    SysProperty sysPropertyCheck = _systemObjectType.GetProperty(_id, null);
                    if (sysPropertyCheck == null)
                    {
                        _valueType = _thisExpr.ValueType.ForcedValueType; // return a property type
                    }
                    else
                    {
                        _valueType = new SType(STypes.RuntimeEvaluate);
                    }
                    return true;
                }
                else if (_systemObjectType != null)
                {
                    SysProperty sysProperty = _systemObjectType.GetProperty(_id, null);
                    if (sysProperty != null)
                    {
                        // Static properties cannot be read through an instance.
                        // SExpressionStaticPropertyReference handles those.
                        if (sysProperty.IsStatic)
                        {
                            _script.Notifies.OutError(this, "Reference property '%s' is not with instance.", _id);
                            return false;
                        }

                        _valueType = sysProperty.Type.Type;
                        return true;
                    }
                    else
                    {
                        _script.Notifies.OutError(this, "An object '%s' has no properties '%s'.", _systemObjectType.Name, _id);
                        return false;
                    }
                }
                else
                {
                    // Receivers that are neither hashes nor system objects are resolved at run
                    // time.
                    _valueType = new SType(STypes.RuntimeEvaluate);
                    return true;
                }
            }
            else
            {
                // Looked up by name through SystemObjectManager.
                SysProperty sysProperty = SystemObjectManager.GetSystemProperty(_id);
                if (sysProperty != null)
                {
                    _valueType = sysProperty.Type.Type;
                    return true;
                }
                else
                {
                    _script.Notifies.OutError(this, "System methods has no properties '%s'.", _id);
                    return false;
                }
            }
        }

        /// <summary>
        /// Calls CheckValid on each evaluation, then reads the member from the receiver's actual
        /// value rather than its static type.
        /// </summary>
        public override SValue GetResult(Interpreter interpreter)
        {
            CheckValid();

            interpreter.LastSyntax = this;
            if (_thisExpr != null)
            {
                SValue thisValue = _thisExpr.GetResult(interpreter);
                if (thisValue == null || thisValue.Value == null)
                {
                    throw new DebuggerException(this, "This object is null.");
                }

                _systemObjectType = thisValue.Type.SystemObjectType;
                Dictionary<SValue, SValue> hash = thisValue.Hash;

                SValue result;
                if (hash != null)
                {
                    SValue hashObjectKey = new SValue(interpreter.Script, HASH_OBJECT_STATIC_KEY);
                    SValue pickupKey = new SValue(interpreter.Script, _id);
                    // A direct entry hides an entry with the same name in the nested static hash.
                    if (hash.ContainsKey(pickupKey))                    
                    {
                        result = hash[pickupKey];
                    }
                    else if (hash.ContainsKey(hashObjectKey) &&
                        hash[hashObjectKey].Hash.ContainsKey(pickupKey))
                    {
                        result = hash[hashObjectKey].Hash[pickupKey];
                    }
                    else
                    {
                        // Check system object
                        SysProperty sysProperty = _systemObjectType.GetProperty(_id, null);
                        // A system-type property is read only when neither the hash nor its static
                        // part has the name.
                        if (sysProperty == null)
                        {
                            // no properties found on hash object.
                            throw new DebuggerException(this, "An object has no member named '%s'.", _id);
                        }
                        else
                        {
                            result = thisValue.SystemObject.GetValue(_script, _id, null);
                        }
                    }

                    // A plain function value is returned unchanged, so SExpressionFunctionCall can
                    // call it as a method. Only a function marked as a property runs its getter
                    // here.
                    SFunction getterFunction = result?.Function;
                    if (getterFunction != null)
                    {
                        if (getterFunction.IsProperty)
                        {
                            if (getterFunction.Block != null)
                            {
                                result = getterFunction.CallGetter(interpreter, thisValue);
                            }
                            else
                            {
                                throw new DebuggerException(this, "A property '%s' has no getter.", _id);
                            }
                        }
                    }
                }
                else if(_systemObjectType != null)
                {
                    // Receivers that are system objects read through GetValue.
                    result = thisValue.SystemObject.GetValue(_script, _id, null);
                }
                else
                {
                    // It has no members.
                    throw new DebuggerException(this, "An object has no member named '%s'.", _id);
                }

                // A null from any of the lookups above is reported as a missing member.
                if (result == null)
                {
                    throw new DebuggerException(this, "An object has no member named '%s'.", _id);
                }

                // Update a value type.
                _valueType = result.Type;

                return result;
            }
            else
            {
                // A global system property is read with no receiver.
                SysProperty sysProperty = SystemObjectManager.GetSystemProperty(_id);
                SValue result = sysProperty.GetValue(_script, null, null);

                // Update a value type.
                _valueType = result.Type;

                return result;
            }
        }

        /// <summary>
        /// Needs a receiver and does not call CheckValid first. The value type becomes the type of
        /// the assigned value.
        /// </summary>
        public override void SetResult(SValue value, Interpreter interpreter)
        {
            interpreter.LastSyntax = this;
            SValue thisValue = _thisExpr.GetResult(interpreter);
            if (thisValue == null || thisValue.Value == null)
            {
                throw new DebuggerException(this, "This object is null.");
            }

            _systemObjectType = thisValue.Type.SystemObjectType;
            Dictionary<SValue, SValue> hash = thisValue.Hash;

            if (hash != null)
            {
                SValue hashObjectKey = new SValue(interpreter.Script, HASH_OBJECT_STATIC_KEY);
                SValue pickupKey = new SValue(interpreter.Script, _id);
                // A direct entry comes first, as when reading.
                if (!hash.ContainsKey(pickupKey) && hash.ContainsKey(hashObjectKey) &&
                    hash[hashObjectKey].Hash.ContainsKey(pickupKey))
                {
                    // Hash object type
                    hash[hashObjectKey].Hash[pickupKey] = value;
                }
                else if (hash.ContainsKey(pickupKey))
                {
                    // A function marked as a property and stored under the name gets the value
                    // through its setter, with the receiver as its this value.
                    SFunction setterFunction = hash[pickupKey].Function;
                    if (setterFunction != null && setterFunction.IsProperty)
                    {
                        if (setterFunction.SetterBlock != null)
                        {
                            setterFunction.CallSetter(interpreter, value, thisValue);
                        }
                        else
                        {
                            throw new DebuggerException(this, "A property '%s' has no setter.", _id);
                        }
                    }
                    else
                    {
                        // Any other stored value, a plain function included, is overwritten.
                        hash[pickupKey] = value;
                    }
                }
                else
                {
                    // A name missing from both parts gets a new direct entry, so assigning can add
                    // members to a hash.
                    hash[pickupKey] = value;
                }
            }
            else if (_systemObjectType != null)
            {
                // Receivers that are system objects write through SetValue.
                thisValue.SystemObject.SetValue(_script, _id, value, null);
            }
            else
            {
                // It has no members.
                throw new DebuggerException(this, "An object type %s can not has no members.", thisValue.Type.ToString());
            }

            // Update a value type.
            _valueType = value.Type;
        }

        public override int GetHashCode()
        {
            // Combines the node kind, the receiver's hash and the name's hash.
            return (int)_type * 12345 ^ _thisExpr.GetHashCode() ^ _id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SExpressionPropertyReference expr = obj as SExpressionPropertyReference;
            if (expr == null)
            {
                return false;
            }
            // Equal when both the receiver expressions and the names are equal.
            return
                _thisExpr.Equals(expr._thisExpr) &&
                _id.Equals(expr._id);
        }
    }
}
