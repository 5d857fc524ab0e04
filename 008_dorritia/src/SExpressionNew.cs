using System;
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
    ///==========================================================================
    /// <summary>	A s expression new. </summary>
    ///==========================================================================
    public class SExpressionNew : SExpressionBase
    {
        protected Script _script;
        protected List<SExpressionBase> _args;
        protected SExpressionBase _newObject;
        protected SystemObjectType _systemObjectType;

        ///==========================================================================
        /// <summary>	Expression. </summary>
        ///
        /// <param name="script">  	The script.  </param>
        ///==========================================================================
        public SExpressionNew(Script script)
            : base(ExpressionType.New)
        {
            _script = script;
            // The type is unknown until SetTypeNew sets it.
            _valueType = new SType(STypes.RuntimeEvaluate);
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
        /// <summary>	Sets the type new. </summary>
        ///
        /// <param name="type">	The type.   </param>
        ///==========================================================================
        public void SetTypeNew(SType type)
        {
            _valueType = type;
            // String and Path get no constructor lookup. Like types without a system object type,
            // they take the script-object path in GetResult.
            _systemObjectType = type.IsTypes(STypes.String, true) ||
                type.IsTypes(STypes.Path, true) ? null : type.SystemObjectType;
        }

        ///==========================================================================
        /// <summary>	Sets an object new. </summary>
        ///
        /// <param name="expr">	A s expression base to process.  </param>
        ///==========================================================================
        public void SetObjectNew(SExpressionBase expr)
        {
            _newObject = expr;
        }

        ///==========================================================================
        /// <summary>	This method returns true of the expression is valid. </summary>
        ///
        /// <returns>	True if it succeeds, false if it fails. </returns>
        ///==========================================================================
        public override bool CheckValid()
        {
            // Only system object types are checked for a constructor; other types always pass
            // here.
            if (_systemObjectType != null)
            {
                SType[] argTypes = _args.Select(new Func<SExpressionBase, SType>((ex) => { return ex.ValueType; })).ToArray();
                // The constructor is chosen by the static argument types, the same way GetResult
                // chooses it.
                bool hasConstructor = _systemObjectType.GetConstructor(argTypes) != null;
                if (!hasConstructor)
                {
                    _script.Notifies.OutError(this, "A type '%s' has no constructor (%s).", _systemObjectType.Name, new SysTypes(argTypes).ToString());
                }
                return hasConstructor;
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

            if (_systemObjectType != null)
            {
                SValue[] args = _args.Select(new Func<SExpressionBase, SValue>((ex) => { return ex.GetResult(interpreter); })).ToArray();
                SType[] argTypes = _args.Select(new Func<SExpressionBase, SType>((ex) => { return ex.ValueType; })).ToArray();

                if (_systemObjectType != null)
                {
                    var con = _systemObjectType.GetConstructor(argTypes);
                    if (con != null)
                    {
                        object special = null;
                        // Some constructors need a host object named by SpecialArgumentName, which
                        // is fetched from the script; otherwise null is passed.
                        if (con.SpecialArgumentName != null)
                        {
                            special = _script.GetSpecialObject(con.SpecialArgumentName);
                        }

                        var ret = con.CreateInstance(_script, special, args);
                        _valueType = ret.Type;
                        return ret;
                    }

                    throw new DebuggerException(this, "No constructor '%s' exists at a type '%s'.", new SysTypes(argTypes).ToString(), _systemObjectType.Name);
                }

                throw new DebuggerException(this, "An object type %s can not be instantiated.", _valueType.ToString());
            }

            // Script objects keep their constructor under this key.
            SValue cons = new SValue(interpreter.Script, "#CONSTRUCTOR#");
            SValue baseValue = new SValue(interpreter.Script, BASE_HASH_OBJECT_KEY);
            List<Dictionary<SValue, SValue>> hashs = new List<Dictionary<SValue, SValue>>();
            Dictionary<SValue, SValue> hash = _newObject.GetResult(interpreter).Hash;

            if (hash == null)
            {
                throw new DebuggerException(this, "This object type %s can not new.", _valueType.ToString());
            }

            // The chain is built root first: each base is inserted at the front. For C derived
            // from B derived from A, hashs ends as [A, B, C].
            hashs.Insert(0, hash);

            while (hash.ContainsKey(baseValue))
            {
                hash = hash[baseValue].Hash;

                hashs.Insert(0, hash);
            }

            // The arguments are evaluated once, and the same values go to every constructor in the
            // chain.
            SValue[] args_ = _args.Select(new Func<SExpressionBase, SValue>((ex) => { return ex.GetResult(interpreter); })).ToArray();

            Dictionary<SValue, SValue> newHash = new Dictionary<SValue, SValue>();
            SValue result = new SValue(interpreter.Script, newHash);

            // Members are copied level by level, root first. A derived level therefore overwrites
            // base members of the same name, and static members are never copied.
            foreach (var h in hashs)
            {
                foreach (var kvp in h)
                {
                    if (!kvp.Key.IsStatic)
                    {
                        // Each member gets its own SValue filled by CopyFrom instead of reusing
                        // the class entry.
                        SValue value = new SValue(interpreter.Script);
                        value.CopyFrom(kvp.Value);
                        newHash[kvp.Key] = value;
                    }
                }
                // After each level, that level's own constructor, if it has one, runs with the new
                // object as this, so base constructors run before derived ones, each once.
                if (h.ContainsKey(cons))
                {
                    newHash[cons].Function.CallFunction(interpreter, args_, result);
                }
            }

            return result;
        }

        ///==========================================================================
        /// <summary>	Hash Of object. </summary>
        ///
        /// <returns>	A hash code for this object. </returns>
        ///==========================================================================
        public override int GetHashCode()
        {
            return (int)_type * 12345
                    ^ _args.Count ^ (_systemObjectType != null ? _systemObjectType.GetHashCode() : 0);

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
            SExpressionNew t = obj as SExpressionNew;

            if (t == null)
                return false;

            // Objects with a system type never equal objects without one.
            if (_systemObjectType == null && t._systemObjectType != null)
                return false;
            if (_systemObjectType != null && t._systemObjectType == null)
                return false;

            return _args.SequenceEqual(t._args)
                    && ((_systemObjectType != null && _systemObjectType.Equals(t._systemObjectType))
                    || (_systemObjectType == null));
        }
    }
}
