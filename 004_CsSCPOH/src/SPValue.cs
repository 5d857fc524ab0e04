/*
 * Defines a dynamically typed value tree for packet fields. PValue holds one value tagged with a
 * VType. Set maps the runtime type through the s_types table and copies foreign lists and
 * dictionaries into PVArray and PVHash, so nested content is PValue throughout. Typed getters
 * check the tag and throw InvalidCastException on a mismatch, and the implicit conversions go
 * through them. PVArray and PVHash wrap a List and a Dictionary, and their typed getters delegate
 * to each element's getters.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace CsSCPOH
{
	///-------------------------------------------------------------------------------------------------
	/// <summary>	Class for packet value.  </summary>
	///-------------------------------------------------------------------------------------------------

	public class PValue
	{
		//データタイプ
		public enum VType : System.Int32
		{
			/// <summary>
			/// Each member's numeric value is written as the type byte in serialized data, so
			/// reordering or inserting members changes the format: Null is 0 and Hash is 11.
			/// </summary>
			Null,
			Bool,
			Byte,
			Short,
			Int,
			Long,
			Float,
			Double,
			String,
			Bytes,
			Array,
			Hash,
		}

		/// <summary>
		/// _type and _value stay in step: _value's runtime type is one that s_types maps to _type,
		/// or _value is null for Null.
		/// </summary>
		protected VType _type = VType.Null;
		protected System.Object _value = null;

		//コンストラクタ
		public PValue()
		{
			//null
		}
		/// <summary>
		/// Goes through Set, so an unsupported type throws ArgumentException.
		/// </summary>
		public PValue(object v)
		{
			Set(v);
		}

		public VType Type
		{
			get { return _type; }
		}
		//ちょっと面倒くさいので暗黙の型変換を用意しましたが
		//isで型判別を行うと良いかもしれません
		public static implicit operator bool(PValue s)
		{
			// Each conversion calls the matching getter, so converting to the wrong type throws
			// InvalidCastException.
			return s.Bool;
		}
		public static implicit operator byte(PValue s)
		{
			return s.Byte;
		}
		/// <summary>
		/// The signed-byte and unsigned conversions reinterpret the stored bits without range
		/// checks: a Byte 0xFF becomes sbyte -1, and a Short -1 becomes UInt16 65535.
		/// </summary>
		public static implicit operator sbyte(PValue s)
		{
			return unchecked((sbyte)s.Byte);
		}
		public static implicit operator Int16(PValue s)
		{
			return s.Short;
		}
		public static implicit operator UInt16(PValue s)
		{
			return unchecked((UInt16)s.Short);
		}
		public static implicit operator Int32(PValue s)
		{
			return s.Int;
		}
		public static implicit operator UInt32(PValue s)
		{
			return unchecked((UInt32)s.Int);
		}
		public static implicit operator Int64(PValue s)
		{
			return s.Long;
		}
		public static implicit operator UInt64(PValue s)
		{
			return unchecked((UInt64)s.Long);
		}
		public static implicit operator float(PValue s)
		{
			return s.Float;
		}
		public static implicit operator double(PValue s)
		{
			return s.Double;
		}
		public static implicit operator string(PValue s)
		{
			return s.String;
		}
		public static implicit operator PVArray(PValue s)
		{
			return s.Array;
		}
		public static implicit operator PVHash(PValue s)
		{
			return s.Hash;
		}
		/// <summary>
		/// The lookup uses the exact runtime type, so derived types and types missing from s_types,
		/// such as UInt32 or char, throw ArgumentException.
		/// </summary>
		public void Set(System.Object v)
		{
			if (v == null) {
				_type = VType.Null;
				_value = null;
				return;
			}
			var type = v.GetType();
			if (s_types.ContainsKey(type)) {
				_type = s_types[type];
				switch (_type) {
				case VType.Bool:
				case VType.Byte:
				case VType.Short:
				case VType.Int:
				case VType.Long:
				case VType.Float:
				case VType.Double:
				case VType.String:
				case VType.Bytes:
					_value = v;
					break;
				case VType.Array:
					// A PVArray passed in is kept by reference, so later changes to it are seen
					// through this value.
					if (type == typeof(PVArray)) _value = v;
					else {
						// List<object>, Int32[] and String[] are copied element by element into a
						// new PVArray. Each element goes through Set, so nested lists and
						// dictionaries are converted too and a null element becomes Null.
						var items = (IEnumerable)v;
						var array = new CsSCPOH.PVArray();
						foreach (var item in items) array.Add(item);
						_value = array;
					}
					break;
				case VType.Hash:
					if (type == typeof(PVHash)) _value = v;
					else {
						// A Dictionary<string, object> is copied into a new PVHash with each value
						// wrapped the same way, so later changes to the source dictionary are not
						// seen.
						var items = (Dictionary<string, System.Object>)v;
						var hash = new CsSCPOH.PVHash();
						foreach (var item in items) hash.Add(item.Key, item.Value);
						_value = hash;
					}
					break;
				default:
					throw new System.ArgumentException("This type '" + type.FullName + "' is not supported.");
				}
			} else {
				throw new System.ArgumentException("This type '" + type.FullName + "' is not supported.");
			}
		}

		public bool Bool
		{
			get
			{
				// Value-type getters throw even for a Null value; only String, Bytes, Array and
				// Hash return null for Null.
				if (_type != VType.Bool)
					throw new InvalidCastException("No bool!");
				return (bool)_value;
			}
		}
		public byte Byte
		{
			get
			{
				if (_type != VType.Byte)
					throw new InvalidCastException("No byte!");
				return (byte)_value;
			}
		}
		public Int16 Short
		{
			get
			{
				if (_type != VType.Short)
					throw new InvalidCastException("No short!");
				return (Int16)_value;
			}
		}
		public Int32 Int
		{
			get
			{
				if (_type != VType.Int)
					throw new InvalidCastException("No int!");
				return (Int32)_value;
			}
		}
		public Int64 Long
		{
			get
			{
				if (_type != VType.Long)
					throw new InvalidCastException("No long!");
				return (Int64)_value;
			}
		}
		public float Float
		{
			get
			{
				if (_type != VType.Float)
					throw new InvalidCastException("No float!");
				return (float)_value;
			}
		}
		public double Double
		{
			get
			{
				if (_type != VType.Double)
					throw new InvalidCastException("No double!");
				return (double)_value;
			}
		}
		public String String
		{
			get
			{
				if (_type == VType.Null)
					return null;
				if (_type != VType.String)
					throw new InvalidCastException("No string!");
				return (String)_value;
			}
		}
		public byte[] Bytes
		{
			get
			{
				if (_type == VType.Null)
					return null;
				if (_type != VType.Bytes)
					throw new InvalidCastException("No bytes!");
				return (byte[])_value;
			}
		}
		public PVArray Array
		{
			get
			{
				if (_type == VType.Null)
					return null;
				if (_type != VType.Array)
					throw new InvalidCastException("No array!");
				return (PVArray)_value;
			}
		}
		public PVHash Hash
		{
			get
			{
				if (_type == VType.Null)
					return null;
				if (_type != VType.Hash)
					throw new InvalidCastException("No hash!");
				return (PVHash)_value;
			}
		}
		public object Value
		{
			get { return _value; }
		}

		/// <summary>
		/// Produces a readable form; nested arrays and hashes recurse through their own ToString.
		/// </summary>
		public override string ToString()
		{
			switch (_type) {
			case VType.Null:
				return "null";
			case VType.Bool:
				return ((bool)_value) ? "true" : "false";
			case VType.Byte:
				// A byte prints as two lowercase hex digits, e.g. 10 as 0a.
				return cssys.OldC.sprintf("%02x", (byte)_value);
			case VType.Short:
				return ((Int16)_value).ToString();
			case VType.Int:
				return ((Int32)_value).ToString();
			case VType.Long:
				return ((Int64)_value).ToString();
			case VType.Float:
				return ((float)_value).ToString();
			case VType.Double:
				return ((double)_value).ToString();
			case VType.String:
				return ((String)_value).ToString();
			case VType.Bytes:
				{
					var b = (byte[])_value;
					// At most 32 bytes are shown, so a 40-byte array prints 32 hex pairs followed
					// by ",...".
					var len = (b.Length > 32) ? 32 : b.Length;
					var sb = new StringBuilder();
					for (int i = 0; i < len; i++) {
						if (i > 0) sb.Append(", ");
						sb.Append(cssys.OldC.sprintf("%02x", b[i]));
					}
					if (b.Length > len) sb.Append(",...");
					return sb.ToString();
				}
			case VType.Array:
				return ((PVArray)_value).ToString();
			case VType.Hash:
				return ((PVHash)_value).ToString();
			default:
				throw new InvalidOperationException("Illegal type!");
			}
		}
		
		/// <summary>
		/// Exact-type table used by Set: besides null, only these fifteen runtime types can be
		/// stored.
		/// </summary>
		private static Dictionary<Type, VType> s_types = new Dictionary<Type, VType>(){
			{typeof(bool)	, VType.Bool},
			{typeof(Byte)	, VType.Byte},
			{typeof(Int16)	, VType.Short},
			{typeof(Int32)	, VType.Int},
			{typeof(Int64)	, VType.Long},
			{typeof(float)	, VType.Float},
			{typeof(double)	, VType.Double},
			{typeof(String)	, VType.String},
			{typeof(Byte[])	, VType.Bytes},
			{typeof(PVArray), VType.Array},
			{typeof(List<System.Object>), VType.Array},
			{typeof(Int32[]), VType.Array},
			{typeof(String[]), VType.Array},
			{typeof(PVHash)	, VType.Hash},
			{typeof(Dictionary<string, System.Object>), VType.Hash},
		};

	}

	/// <summary>
	/// Ordered list of PValue. Add and Insert with a PValue store it as is, while with any other
	/// object they wrap it through new PValue, so an unsupported type throws there. The index
	/// getters throw ArgumentOutOfRangeException for a bad index and InvalidCastException when the
	/// element holds another type.
	/// </summary>
	public class PVArray : IEnumerable<PValue>
	{
		protected List<PValue> _array = new List<PValue>();

		public PVArray()
		{
		}

		public void Add(PValue value)
		{
			_array.Add(value);
		}
		public void Add(object value)
		{
			_array.Add(new PValue(value));
		}
		public void Insert(int index, PValue value)
		{
			_array.Insert(index, value);
		}
		public void Insert(int index, object value)
		{
			_array.Insert(index, new PValue(value));
		}

		public Int32 Count
		{
			get { return _array.Count; }
		}

		public bool GetBool(int index)
		{
			return _array[index].Bool;
		}
		public Byte GetByte(int index)
		{
			return _array[index].Byte;
		}
		public Int16 GetShort(int index)
		{
			return _array[index].Short;
		}
		public Int32 GetInt(int index)
		{
			return _array[index].Int;
		}
		public Int64 GetLong(int index)
		{
			return _array[index].Long;
		}

		public float GetFloat(int index)
		{
			return _array[index].Float;
		}
		public double GetDouble(int index)
		{
			return _array[index].Double;
		}
		public String GetString(int index)
		{
			return _array[index].String;
		}
		public Byte[] GetBytes(int index)
		{
			return _array[index].Bytes;
		}
		public PVArray GetArray(int index)
		{
			return _array[index].Array;
		}
		public PVHash GetHash(int index)
		{
			return _array[index].Hash;
		}
		public PValue this[int index]
		{
			get { return _array[index]; }
		}

		public IEnumerator<PValue> GetEnumerator()
		{
			foreach (var v in _array) {
				yield return v;
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Prints the elements in index order, e.g. [ 1, abc ] for an Int 1 and a String abc.
		/// </summary>
		public override string ToString()
		{
			//見にくいです・・・
			var s = new StringBuilder("[ ");
			for (var i = 0; i < _array.Count; i++) {
				if (i > 0) s.Append(", ");
				s.Append(_array[i].ToString());
			}
			s.Append(" ]");
			return s.ToString();
		}
	}

	///-------------------------------------------------------------------------------------------------
	/// <summary>	Hash class for packet value.  </summary>
	///-------------------------------------------------------------------------------------------------
	public class PVHash : IEnumerable<KeyValuePair<string, PValue>>
	{
		public PVHash()
		{
		}
		/// <summary>
		/// String-keyed map of PValue. Add throws ArgumentException for a duplicate key and
		/// ArgumentNullException for a null key, and the getters and indexer throw
		/// KeyNotFoundException for a missing key.
		/// </summary>
		protected Dictionary<string, PValue> _hash = new Dictionary<string, PValue>();

		public void Add(string key, PValue value)
		{
			_hash.Add(key, value);
		}
		public void Add(string key, object value)
		{
			_hash.Add(key, new PValue(value));
		}

		public Int32 Count
		{
			get { return _hash.Count; }
		}

		public bool GetBool(string key)
		{
			return _hash[key].Bool;
		}
		public Byte GetByte(string key)
		{
			return _hash[key].Byte;
		}
		public Int16 GetShort(string key)
		{
			return _hash[key].Short;
		}
		public Int32 GetInt(string key)
		{
			return _hash[key].Int;
		}
		public Int64 GetLong(string key)
		{
			return _hash[key].Long;
		}

		public float GetFloat(string key)
		{
			return _hash[key].Float;
		}
		public double GetDouble(string key)
		{
			return _hash[key].Double;
		}
		public String GetString(string key)
		{
			return _hash[key].String;
		}
		public Byte[] GetBytes(string key)
		{
			return _hash[key].Bytes;
		}
		public PVArray GetArray(string key)
		{
			return _hash[key].Array;
		}
		public PVHash GetHash(string key)
		{
			return _hash[key].Hash;
		}
		public PValue this[string key]
		{
			get { return _hash[key]; }
		}

		//-------------------------------------------------------------------------------------------------
		///	<summary>ハッシュをイテレータで取得 </summary>
		//-------------------------------------------------------------------------------------------------
		public IEnumerator<KeyValuePair<string, PValue>> GetEnumerator()
		{
			// Yields entries in the dictionary's order, which is also the order WritePValue writes
			// hash entries.
			foreach (var v in _hash) {
				yield return v;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Example: a hash holding a = Int 1 prints { a : 1 }.
		/// </summary>
		public override string ToString()
		{
			var s = new StringBuilder("{ ");
			var first = true;
			foreach (var x in _hash) {
				if (!first) s.Append(", ");
				else first = false;
				s.Append(x.Key + " : " + x.Value.ToString());
			}
			s.Append(" }");
			return s.ToString();
		}
	}
}
