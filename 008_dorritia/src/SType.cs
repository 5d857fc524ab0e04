/*
 * Describes value types for the script language as an STypes kind plus, where relevant, the
 * specific function, system object type or system method, and an optional element type. Static
 * lookups map CLR types or instances to a kind: they check a fixed table first, then system object
 * registrations, generic lists and dictionaries, arrays and SValue subclasses. GetType builds a
 * full descriptor from a value, and CanConvertTo decides which kinds may be converted into which.
 * STypeWithName pairs a type with a name to create variables. RegisterSystemObjectTypes must run
 * before the system object types of strings, paths, arrays and hashes can be returned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace dorritia
{
    public class SType : SyntaxBase
    {
        protected STypes _type;
        [NonSerialized]
        protected SFunction _function;
        protected SystemObjectType _systemObjectType;
        protected SysMethod _systemMethod;
        /// <summary>
        /// Element type for an array or hash; null means unconstrained and is reported as
        /// RuntimeEvaluate by ForcedValueType.
        /// </summary>
        protected SType _forcedValueType;

        /// <summary>
        /// ToString indexes this by the numeric value of STypes, so its order has to follow the
        /// enum's declaration order.
        /// </summary>
        static string[] s_typeNames = { "Null", "RuntimeEvaluate", "bool", "int", "number", "string", "Regex", "Path", "function", "Array", "Hash", "SystemObject", "SystemFunction", "SystemFunctions" };
        /// <summary>
        /// Exact CLR type to kind table, filled once by the static constructor; generic types
        /// appear here only with the listed type arguments.
        /// </summary>
        static Dictionary<Type, STypes> s_types = new Dictionary<Type, STypes>();
        static SystemObjectType _stringSystemObjectType = null;
        static SystemObjectType _pathSystemObjectType = null;
        static SystemObjectType _arraySystemObjectType = null;
        static SystemObjectType _hashSystemObjectType = null;
        
        static SType()
        {
            // object, SValue and SVariable have no fixed kind and are decided at run time; every
            // CLR integer and floating type maps to Number, none to Integer.
            s_types[typeof(object)] = STypes.RuntimeEvaluate;
            s_types[typeof(void)] = STypes.Null;
            s_types[typeof(SByte)] = STypes.Number;
            s_types[typeof(Byte)] = STypes.Number;
            s_types[typeof(Int16)] = STypes.Number;
            s_types[typeof(UInt16)] = STypes.Number;
            s_types[typeof(Int32)] = STypes.Number;
            s_types[typeof(UInt32)] = STypes.Number;
            s_types[typeof(Int64)] = STypes.Number;
            s_types[typeof(UInt64)] = STypes.Number;
            s_types[typeof(Boolean)] = STypes.Bool;
            s_types[typeof(Single)] = STypes.Number;
            s_types[typeof(double)] = STypes.Number;
            s_types[typeof(string)] = STypes.String;
            s_types[typeof(Regex)] = STypes.Regex;
            s_types[typeof(SFile)] = STypes.Path;
            s_types[typeof(SFunction)] = STypes.Function;
            s_types[typeof(SystemObject)] = STypes.SystemObject;
            s_types[typeof(SystemObjectType)] = STypes.SystemObject;
            s_types[typeof(SysMethod)] = STypes.SystemFunction;
            s_types[typeof(SValue)] = STypes.RuntimeEvaluate;
            s_types[typeof(SVariable)] = STypes.RuntimeEvaluate;
            s_types[typeof(SValue[])] = STypes.Array;
            s_types[typeof(Object[])] = STypes.Array;
            s_types[typeof(string[])] = STypes.Array;
            s_types[typeof(List<SValue>)] = STypes.Array;
            s_types[typeof(Dictionary<SValue, SValue>)] = STypes.Hash;
            s_types[typeof(Dictionary<string, SValue>)] = STypes.Hash;
            s_types[typeof(Dictionary<string, Object>)] = STypes.Hash;
            s_types[typeof(Dictionary<Object, Object>)] = STypes.Hash;
            s_types[typeof(Dictionary<SysTypesWithName, SysMethod>)] = STypes.SystemFunctions;
        }

        /// <summary>
        /// Until this runs, the SystemObjectType getter returns null for the String, Path, Array
        /// and Hash kinds.
        /// </summary>
        internal static void RegisterSystemObjectTypes()
        {
            _stringSystemObjectType = SystemObjectManager.GetSystemObjectType("String");
            _pathSystemObjectType = SystemObjectManager.GetSystemObjectType("SFile");
            _arraySystemObjectType = SystemObjectManager.GetSystemObjectType("List`1");
            _hashSystemObjectType = SystemObjectManager.GetSystemObjectType("Dictionary`2");
        }

        /// <summary>
        /// Accepts either a Type or an instance. Checks run in order: exact table, registered
        /// system object type, any List&lt;T&gt;, any Dictionary&lt;K,V&gt;, any array, then SValue
        /// subclasses; anything else throws. Example: List&lt;int&gt; is not in the table, so
        /// unless the system object check claims it, it yields Array at the List`1 check, while
        /// int[] reaches the array check.
        /// </summary>
        internal static STypes GetTypes(Object v)
        {
            Type t = (v is Type) ? (Type)v : v.GetType();
            if (s_types.ContainsKey(t)) {
                return s_types[t];
            }
            if (SystemObjectManager.GetSystemObjectType(t) != null) {
                return STypes.SystemObject;
            }
            if (t.Name=="List`1" && typeof(List<>)==t.GetGenericTypeDefinition()) {
                return STypes.Array;
            }
            if (t.Name == "Dictionary`2" && typeof(Dictionary<,>) == t.GetGenericTypeDefinition()) {
                return STypes.Hash;
            }
            if (typeof(Array).IsAssignableFrom(t)) {
                return STypes.Array;
            }
            if (typeof(SValue).IsAssignableFrom(t)) {
                // An SValue subclass instance reports the type it carries, not its CLR type; the
                // subclass's Type itself, like SValue's, is decided at run time.
                return v is SValue ? ((SValue)v).Type.Type : STypes.RuntimeEvaluate;
            }
            throw new ArgumentException("Invalide value type '" + t.Name + "'!");
        }

        /// <summary>
        /// Unlike GetTypes, keeps the function, system object type or system method when the value
        /// is one; a Type such as typeof(SFunction) yields a Function type with no function.
        /// </summary>
        internal static SType GetType(Object v)
        {
            STypes t = GetTypes(v);
            if (t == STypes.Function) {
                if (v is SFunction) {
                    return new SType((SFunction)v);
                }
                return new SType(STypes.Function);
            }
            else if (t == STypes.SystemObject) {
                if (v is SystemObjectType) {
                    return new SType((SystemObjectType)v);
                }
                else if (v is SystemObject) {
                    return new SType((SystemObject)v);
                }
                else {
                    // Covers values or Types found by system object registration rather than by
                    // being SystemObject instances.
                    return new SType(SystemObjectManager.GetSystemObjectType(v is Type ? (Type)v : v.GetType()));
                }
            }
            else if (t == STypes.SystemFunction) {
                return new SType((SysMethod)v);
            }
            return new SType(t);
        }

        public SType(STypes type)
        {
            _type = type;
            _function = null;
        }

        internal SType(SFunction function)
        {
            _type = STypes.Function;
            _function = function;
        }

        internal SType(SystemObjectType systemObjectType)
        {
            _type = STypes.SystemObject;
            _systemObjectType = systemObjectType;
        }

        internal SType(SystemObject systemObject)
        {
            _type = STypes.SystemObject;
            _systemObjectType = systemObject.SystemObjectType;
        }

        internal SType(SysMethod systemMethod)
        {
            _type = STypes.SystemFunction;
            _systemMethod = systemMethod;
        }
        /// <summary>
        /// Copies the location through the base and every descriptor field; the element type
        /// reference is shared, not cloned.
        /// </summary>
        public SType(SType s) : base(s)
        {
            _type = s._type;
            _systemObjectType = s._systemObjectType;
            _systemMethod = s._systemMethod;
            _function = s._function;
            _forcedValueType = s._forcedValueType;
        }

        /// <summary>
        /// Sets only the kind and the element type; the kind is not checked.
        /// </summary>
        public SType(STypes arrOrHash, SType forcedValueType)
        {
            _type = arrOrHash;
            _forcedValueType = forcedValueType;
        }

        public STypes Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Strict mode compares kinds exactly, while loose mode also lets RuntimeEvaluate on either
        /// side match. Example: an Integer type tested loosely against RuntimeEvaluate gives true,
        /// strictly false.
        /// </summary>
        public bool IsTypes(STypes types, bool isStrict=true)
        {
            if (isStrict) return _type == types;
            return _type == types || _type == STypes.RuntimeEvaluate || types==STypes.RuntimeEvaluate;
        }

        /// <summary>
        /// This getter and the next return the carried function or method only while the kind still
        /// matches, since the Type setter can change the kind without clearing them.
        /// </summary>
        public SFunction Function
        {
            get
            {
                return (_type== STypes.Function) ? _function : null;
            }
        }
        public SysMethod SystemFunction
        {
            get
            {
                return (_type== STypes.SystemFunction) ? _systemMethod : null;
            }
        }
        /// <summary>
        /// The String, Path, Array and Hash kinds borrow the shared system object types loaded by
        /// RegisterSystemObjectTypes; other kinds give null.
        /// </summary>
        public SystemObjectType SystemObjectType
        {
            get
            {
                if (_type== STypes.SystemObject) {
                    return _systemObjectType;
                }
                if (_type == STypes.String) {
                    return _stringSystemObjectType;
                }
                if (_type == STypes.Path) {
                    return _pathSystemObjectType;
                }
                if (_type == STypes.Array) {
                    return _arraySystemObjectType;
                }
                if (_type == STypes.Hash) {
                    return _hashSystemObjectType;
                }
                return null;
            }
        }
        public SType ForcedValueType
        {
            get
            {
                // An unset element type yields a new RuntimeEvaluate instance on each call, so
                // changes to the returned object are not stored; the setter must be used.
                return (_forcedValueType==null) ? new SType(STypes.RuntimeEvaluate) : _forcedValueType;
            }
            set
            {
                _forcedValueType = value;
            }
        }

        /// <summary>
        /// Targets RuntimeEvaluate, Null and SystemObject accept every source; otherwise the source
        /// kind's row decides. Example: Regex to Bool is false, Path to Bool is true, Array to Hash
        /// is true but Hash to Array is false. Kinds with no row, such as Function, convert only to
        /// the same kind.
        /// </summary>
        internal bool CanConvertTo(SType toType)
        {
            STypes t = toType._type;
            if (t == STypes.RuntimeEvaluate || t == STypes.Null || t == STypes.SystemObject) {
                return true;
            }

            switch (_type) {
            case STypes.Bool:
                return true;
            case STypes.Integer:
            case STypes.Number:
                return (t == STypes.Bool || t == STypes.Number || t == STypes.Integer || t == STypes.String);
            case STypes.String:
                return (t == STypes.Bool || t == STypes.Number || t == STypes.Integer || t == STypes.String || t == STypes.Regex || t == STypes.Path);
            case STypes.Regex:
                return (t == STypes.Regex || t == STypes.Path || t == STypes.String);
            case STypes.Path:
                return (t == STypes.Bool || t == STypes.Path || t == STypes.String);
            case STypes.Array:
                return (t == STypes.Bool || t == STypes.Array || t == STypes.Hash);
            case STypes.Hash:
                return (t == STypes.Bool || t == STypes.Hash);

            case STypes.RuntimeEvaluate:
                return true;
            case STypes.SystemObject:
                // A SystemObject source defers to its system object type's own conversion rules.
                return _systemObjectType.CanConvertTo(toType);
            case STypes.SystemFunctions:
                return (t == STypes.SystemFunctions);
            case STypes.Null:
                return true;
            }
            return (_type == t);
        }

        /// <summary>
        /// Hashes only the kind and the function; Equals also compares system object types, but
        /// types that are equal still have the same kind and function and so hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_type ^ ((_function!=null) ? _function.GetHashCode() : 0);
        }

        public override bool Equals(object obj)
        {
            SType s = obj as SType;
            if (s == null) return false;

            // A Function or SystemObject type equals another only if this side carries a non-null
            // function or system object type equal to the other's. Element types and system
            // methods are ignored, so two Array types with different element types are equal.
            if (_type== STypes.Function) {
                if ((_function!=null && !_function.Equals(s._function)) || _function == null) return false;
            }
            else if (_type == STypes.SystemObject) {
                if ((_systemObjectType != null && !_systemObjectType.Equals(s._systemObjectType)) || _systemObjectType == null) return false;
            }
            return (_type == s._type);
        }

        public override string ToString()
        {
            // A carried function gives the enum name plus the function name, such as
            // Function:main; otherwise the name table is used, and a SystemObject kind prints its
            // system object type.
            if (_function == null) {
                if (_type== STypes.SystemObject) {
                    return _systemObjectType.ToString();
                }
                return s_typeNames[(int)_type];
            }
            return _type.ToString() + ":" + _function.Name;
        }
    }

    /// <summary>
    /// Pairs a type with a name; CreateVariable makes a variable named this way that uses this
    /// object as its type.
    /// </summary>
    public class STypeWithName : SType
    {
        protected string _name;

        public STypeWithName(string name,STypes type) : base(type)
        {
            _name = name;
        }

        public STypeWithName(SVariable v) : base(v.Type)
        {
            _name = v.Name;
        }

        public string Name { get { return _name; } set { _name = value; } }
        public SVariable CreateVariable(Script script)
        {
            return new SVariable(script,_name,this);
        }
    }
}
