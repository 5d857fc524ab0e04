/*
 * Represents one runtime value of the script language as a type tag plus a normalized payload. The
 * Value setter turns CLR numbers into double, lists and arrays into List<SValue>, dictionaries
 * into Dictionary<SValue, SValue> and other objects into SystemObject wrappers. Typed getters such
 * as Bool, Number, String and Array read the payload back, converting between kinds and mostly
 * returning a default instead of throwing on a mismatch. The static Operator method evaluates
 * script operators over an array of operand SValues, choosing behavior by operand type, and either
 * returns a new SValue or writes into values[0] for compound forms. Interpolated strings keep
 * literal parts in _value and parsed expressions in _expressions, which are evaluated again each
 * time the text is read.
 */
using System;
using System.Text;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using cssys;

namespace dorritia
{
    /// <summary>
    /// Extends SyntaxBase, so every value carries a Location; CopyFrom and the copy constructor
    /// move that location along with the payload.
    /// </summary>
    public class SValue : SyntaxBase
    {
        /// <summary>
        /// Marks an interpolation part. In the string[] passed to SetInterpolationString, a part
        /// that begins with this character holds expression source after it, and parsing replaces
        /// each such part with the one-character string below.
        /// </summary>
        public const char InterpolationStringSeparator = '\u2235';
        /// <summary>
        /// The same separator as a string. GetInterpolationString compares parts against it with
        /// ==, so after parsing, a part equal to it is always an expression slot and never literal
        /// text.
        /// </summary>
        public const string InterpolationStringSeparatorString = "\u2235";

        /// <summary>
        /// Owning script. It is used to wrap nested elements, to build SFile and SystemObject
        /// conversions, to reach the interpreter for errors and to evaluate interpolation
        /// expressions.
        /// </summary>
        protected Script _script;
        protected object _value;
        /// <summary>
        /// A new value starts as Null with a null payload, so every typed getter returns its empty
        /// default until something is assigned.
        /// </summary>
        protected SType _type = new SType(STypes.Null);
        /// <summary>
        /// Parsed expressions of an interpolation string, one per separator slot in _value. It is
        /// null for every other value, which is how String and StringValue tell plain strings from
        /// interpolated ones.
        /// </summary>
        protected SExpressionBase[] _expressions;
        /// <summary>
        /// Stacks captured with a function value and handed to CallScriptFunction; they only matter
        /// while _type is Function.
        /// </summary>
        protected Stack<SStack> _lambdaStacks;

        /// <summary>
        /// Leaves the type tag as Null and the payload as null.
        /// </summary>
        public SValue(Script script)
        {
            _script = script;
        }

        /// <summary>
        /// Goes through the Value setter, so v is normalized and its type inferred; for example, an
        /// int 5 ends up stored as the double 5.0.
        /// </summary>
        public SValue(Script script, object v)
        {
            _script = script;
            Value = v;
        }

        /// <summary>
        /// Sets only the type tag. The payload stays null, so getters such as Array or Hash return
        /// null until a value is assigned.
        /// </summary>
        public SValue(Script script, SType type)
        {
            _script = script;
            _type = type;
        }

        /// <summary>
        /// Passes s to the SyntaxBase constructor, then CopyFrom takes its type and payload; an
        /// array or hash payload ends up shared with s, not duplicated.
        /// </summary>
        public SValue(Script script, SValue s)
            : base(s)
        {
            _script = script;
            CopyFrom(s);
        }

        public bool IsStatic { get; set; }
        /// <summary>
        /// Setting Type changes only the tag and does not convert the payload, so the tag must
        /// agree with what _value holds or the getters' casts fail.
        /// </summary>
        public SType Type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// The getter returns the raw payload. The setter infers the type with SType.GetType and
        /// converts the object into this class's stored form for that type.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                // Assigning through Value always drops any interpolation expressions and the
                // _lambdaStacks of a function. Code that needs those must restore them after the
                // assignment, as CastTo does.
                _expressions = null;
                _lambdaStacks = null;
                // Null clears only the payload and _type keeps its previous tag, so a Number set
                // to null still reports Number while its getters return their null defaults (0,
                // false, empty string).
                if (value == null)
                {
                    _value = null;
                    return;
                }
                _type = SType.GetType(value);
                switch (_type.Type)
                {
                    case STypes.Number:
                        // Every CLR numeric kind is widened to double so the Number getter can
                        // cast _value directly. For example, (byte)200 and (long)200 both store
                        // 200.0, and a 64-bit integer above 2^53 loses precision.
                        switch (SystemObjectManager.GetNType(value.GetType()))
                        {
                            case NType.Char: _value = (double)(char)value; break;
                            case NType.Int8: _value = (double)(sbyte)value; break;
                            case NType.UInt8: _value = (double)(byte)value; break;
                            case NType.Int16: _value = (double)(short)value; break;
                            case NType.UInt16: _value = (double)(ushort)value; break;
                            case NType.Int32: _value = (double)(int)value; break;
                            case NType.UInt32: _value = (double)(uint)value; break;
                            case NType.Int64: _value = (double)(long)value; break;
                            case NType.UInt64: _value = (double)(ulong)value; break;
                            case NType.Float: _value = (double)(float)value; break;
                            case NType.Double: _value = value; break;
                        }
                        break;
                    case STypes.Array:
                        // The object's runtime type picks the conversion, and only exact type
                        // matches count, so a subclass of List<SValue> falls through to the
                        // general IEnumerable branch.
                        Type rType = value is Type ? (Type)value : value.GetType();
                        if (rType.Equals(typeof(List<SValue>)))
                        {
                            // An existing List<SValue> is stored as it is, so the caller and this
                            // value share the same list.
                            _value = value;
                        }
                        else if (rType.Equals(typeof(List<object>)))
                        {
                            // Each element is wrapped through the Value setter, so nested lists
                            // and dictionaries are converted recursively.
                            List<SValue> list = new List<SValue>();
                            foreach (object o in (List<object>)value)
                            {
                                list.Add(new SValue(_script, o));
                            }
                            _value = list;
                        }
                        else if (rType.Equals(typeof(List<string>)))
                        {
                            List<SValue> list = new List<SValue>();
                            foreach (string s in (List<string>)value)
                            {
                                list.Add(new SValue(_script, s));
                            }
                            _value = list;
                        }
                        else if (rType.Equals(typeof(SValue[])))
                        {
                            // SValue elements are copied into a new list without wrapping, so the
                            // element objects themselves are shared.
                            List<SValue> list = new List<SValue>();
                            foreach (SValue o in (SValue[])value)
                            {
                                list.Add(o);
                            }
                            _value = list;
                        }
                        else if (rType.Equals(typeof(object[])))
                        {
                            List<SValue> list = new List<SValue>();
                            foreach (object o in (object[])value)
                            {
                                list.Add(new SValue(_script, o));
                            }
                            _value = list;
                        }
                        else if (rType.Equals(typeof(string[])))
                        {
                            List<SValue> list = new List<SValue>();
                            foreach (string s in (string[])value)
                            {
                                list.Add(new SValue(_script, s));
                            }
                            _value = list;
                        }
                        else
                        {
                            // Any other enumerable is walked element by element; an int[] {1, 2}
                            // becomes two values holding 1.0 and 2.0. A non-enumerable object
                            // raises a DebuggerException at the interpreter's last syntax.
                            List<SValue> list = new List<SValue>();
                            if (value is System.Collections.IEnumerable)
                            {
                                foreach (object o in (System.Collections.IEnumerable)value)
                                {
                                    list.Add(new SValue(_script, o));
                                }
                            }
                            else
                            {
                                throw new DebuggerException(_script.Interpreter.LastSyntax, "A type '%s' can not be converted to array.", value.GetType().FullName);
                            }
                            _value = list;
                        }
                        break;
                    case STypes.Hash:
                        Type hType = value is Type ? (Type)value : value.GetType();
                        if (hType.Equals(typeof(Dictionary<SValue, SValue>)))
                        {
                            // A Dictionary<SValue, SValue> is stored by reference, not copied.
                            _value = value;
                        }
                        else if (hType.Equals(typeof(Dictionary<string, SValue>)))
                        {
                            // String keys are wrapped as String values and the SValue values are
                            // kept as they are. The indexer is used, so a later key equal to an
                            // earlier one overwrites it.
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>();
                            foreach (KeyValuePair<string, SValue> kv in (Dictionary<string, SValue>)value)
                            {
                                hash[new SValue(_script, kv.Key)] = kv.Value;
                            }
                            _value = hash;
                        }
                        else if (hType.Equals(typeof(Dictionary<string, object>)))
                        {
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>();
                            foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>)value)
                            {
                                hash[new SValue(_script, kv.Key)] = new SValue(_script, kv.Value);
                            }
                            _value = hash;
                        }
                        else if (hType.Equals(typeof(Dictionary<string, string>)))
                        {
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>();
                            foreach (KeyValuePair<string, string> kv in (Dictionary<string, string>)value)
                            {
                                hash[new SValue(_script, kv.Key)] = new SValue(_script, kv.Value);
                            }
                            _value = hash;
                        }
                        else if (hType.Equals(typeof(Dictionary<object, object>)))
                        {
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>();
                            foreach (KeyValuePair<object, object> kv in (Dictionary<object, object>)value)
                            {
                                hash[new SValue(_script, kv.Key)] = new SValue(_script, kv.Value);
                            }
                            _value = hash;
                        }
                        else
                        {
                            // Any other enumerable is read by reflection through each element's
                            // Key and Value properties, which fits KeyValuePair and
                            // DictionaryEntry items. Add throws ArgumentException when two keys
                            // convert to equal SValues, and an element without those properties
                            // fails at the GetValue call.
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>();
                            if (value is System.Collections.IEnumerable)
                            {
                                foreach (object o in (System.Collections.IEnumerable)value)
                                {
                                    Type t = o.GetType();
                                    PropertyInfo kp = t.GetProperty("Key");
                                    PropertyInfo vp = t.GetProperty("Value");
                                    hash.Add(new SValue(_script, kp.GetValue(o, null)), new SValue(_script, vp.GetValue(o, null)));
                                }
                            }
                            else
                            {
                                throw new DebuggerException(_script.Interpreter.LastSyntax, "A type '%s' can not be converted to hash.", value.GetType().FullName);
                            }
                            _value = hash;
                        }
                        break;
                    case STypes.RuntimeEvaluate:
                        // The value is itself an SValue, and its type, value and _lambdaStacks
                        // replace this one's.
                        CopyFrom((SValue)value);
                        break;
                    case STypes.SystemObject:
                        // An existing SystemObject is kept, a SystemObjectType is rejected with
                        // ArgumentException, and any other object is wrapped by
                        // SystemObjectManager.GetSystemObject.
                        if (value is SystemObject)
                        {
                            _value = value;
                        }
                        else if (value is SystemObjectType)
                        {
                            throw new ArgumentException("Invalide value type '" + value.GetType().SpaceName() + "'!");
                        }
                        else
                        {
                            _value = SystemObjectManager.GetSystemObject(value);
                        }
                        break;
                    default:
                        // Every kind not listed above stores the object unchanged.
                        _value = value;
                        break;
                }
            }
        }

        internal bool SetInterpolationString(string[] parts)
        {
            // Stores the raw parts and tags the value as String. The parts array is kept and
            // rewritten in place by ParseInterpolationString, and the result is false when an
            // embedded expression fails to parse.
            _type = new SType(STypes.String);
            _value = parts;
            return ParseInterpolationString();
        }

        public bool CopyFromCanConvert(SValue v)
        {
            // When the types do not convert, nothing is copied and this value keeps its old type
            // and payload.
            if (!v.CanConvertTo(this))
            {
                return false;
            }
            CopyFrom(v);
            return true;
        }

        public void CopyFrom(SValue v)
        {
            // Clears interpolation and function state first, so nothing from the old value
            // survives the copy.
            _expressions = null;
            _lambdaStacks = null;
            // The SType object itself is shared with v, not cloned.
            _type = v._type;
            // The source location is taken only while this value has none yet (negative start
            // line), so a value that already has a location keeps it.
            if (Location.StartLine < 0)
            {
                Location = v.Location;
            }
            // A null payload copies as null whatever the type, leaving the copied type tag in
            // place.
            if (v._value != null)
            {
                switch (_type.Type)
                {
                    // A function is copied together with its _lambdaStacks, because CallFunction
                    // needs those stacks to run it.
                    case STypes.Function: _lambdaStacks = v._lambdaStacks; _value = v._value; break;
                    // An interpolated string is evaluated now and copied as plain text. Later
                    // changes to the values its expressions read therefore do not change the copy.
                    case STypes.String: if (v._expressions != null) { _value = v.String; } else { _value = v._value; } break;
                    case STypes.Bool:
                    case STypes.Number:
                    case STypes.Regex:
                    case STypes.Array:
                    case STypes.Hash:
                    case STypes.SystemObject:
                    case STypes.SystemFunction:
                    // These payloads are shared by reference. After CopyFrom, an array or hash
                    // changed in place (as PlusEqual and MinusEqual do) shows the change through
                    // both values.
                    case STypes.SystemFunctions: _value = v._value; break;
                    // A path is cloned, so the two values never share one SFile.
                    case STypes.Path: _value = ((SFile)v._value).Clone(); break;
                    case STypes.Null: _value = null; break;
                    // Remaining kinds read v.Value, which returns the raw payload.
                    default: _value = v.Value; break;
                }
            }
            else
            {
                _value = null;
            }
        }

        /// <summary>
        /// Copies only the raw value. Type, expressions and _lambdaStacks stay as they were.
        /// </summary>
        public void SetValueFrom(SVariable s)
        {
            _value = s._value;
        }

        /// <summary>
        /// Delegates to SType.CanConvertTo on the two type tags; the payloads are not inspected.
        /// </summary>
        public bool CanConvertTo(SValue toValue)
        {
            return _type.CanConvertTo(toValue._type);
        }

        /// <summary>
        /// Only script functions can be called, and their _lambdaStacks go with the call. Any other
        /// kind throws InvalidOperationException.
        /// </summary>
        public SValue CallFunction(Interpreter interpreter, SValue[] args, SValue thisValue)
        {
            if (_type.IsTypes(STypes.Function))
            {
                return Function.CallScriptFunction(interpreter, args, thisValue, _lambdaStacks);
            }
            throw new InvalidOperationException("This value is not a function, and a function call is failure.");
        }

        /// <summary>
        /// Readable for any value. Setting it is allowed only while the value is tagged Function,
        /// and otherwise throws InvalidOperationException.
        /// </summary>
        internal Stack<SStack> LambdaStacks
        {
            get { return _lambdaStacks; }
            set
            {
                if (_type.Type != STypes.Function)
                {
                    throw new InvalidOperationException("The RambdaStacks property should not be set type '" + _type.Type.ToString() + "'.");
                }
                _lambdaStacks = value;
            }
        }

        /// <summary>
        /// Truthiness used by Not, CAnd, COr, Ternary and FalseCombine. A null payload is false,
        /// numbers are true unless 0, arrays and hashes are true when non-empty, and kinds without
        /// a case, such as Function or Regex, are true.
        /// </summary>
        public bool Bool
        {
            get
            {
                if (_value == null)
                {
                    return false;
                }
                switch (_type.Type)
                {
                    case STypes.Bool: return (bool)_value;
                    case STypes.Number: return (double)_value != 0;
                    // Text is false when empty or when it parses as zero, and true otherwise. ""
                    // is false, "0" and "0.0" are false, "2" is true, and "abc" fails to parse and
                    // is true. A path is judged by its text the same way.
                    case STypes.String:
                    case STypes.Path:
                        string svalue = this.String;
                        if (svalue.Length == 0) return false;
                        try
                        {
                            return double.Parse(svalue) != 0;
                        }
                        catch (FormatException) { return true; }
                    case STypes.Array: return ((List<SValue>)_value).Count > 0;
                    case STypes.Hash: return ((Dictionary<SValue, SValue>)_value).Count > 0;
                    // A system object converts itself to a Bool value through its own ConvertTo,
                    // and the answer is read from that result.
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Bool)).Bool;
                    default: return true;
                }
            }
        }

        /// <summary>
        /// Whole-number view used by the bitwise and shift operators. A null payload or a kind
        /// without a case gives 0, and true gives 1.
        /// </summary>
        public long Integer
        {
            get
            {
                if (_value == null)
                {
                    return 0;
                }
                switch (_type.Type)
                {
                    case STypes.Bool: return (bool)_value ? 1 : 0;
                    // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3. Casting
                    // NaN or a double outside the long range gives an unspecified result in C#.
                    case STypes.Number: return (long)(double)_value;
                    // Text must parse as a whole number: "42" gives 42, while "3.5" or "abc" throw
                    // FormatException and give 0. A number too large for long throws
                    // OverflowException, which is not caught here.
                    case STypes.String:
                        try
                        {
                            return long.Parse(this.String);
                        }
                        catch (FormatException) { return 0; }
                    // A path is parsed from its Path text, not from its ToString form.
                    case STypes.Path:
                        try
                        {
                            return long.Parse(((SFile)_value).Path);
                        }
                        catch (FormatException) { return 0; }
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Number)).Integer;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// Floating view used by arithmetic and comparisons. A null payload gives 0 and true gives
        /// 1, while kinds without a case, such as arrays, give NaN, so 5 + [1] with a Number on the
        /// left yields NaN.
        /// </summary>
        public double Number
        {
            get
            {
                if (_value == null)
                {
                    return 0;
                }
                switch (_type.Type)
                {
                    case STypes.Bool: return ((bool)_value) ? 1 : 0;
                    case STypes.Number: return (double)_value;
                    // Text that does not parse gives 0, so "abc" counts as 0 in arithmetic.
                    // double.Parse follows the current culture, so the accepted decimal separator
                    // depends on it.
                    case STypes.String:
                        try
                        {
                            return double.Parse(this.String);
                        }
                        catch (FormatException) { return 0; }
                    case STypes.Path:
                        try
                        {
                            return double.Parse(((SFile)_value).Path);
                        }
                        catch (FormatException) { return 0; }
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Number)).Number;
                    default: return double.NaN;
                }
            }
        }

        /// <summary>
        /// Text view used by concatenation, comparison and interpolation. A null payload gives an
        /// empty string, and kinds without a case here (array, hash, function) give null rather
        /// than the StringValue rendering.
        /// </summary>
        public string String
        {
            get
            {
                if (_value == null)
                {
                    return string.Empty;
                }
                switch (_type.Type)
                {
                    // Booleans render as lowercase "true" or "false".
                    case STypes.Bool: return ((bool)_value).ToString().ToLower();
                    // Doubles use their default ToString, so 3.0 prints as "3" and 0.5 as "0.5",
                    // with a culture-dependent separator.
                    case STypes.Number: return ((double)_value).ToString();
                    case STypes.String:
                        // A plain string is returned as stored. An interpolated one is rebuilt on
                        // every read, evaluating its expressions again.
                        if (_expressions == null)
                        {
                            return (string)_value;
                        }
                        return GetInterpolationString();
                    case STypes.Path: return ((SFile)_value).ToString();
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.String)).String;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Text is compiled into a new Regex with default options on every read. A bad pattern
        /// becomes a DebuggerException that carries the pattern.
        /// </summary>
        public Regex Regex
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.Regex:
                        return (Regex)_value;
                    case STypes.String:
                        string pattern = this.String;
                        try
                        {
                            return new Regex(pattern);
                        }
                        catch (RegexParseException)
                        {
                            throw new DebuggerException(_script.Interpreter.LastSyntax, "The reqular expression format '%s' is illegal.", pattern);
                        }
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Regex)).Regex;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Text becomes a new SFile on each read, so changes to that SFile do not reach this value.
        /// A stored Path is returned itself, not cloned.
        /// </summary>
        public SFile Path
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.Path: return (SFile)_value;
                    case STypes.String: return new SFile(_script, this.String);
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Path)).Path;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Only Function values, or system objects that convert to a function, yield an SFunction;
        /// every other kind gives null.
        /// </summary>
        public SFunction Function
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.Function: return (SFunction)_value;
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Function)).Function;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Strings, paths, arrays and hashes are wrapped as system objects through
        /// SystemObjectManager. Numbers, booleans and other kinds give null.
        /// </summary>
        public SystemObject SystemObject
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.SystemObject: return (SystemObject)_value;
                    case STypes.String: return SystemObjectManager.GetSystemObject((string)_value);
                    case STypes.Path: return SystemObjectManager.GetSystemObject((SFile)_value);
                    case STypes.Array: return SystemObjectManager.GetSystemObject((List<SValue>)_value);
                    case STypes.Hash: return SystemObjectManager.GetSystemObject((Dictionary<SValue, SValue>)_value);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Returns the stored SysMethod or asks a system object to convert itself; other kinds give
        /// null.
        /// </summary>
        public SysMethod SystemFunction
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.SystemFunction)).SystemFunction;
                    case STypes.SystemFunction: return (SysMethod)_value;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// No conversion happens here; only a value already tagged SystemFunctions returns its
        /// method table.
        /// </summary>
        public Dictionary<SysTypesWithName, SysMethod> SystemFunctions
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                if (_type.IsTypes(STypes.SystemFunctions))
                {
                    return (Dictionary<SysTypesWithName, SysMethod>)_value;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that modifies it changes this value. A
        /// system object is converted through ConvertTo.
        /// </summary>
        public List<SValue> Array
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.Array: return (List<SValue>)_value;
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Array)).Array;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by the caller are changes to this
        /// value. A system object is converted through ConvertTo.
        /// </summary>
        public Dictionary<SValue, SValue> Hash
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                switch (_type.Type)
                {
                    case STypes.Hash: return (Dictionary<SValue, SValue>)_value;
                    case STypes.SystemObject: return ((SystemObject)_value).ConvertTo(_script, new SType(STypes.Hash)).Hash;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Evaluates one operator: values[0] is the left or only operand, values[1] the right, and
        /// values[2] the false branch of Ternary. The left operand's type picks the behavior,
        /// except for In and Match, which switch on the right. Plain operators return a new SValue,
        /// while compound and increment forms write into values[0] and return it. When no case
        /// fits, control leaves the switch and the method returns null.
        /// </summary>
        internal static SValue Operator(Script script, ExpressionType type, SValue[] values)
        {
            // Operators
            switch (type)
            {
                // Assign copies through CopyFrom, so arrays and hashes end up shared between the
                // two values while paths are cloned.
                case ExpressionType.Assign:
                    values[0].CopyFrom(values[1]);
                    return values[0];
                case ExpressionType.Plus:
                    // Plus follows the left type: 1 + "2" gives the Number 3, while "1" + 2 gives
                    // the String "12".
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number + values[1].Number);
                        case STypes.String:
                            return new SValue(script, values[0].String + values[1].String);
                        case STypes.Path:
                            return new SValue(script, SFile.Combine(script, values[0].Path, values[1].Path));
                        case STypes.Array:
                            // Array plus copies the left list (elements shared) and then appends,
                            // so [1] + [2, 3] gives [1, 2, 3] and [1] + 2 gives [1, 2]. The left
                            // array itself is not changed.
                            List<SValue> alist = new List<SValue>(values[0].Array);
                            if (values[1].Type.IsTypes(STypes.Array))
                            {
                                alist.AddRange(values[1].Array);
                            }
                            else
                            {
                                alist.Add(values[1]);
                            }
                            return new SValue(script, alist);
                        case STypes.Hash:
                            // Hash plus copies the left hash and lets the right side's keys
                            // overwrite it, so {a:1} + {a:2, b:3} gives {a:2, b:3}. The right
                            // operand must have a hash view, because the foreach reads it
                            // directly.
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>(values[0].Hash);
                            foreach (KeyValuePair<SValue, SValue> kv in values[1].Hash)
                            {
                                hash[kv.Key] = kv.Value;
                            }
                            return new SValue(script, hash);
                        case STypes.SystemObject:
                            // A system object dispatches to a static method named after the
                            // operator symbol on its SystemObjectType.
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "+", values[0], values[1]);
                    }
                    break;
                case ExpressionType.PlusEqual:
                    // For compound assignment, numbers, strings and paths are replaced through the
                    // Value setter, which also drops interpolation expressions and function
                    // stacks. Arrays and hashes are changed in place, so every value sharing that
                    // list or dictionary sees the change.
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number + values[1].Number;
                            return values[0];
                        case STypes.String:
                            values[0].Value = values[0].String + values[1].String;
                            return values[0];
                        case STypes.Path:
                            values[0].Value = SFile.Combine(script, values[0].Path, values[1].Path);
                            return values[0];
                        case STypes.Array:
                            List<SValue> alist = values[0].Array;
                            if (values[1].Type.IsTypes(STypes.Array))
                            {
                                alist.AddRange(values[1].Array);
                            }
                            else
                            {
                                alist.Add(values[1]);
                            }
                            return values[0];
                        case STypes.Hash:
                            Dictionary<SValue, SValue> hash = values[0].Hash;
                            foreach (KeyValuePair<SValue, SValue> kv in values[1].Hash)
                            {
                                hash[kv.Key] = kv.Value;
                            }
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "+", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.Minus:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number - values[1].Number);
                        case STypes.String:
                            // String minus hands both texts to StringEx.Remove; a right operand of
                            // any type is read through its String view.
                            return new SValue(script, StringEx.Remove(values[0].String, values[1].String));
                        case STypes.Array:
                            // Array minus removes one occurrence per right-hand element, matched
                            // through SValue.Equals. [1, 1, 2] - 1 gives [1, 2], and [1, 2, 3] -
                            // [1, 3] gives [2].
                            List<SValue> alist = new List<SValue>(values[0].Array);
                            if (values[1].Type.IsTypes(STypes.Array))
                            {
                                foreach (SValue v in values[1].Array)
                                {
                                    alist.Remove(v);
                                }
                            }
                            else
                            {
                                alist.Remove(values[1]);
                            }
                            return new SValue(script, alist);
                        case STypes.Hash:
                            // Hash minus deletes keys: an array operand lists keys, a hash operand
                            // supplies its keys and its values are ignored, and any other value
                            // counts as a single key. Missing keys are ignored.
                            Dictionary<SValue, SValue> hash = new Dictionary<SValue, SValue>(values[0].Hash);
                            switch (values[1].Type.Type)
                            {
                                case STypes.Array:
                                    foreach (SValue v in values[1].Array)
                                    {
                                        hash.Remove(v);
                                    }
                                    break;
                                case STypes.Hash:
                                    foreach (KeyValuePair<SValue, SValue> v in values[1].Hash)
                                    {
                                        hash.Remove(v.Key);
                                    }
                                    break;
                                default:
                                    hash.Remove(values[1]);
                                    break;
                            }
                            return new SValue(script, hash);
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "-", values[0], values[1]);
                    }
                    break;
                case ExpressionType.MinusEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number - values[1].Number;
                            return values[0];
                        case STypes.String:
                            values[0].Value = StringEx.Remove(values[0].String, values[1].String);
                            return values[0];
                        case STypes.Array:
                            List<SValue> alist = values[0].Array;
                            if (values[1].Type.IsTypes(STypes.Array))
                            {
                                foreach (SValue v in values[1].Array)
                                {
                                    alist.Remove(v);
                                }
                            }
                            else
                            {
                                alist.Remove(values[1]);
                            }
                            return values[0];
                        case STypes.Hash:
                            Dictionary<SValue, SValue> hash = values[0].Hash;
                            switch (values[1].Type.Type)
                            {
                                case STypes.Array:
                                    foreach (SValue v in values[1].Array)
                                    {
                                        hash.Remove(v);
                                    }
                                    break;
                                case STypes.Hash:
                                    foreach (KeyValuePair<SValue, SValue> v in values[1].Hash)
                                    {
                                        hash.Remove(v.Key);
                                    }
                                    break;
                                default:
                                    hash.Remove(values[1]);
                                    break;
                            }
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "-", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.Mul:
                    // Multiplication, division and modulo have no array or hash form, so those
                    // operands fall through to the null result.
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number * values[1].Number);
                        case STypes.String:
                            // A String left operand is read as a number and the product is
                            // returned as text: "3" * "4" gives "12", and "x" * 2 gives "0".
                            return new SValue(script, (values[0].Number * values[1].Number).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "*", values[0], values[1]);
                    }
                    break;
                case ExpressionType.MulEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number * values[1].Number;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Number * values[1].Number).ToString();
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "*", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.Div:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // Doubles do not throw on division by zero: 1 / 0 gives Infinity and 0
                            // / 0 gives NaN.
                            return new SValue(script, values[0].Number / values[1].Number);
                        case STypes.String:
                            return new SValue(script, (values[0].Number / values[1].Number).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "/", values[0], values[1]);
                    }
                    break;
                case ExpressionType.DivEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number / values[1].Number;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Number / values[1].Number).ToString();
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "/", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.Mod:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // The % operator keeps the sign of the left operand and accepts
                            // fractions: -7 % 3 gives -1 and 5.5 % 2 gives 1.5.
                            return new SValue(script, (values[0].Number % values[1].Number));
                        case STypes.String:
                            return new SValue(script, (values[0].Number % values[1].Number).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "%", values[0], values[1]);
                    }
                    break;
                case ExpressionType.ModEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number % values[1].Number;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Number % values[1].Number).ToString();
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "%", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.And:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // Bitwise operators work on the truncated Integer view, so 6.9 & 3 is
                            // computed as 6 & 3 and gives 2.
                            return new SValue(script, values[0].Integer & values[1].Integer);
                        case STypes.String:
                            return new SValue(script, (values[0].Integer & values[1].Integer).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "&", values[0], values[1]);
                    }
                    break;
                case ExpressionType.AndEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Integer & values[1].Integer;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Integer & values[1].Integer).ToString();
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "&", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.Or:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Integer | values[1].Integer);
                        case STypes.String:
                            return new SValue(script, (values[0].Integer | values[1].Integer).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "|", values[0], values[1]);
                    }
                    break;
                case ExpressionType.OrEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Integer | values[1].Integer;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Integer | values[1].Integer).ToString();
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "|", values[0], values[1]);
                            return values[0];
                    }
                    break;
                case ExpressionType.Xor:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Integer ^ values[1].Integer);
                        case STypes.String:
                            return new SValue(script, (values[0].Integer ^ values[1].Integer).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "^", values[0], values[1]);
                    }
                    break;
                case ExpressionType.XorEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Integer ^ values[1].Integer;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Integer ^ values[1].Integer).ToString();
                            return values[0];
                        case STypes.SystemObject:
                            values[0].Value = values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "^", values[0], values[1]);
                            return values[0];
                    }
                    break;
                // Shifts have no system object form, so such operands fall through to the null
                // result.
                case ExpressionType.ShiftL:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // The shift count is cast to int, and C# uses only its low six bits
                            // for a long shift. So 1 << 65 gives 2, and a count of -1 is masked to
                            // 63.
                            return new SValue(script, values[0].Integer << (int)values[1].Integer);
                        case STypes.String:
                            return new SValue(script, (values[0].Integer << (int)values[1].Integer).ToString());
                    }
                    break;
                case ExpressionType.ShiftLEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Integer << (int)values[1].Integer;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Integer << (int)values[1].Integer).ToString();
                            return values[0];
                    }
                    break;
                case ExpressionType.ShiftR:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Integer >> (int)values[1].Integer);
                        case STypes.String:
                            return new SValue(script, (values[0].Integer >> (int)values[1].Integer).ToString());
                    }
                    break;
                case ExpressionType.ShiftREqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Integer >> (int)values[1].Integer;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Integer >> (int)values[1].Integer).ToString();
                            return values[0];
                    }
                    break;
                case ExpressionType.CAnd:
                    // CAnd and COr combine the Bool views of the two operands already present in
                    // values, and the result is always a new Bool value, never one of the
                    // operands.
                    return new SValue(script, (values[0].Bool && values[1].Bool));
                case ExpressionType.COr:
                    return new SValue(script, (values[0].Bool || values[1].Bool));
                case ExpressionType.Not:
                    // Not lets a system object supply a "!" method; every other kind negates its
                    // Bool view.
                    if (values[0].Type.Type == STypes.SystemObject)
                    {
                        return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "!", values[0]);
                    }
                    return new SValue(script, (!values[0].Bool));
                case ExpressionType.BitsNot:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // ~ works on the Integer view, so ~5 gives -6.
                            return new SValue(script, ~values[0].Integer);
                        case STypes.String:
                            return new SValue(script, (~values[0].Integer).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "~", values[0]);
                    }
                    break;
                case ExpressionType.Equal:
                    // Equality follows the left type and reads the right operand through the
                    // matching view. Thus 1 == "1" is true, and 0 == "abc" is true too because
                    // that text reads as 0.
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number == values[1].Number);
                        case STypes.String:
                            return new SValue(script, values[0].String.Equals(values[1].String));
                        case STypes.Function:
                            return new SValue(script, values[0].Function.Equals(values[1].Function));
                        case STypes.Regex:
                            return new SValue(script, values[0].Regex.Equals(values[1].Regex));
                        case STypes.Path:
                            return new SValue(script, values[0].Path.Equals(values[1].Path));
                        case STypes.Array:
                            // Arrays compare element by element in order through SValue.Equals,
                            // and a right operand with no array view gives false instead of
                            // throwing.
                            return new SValue(script, values[1].Array != null && values[0].Array.SequenceEqual(values[1].Array));
                        case STypes.Hash:
                            // Hashes compare their key/value pairs pairwise in enumeration order,
                            // and a right operand with no hash view gives false.
                            return new SValue(script, values[1].Hash != null && values[0].Hash.SequenceEqual(values[1].Hash));
                        case STypes.SystemObject:
                            // A system object decides equality through its own "equals" method,
                            // whose result is returned directly.
                            return values[0].SystemObject.CallMethod(script, "equals", values[1]);
                        case STypes.Null:
                            // For a Null-typed left operand the raw payloads are compared by
                            // reference, so null == null is true and null == 1 is false.
                            return new SValue(script, values[0].Value == values[1].Value);
                    }
                    break;
                case ExpressionType.NotEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // NotEqual mirrors Equal case by case, including the null checks on
                            // arrays and hashes.
                            return new SValue(script, !(values[0].Number == values[1].Number));
                        case STypes.String:
                            return new SValue(script, !values[0].String.Equals(values[1].String));
                        case STypes.Function:
                            return new SValue(script, !values[0].Function.Equals(values[1].Function));
                        case STypes.Regex:
                            return new SValue(script, !values[0].Regex.Equals(values[1].Regex));
                        case STypes.Path:
                            return new SValue(script, !values[0].Path.Equals(values[1].Path));
                        case STypes.Array:
                            return new SValue(script, values[1].Array == null || !values[0].Array.SequenceEqual(values[1].Array));
                        case STypes.Hash:
                            return new SValue(script, values[1].Hash == null || !values[0].Hash.SequenceEqual(values[1].Hash));
                        case STypes.SystemObject:
                            // For system objects, the "equals" result is negated through its Bool
                            // view.
                            return new SValue(script, !values[0].SystemObject.CallMethod(script, "equals", values[1]).Bool);
                        case STypes.Null:
                            return new SValue(script, values[0].Value != values[1].Value);
                    }
                    break;
                case ExpressionType.Great:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number > values[1].Number);
                        case STypes.String:
                            return new SValue(script, values[0].String.CompareTo(values[1].String) > 0);
                        case STypes.Path:
                            return new SValue(script, values[0].Path > values[1].Path);
                        case STypes.SystemObject:
                            // A system object whose type has a static compare method taking two
                            // values of that type is ordered by the sign of compare's result; for
                            // example, a result of -1 makes the test false. Otherwise a static
                            // method named after the operator symbol is called.
                            SystemObjectType sysType = values[0].Type.SystemObjectType;
                            SType[] argTypes = new SType[] { new SType(sysType), new SType(sysType) };
                            if (sysType.GetMethodWithParameters("compare", argTypes) != null)
                            {
                                SValue[] svalues = new SValue[] { values[0], values[1] };
                                return new SValue(script, (sysType.CallStaticMethod(script, "compare", svalues).Integer > 0));
                            }
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, ">", values[0], values[1]);
                    }
                    break;
                case ExpressionType.GreatEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number >= values[1].Number);
                        case STypes.String:
                            return new SValue(script, values[0].String.CompareTo(values[1].String) >= 0);
                        case STypes.Path:
                            return new SValue(script, values[0].Path >= values[1].Path);
                        case STypes.SystemObject:
                            SystemObjectType sysType = values[0].Type.SystemObjectType;
                            SType[] argTypes = new SType[] { new SType(sysType), new SType(sysType) };
                            if (sysType.GetMethodWithParameters("compare", argTypes) != null)
                            {
                                SValue[] svalues = new SValue[] { values[0], values[1] };
                                return new SValue(script, (sysType.CallStaticMethod(script, "compare", svalues).Integer >= 0));
                            }
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, ">=", values[0], values[1]);
                    }
                    break;
                // Less and LessEqual follow the same pattern as Great, testing the compare result
                // against zero in the matching direction.
                case ExpressionType.Less:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, values[0].Number < values[1].Number);
                        case STypes.String:
                            return new SValue(script, values[0].String.CompareTo(values[1].String) < 0);
                        case STypes.Path:
                            return new SValue(script, values[0].Path < values[1].Path);
                        case STypes.SystemObject:
                            SystemObjectType sysType = values[0].Type.SystemObjectType;
                            SType[] argTypes = new SType[] { new SType(sysType), new SType(sysType) };
                            if (sysType.GetMethodWithParameters("compare", argTypes) != null)
                            {
                                SValue[] svalues = new SValue[] { values[0], values[1] };
                                return new SValue(script, (sysType.CallStaticMethod(script, "compare", svalues).Integer < 0));
                            }
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "<", values[0], values[1]);
                    }
                    break;
                case ExpressionType.LessEqual:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, (values[0].Number <= values[1].Number));
                        case STypes.String:
                            return new SValue(script, (values[0].String.CompareTo(values[1].String) <= 0));
                        case STypes.Path:
                            return new SValue(script, values[0].Path <= values[1].Path);
                        case STypes.SystemObject:
                            SystemObjectType sysType = values[0].Type.SystemObjectType;
                            SType[] argTypes = new SType[] { new SType(sysType), new SType(sysType) };
                            if (sysType.GetMethodWithParameters("compare", argTypes) != null)
                            {
                                SValue[] svalues = new SValue[] { values[0], values[1] };
                                return new SValue(script, (sysType.CallStaticMethod(script, "compare", svalues).Integer <= 0));
                            }
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "<=", values[0], values[1]);
                    }
                    break;
                case ExpressionType.Ternary:
                    // Only the chosen branch has been evaluated. Its raw value is wrapped in a new
                    // SValue, and an array or hash inside it is shared, not copied.
                    return new SValue(script, (values[0].Bool ? values[1].Value : values[2].Value));
                case ExpressionType.FalseCombine:
                    // FalseCombine yields the left payload when it is truthy and the right one
                    // otherwise, so 0 with "x" gives "x" and 5 with "x" gives 5.
                    return new SValue(script, (values[0].Bool ? values[0].Value : values[1].Value));
                case ExpressionType.In:
                    // In tests membership in the right operand. A string checks for a substring
                    // ("ell" in "hello" is true), and an array or hash is searched by InOperation,
                    // a hash through its values rather than its keys. A regex searches the left
                    // text and stores the match in script.CurrentMatch.
                    switch (values[1].Type.Type)
                    {
                        case STypes.String:
                            return new SValue(script, values[1].String.IndexOf(values[0].String) >= 0);
                        case STypes.Array:
                            List<SValue> list = values[1].Array;
                            return new SValue(script, InOperation(script, values[0], list));
                        case STypes.Hash:
                            Dictionary<SValue, SValue> hash = values[1].Hash;
                            var valuesValue = hash.Select(v => v.Value).ToList();
                            return new SValue(script, InOperation(script, values[0], valuesValue));
                        case STypes.Regex:
                            Regex regex = values[1].Regex;
                            script.CurrentMatch = regex.Match(values[0].String);
                            return new SValue(script, script.CurrentMatch.Success);
                    }
                    break;
                case ExpressionType.Match:
                    if (values[1].Type.Type == STypes.Regex)
                    {
                        string value = values[0].String;
                        Regex regex = values[1].Regex;
                        script.CurrentMatch = regex.Match(value);
                        // Match requires the first match to cover the whole text: a+ against "aab"
                        // finds "aa" at index 0 with length 2, not 3, so the result is false.
                        // CurrentMatch is set either way.
                        return new SValue(script, script.CurrentMatch.Success && script.CurrentMatch.Index == 0 && script.CurrentMatch.Length == value.Length);
                    }
                    break;
                case ExpressionType.PrefixMinus:
                    // A String operand is negated numerically and returned as text, so -"5" gives
                    // "-5".
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            return new SValue(script, -values[0].Number);
                        case STypes.String:
                            return new SValue(script, (-values[0].Number).ToString());
                        case STypes.SystemObject:
                            return values[0].SystemObject.SystemObjectType.CallStaticMethod(script, "-unary", values[0]);
                    }
                    break;
                case ExpressionType.PrefixPlus2:
                    // Prefix increment and decrement keep the kind: a Number stays a Number, and
                    // the String "5" becomes the String "6".
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number + 1;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Number + 1).ToString();
                            return values[0];
                    }
                    break;
                case ExpressionType.PrefixMinus2:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            values[0].Value = values[0].Number - 1;
                            return values[0];
                        case STypes.String:
                            values[0].Value = (values[0].Number - 1).ToString();
                            return values[0];
                    }
                    break;
                case ExpressionType.PostfixPlus2:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            // Postfix forms return the old value and store the new one as a double
                            // through the Value setter. For a String the returned copy is text, so
                            // s = "5" then s++ returns "5" and leaves s holding the double 6.
                            double dd = values[0].Number;
                            values[0].Value = dd + 1;
                            return new SValue(script, dd);
                        case STypes.String:
                            double dd2 = values[0].Number;
                            values[0].Value = dd2 + 1;
                            return new SValue(script, dd2.ToString());
                    }
                    break;
                case ExpressionType.PostfixMinus2:
                    switch (values[0].Type.Type)
                    {
                        case STypes.Number:
                            double d3 = values[0].Number;
                            values[0].Value = d3 - 1;
                            return new SValue(script, d3);
                        case STypes.String:
                            double d4 = values[0].Number;
                            values[0].Value = d4 - 1;
                            return new SValue(script, d4.ToString());
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Searches values for value, recursing into nested arrays and into hash values. Strings
        /// match by substring, regexes by a successful search of the value's text (which updates
        /// script.CurrentMatch), and other kinds by SValue.Equals. It returns at the first hit, so
        /// "b" in ["abc", 2] is true.
        /// </summary>
        private static bool InOperation(Script script, SValue value, List<SValue> values)
        {
            foreach (SValue v in values)
            {
                switch (v.Type.Type)
                {
                    case STypes.String:
                        if (v.String.IndexOf(value.String) >= 0)
                        {
                            return true;
                        }
                        break;
                    case STypes.Array:
                        List<SValue> vList = v.Array;
                        if (InOperation(script, value, vList))
                        {
                            return true;
                        }
                        break;
                    case STypes.Hash:
                        Dictionary<SValue, SValue> hash = v.Hash;
                        var valuesValue = hash.Select(m => m.Value).ToList();
                        if (InOperation(script, value, valuesValue))
                        {
                            return true;
                        }
                        break;
                    case STypes.Regex:
                        Regex regex = v.Regex;
                        script.CurrentMatch = regex.Match(value.String);
                        if (script.CurrentMatch.Success)
                        {
                            return true;
                        }
                        break;
                    default:
                        // Equals requires equal type tags, so a Number element 1 does not match a
                        // String "1" being searched for, even though == would treat them alike.
                        if (v.Equals(value))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new value from the typed getter for the requested kind, so the cast follows
        /// that getter's rules: "abc" cast to Number gives 0, and an array cast to String gives a
        /// null value. This value is not changed.
        /// </summary>
        public SValue CastTo(Script script, SType type)
        {
            Stack<SStack> stacks = null;
            object c;
            switch (type.Type)
            {
                case STypes.Bool: c = this.Bool; break;
                // Integer reads the truncated long, for example 3 from 3.7, and that long then
                // passes through the Value setter.
                case STypes.Integer: c = this.Integer; break;
                case STypes.Number: c = this.Number; break;
                case STypes.String: c = this.String; break;
                case STypes.Path: c = this.Path; break;
                case STypes.Array:
                    c = Array;
                    if (c == null)//coprocess is allow runtime evaluate.
                    {
                        c = Interpreter.ConvertCoprocessToArray(_script, this, null, null);
                    }
                    break;
                case STypes.Hash: c = this.Hash; break;
                case STypes.Function: c = this.Function; stacks = this._lambdaStacks; break;
                case STypes.Regex: c = this.Regex; break;
                case STypes.SystemFunction: c = this.SystemFunction; break;
                case STypes.SystemFunctions: c = this.SystemFunctions; break;
                case STypes.SystemObject: c = this.SystemObject; break;
                case STypes.Null:
                // Null and RuntimeEvaluate keep the raw payload and any function stacks as they
                // are.
                case STypes.RuntimeEvaluate: c = this.Value; stacks = this._lambdaStacks; break;
                default:
                    throw new DebuggerException(this, "A type %s can not cast a type %s.", _type.ToString(), type.ToString());
            }
            // The object initializer runs after the constructor, whose Value setter clears
            // _lambdaStacks. Only this order lets a cast function keep its stacks.
            return new SValue(script, c) { _lambdaStacks = stacks };
        }

        /// <summary>
        /// Splits the parts into literal text and expression slots. A part starting with the
        /// separator loses that character, its source is collected in order, and the part is
        /// replaced by the bare separator string. For parts ["Hi ", sep + "name", "!"] the array
        /// becomes ["Hi ", sep, "!"] with the single expression "name".
        /// </summary>
        protected bool ParseInterpolationString()
        {
            string[] strs = (string[])_value;
            List<string> exprs = new List<string>();
            for (int i = 0; i < strs.Length; i++)
            {
                string str = strs[i];
                if (str.StartsWith(InterpolationStringSeparator))
                {
                    exprs.Add(str.Substring(1));
                    strs[i] = InterpolationStringSeparatorString;
                }
            }
            // Each expression is parsed in its own Script created from _script. A positive
            // ParseInner result stops the loop and returns false, leaving the remaining slots
            // null.
            _expressions = new SExpressionBase[exprs.Count];
            for (int i = 0; i < _expressions.Length; i++)
            {
                Script script = new Script(_script);
                script.SetScriptCodeInner(exprs[i]);
                if (script.ParseInner() > 0)
                {
                    return false;
                }
                _expressions[i] = script.ResultExpression;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the text by walking the parts in order and taking the next parsed expression at
        /// each separator slot, so expressions are evaluated left to right on every call. If any
        /// expression yields null, the whole result is null rather than partial text.
        /// </summary>
        protected string GetInterpolationString()
        {
            if (_expressions != null)
            {
                string[] strs = (string[])_value;
                int exprNum = 0;
                StringBuilder sb = new StringBuilder();
                foreach (string str in strs)
                {
                    if (str == InterpolationStringSeparatorString)
                    {
                        SValue v = _expressions[exprNum].GetResult(_script.Interpreter);
                        if (v == null)
                        {
                            return null;
                        }
                        // The result is inserted through its String view, so a Number 3
                        // contributes "3" and a null payload contributes nothing.
                        sb.Append(v.String);
                        exprNum++;
                    }
                    else
                    {
                        sb.Append(str);
                    }
                }
                return sb.ToString();
            }
            throw new InvalidOperationException("This value is not interpolation string.");
        }

        /// <summary>
        /// Combines the type's hash with the payload's hash. Because numbers are always stored as
        /// double, an int 1 and a long 1 used as keys hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _type.GetHashCode() ^ (_value != null ? _value.GetHashCode() : 0);
        }

        /// <summary>
        /// Equality used by hash keys, List.Remove and InOperation. The type tags must match, two
        /// null payloads are equal, and arrays and hashes compare element-wise in order. Everything
        /// else uses the payload's own Equals, so 1.0 equals 1.0 while two separate Regex objects
        /// with the same pattern do not.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SValue v))
            {
                return false;
            }
            if (!_type.Equals(v._type))
            {
                return false;
            }
            if (_value == null && v._value == null)
            {
                return true;
            }
            if (_value == null || v._value == null)
            {
                return false;
            }
            if (_type.IsTypes(STypes.Hash))
            {
                return ((Dictionary<SValue, SValue>)_value).SequenceEqual((Dictionary<SValue, SValue>)v._value);
            }
            else if (_type.IsTypes(STypes.Array))
            {
                return ((List<SValue>)_value).SequenceEqual((List<SValue>)v._value);
            }
            return _value.Equals(v._value);
        }

        /// <summary>
        /// Display form returned by ToString. Unlike String, it renders arrays, hashes, functions
        /// and null: a null payload prints "(null)", [1, "a"] prints "[1, a]" without quotes, and a
        /// hash prints as {k:v, ...}.
        /// </summary>
        public string StringValue
        {
            get
            {
                string rstr = "";
                if (_value != null)
                {
                    switch (_type.Type)
                    {
                        case STypes.Bool: rstr = ((bool)_value) ? "true" : "false"; break;
                        case STypes.Number:
                        case STypes.Regex:
                        case STypes.Path:
                        case STypes.SystemObject:
                        // These kinds use the payload's own ToString, so a system object or system
                        // function prints whatever those classes define.
                        case STypes.SystemFunction: rstr = _value.ToString(); break;
                        case STypes.String: rstr = _expressions == null ? (string)_value : GetInterpolationString(); break;
                        // A function prints as its name followed by "()".
                        case STypes.Function: rstr = Function.Name + "()"; break;
                        case STypes.Array:
                            List<SValue> array = Array;
                            StringBuilder sb = new StringBuilder();
                            bool first = true;
                            sb.Append("[");
                            foreach (SValue v in array)
                            {
                                if (first)
                                {
                                    first = false;
                                }
                                else
                                {
                                    sb.Append(", ");
                                }
                                // Elements render through ToString, so nested arrays and hashes
                                // are expanded recursively.
                                sb.Append(v.ToString());
                            }
                            sb.Append("]");
                            rstr = sb.ToString();
                            break;
                        case STypes.Hash:
                            Dictionary<SValue, SValue> hash = Hash;
                            StringBuilder hb = new StringBuilder();
                            bool hf = true;
                            hb.Append("{");
                            foreach (var h in hash)
                            {
                                if (hf)
                                {
                                    hf = false;
                                }
                                else
                                {
                                    hb.Append(", ");
                                }
                                hb.Append(h.Key.ToString() + ":" + h.Value.ToString());
                            }
                            hb.Append("}");
                            rstr = hb.ToString();
                            break;
                        case STypes.Null: rstr = "(null)"; break;
                    }
                }
                else
                {
                    rstr = "(null)";
                }
                return rstr;
            }
        }

        /// <summary>
        /// Returns StringValue, so formatting an SValue as a string uses the display form, not the
        /// String view.
        /// </summary>
        public override string ToString()
        {
            return StringValue;
        }
    }
}
