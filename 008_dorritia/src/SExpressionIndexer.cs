/*
 * Evaluates a subscript expression target[index] over arrays, strings, hashes and system objects,
 * for both reading and assignment. CheckValid picks an access kind from the static types of target
 * and index and stores it in _innerType. GetResult reruns that check after evaluating the target,
 * then dispatches on the stored kind, while SetResult dispatches on whatever kind the last check
 * stored. When the runtime value lacks the expected shape, each read branch jumps to the next in
 * the chain string, array, hash, system object, and the system object branch throws if nothing
 * matched.
 */
namespace dorritia
{
	using System.Collections.Generic;

	/// <summary>The indexer expression.</summary>
	public class SExpressionIndexer : SExpressionBase
	{
		protected enum InnerType
		{
			Hash,
			Array,
			String,
			SystemObject
		}

		protected Script _script;
		protected SExpressionBase _array;
		protected SExpressionBase _index;
		protected SystemObjectType _systemObjectType;

		/// <summary>
		/// Access kind chosen by CheckValid. Until a check runs it holds the enum default, Hash,
		/// which is what SetResult would use.
		/// </summary>
		protected InnerType _innerType;
		//-------------------------------------------------------------------------------------------------------
		//	Constructor/Destructor
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Initialize a new instance.</summary>
		/// <param name="script">Attached script.</param>
		/// <param name="array">The accessing target array/hash/object/string.</param>
		/// <param name="index">The index/key/argument.</param>
		public SExpressionIndexer(Script script, SExpressionBase array, SExpressionBase index) : base(ExpressionType.Indexer)
		{
			_script = script;
			_array = array;
			_index = index;
			// Cached only when the target's static type is a system object; otherwise it stays
			// null and CheckValid goes on to the array, string and hash tests.
			_systemObjectType = array.ValueType.IsTypes(STypes.SystemObject, true) ? array.ValueType.SystemObjectType : null;
		}

		//-------------------------------------------------------------------------------------------------------
		//	Method
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Check validations.</summary>
		/// <returns>The check result.</returns>
		public override bool CheckValid()
		{
			// Seeds the result type with the target's element type, so a hint exists even when
			// every test below fails.
			_valueType = _array.ValueType.ForcedValueType;	// for hinting.

			if (_systemObjectType != null) {
				// A null property name asks the system object type for its indexer whose parameter
				// matches the index's static type.
				SysProperty sp = _systemObjectType.GetProperty(null, _index.ValueType);
				if (sp != null) {
					_innerType = InnerType.SystemObject;
					_valueType = sp.Type.Type;
					return true;
				}
				_script.Notifies.OutError(this, "No indexer with an object '%s'.", _systemObjectType.Name);
				return false;
			}

			// Array[n] 
			if (_array.ValueType.CanConvertTo(new SType(STypes.Array)) && _index.ValueType.CanConvertTo(new SType(STypes.Number))) {
				// Array is tested before String, so a target whose type converts to both is
				// classed as an array here; at run time the String branch still falls back to
				// array access.
				_innerType = InnerType.Array;
				_valueType = _array.ValueType.ForcedValueType;
				return true;
			}

			// String[n]
			if (_array.ValueType.CanConvertTo(new SType(STypes.String)) && _index.ValueType.CanConvertTo(new SType(STypes.Number))) {
				_innerType = InnerType.String;
				// A character read through an index is returned as its numeric code.
				_valueType = new SType(STypes.Number);	// byte
				return true;
			}

			// Hash<Key><Element>[key].
			if (_array.ValueType.CanConvertTo(new SType(STypes.Hash))) {
				_innerType = InnerType.Hash;
				_valueType = _array.ValueType.ForcedValueType;
				return true;
			}

			_script.Notifies.OutError(this, "Invalid indexer with an object type %s.", _array.Type.ToString());
			return false;
		}

		/// <summary>Get an expression result.</summary>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		/// <returns>The expression result.</returns>
		public override SValue GetResult(Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			SValue arrayValue = _array.GetResult(interpreter);
			// Runs after the target is evaluated, so the classification can use a value type the
			// target expression recorded during its evaluation.
			CheckValid();
			SValue retValue;

			switch (_innerType)
			{
				case InnerType.String:
				{
					string jstr = arrayValue.String;
					if (jstr == null) {
						// The runtime value is not a string, so this retries it as an array. Each
						// branch jumps before evaluating the index, so the index is evaluated at
						// most once per read.
						goto case InnerType.Array;
					}
					SValue argValue = _index.GetResult(interpreter);
					if (argValue.Type.CanConvertTo(new SType(STypes.Number))) {
						try {
							// Example: target "abc" with index 1 yields 98, the code of 'b'. The
							// string indexer throws IndexOutOfRangeException for a bad position,
							// which is turned into a script error.
							retValue = new SValue(interpreter.Script, (int)jstr[(int)argValue.Integer]); // ASCII
						}
						catch (System.ArgumentOutOfRangeException) {
							throw new DebuggerException(this, "An index out of range.");
						}
						catch (System.IndexOutOfRangeException) {
							throw new DebuggerException(this, "An index out of range.");
						}
					}
					else {
						throw new DebuggerException(this, "An index type %s is invalid.", argValue.Type.ToString());
					}
					break;
				}
				case InnerType.Array:
				{
					List<SValue> jarray = arrayValue.Array;
					if (jarray == null) {
						goto case InnerType.Hash;
					}
					SValue argValue = _index.GetResult(interpreter);
					if (argValue.Type.CanConvertTo(new SType(STypes.Number))) {
						try {
							// The stored element instance itself is returned, not a new SValue. A
							// negative or too-large index makes the list throw
							// ArgumentOutOfRangeException.
							retValue = jarray[(int)argValue.Integer];
						}
						catch (System.ArgumentOutOfRangeException) {
							throw new DebuggerException(this, "An index out of range.");
						}
					}
					else {
						throw new DebuggerException(this, "An index type %s is invalid.", argValue.Type.ToString());
					}
					break;
				}
				case InnerType.Hash:
				{
					Dictionary<SValue, SValue> hash = arrayValue.Hash;
					if (hash == null) {
						goto case InnerType.SystemObject;
					}
					SValue argValue = _index.GetResult(interpreter);
					if (hash.ContainsKey(argValue)) {
						retValue = hash[argValue];
					}
					else {
						// A missing key reads as a null value instead of raising an error; the
						// lookup depends on SValue equality and hashing.
						retValue = new SValue(interpreter.Script);	// null.
					}
					break;
				}
				case InnerType.SystemObject:
				{
					SystemObject o = arrayValue.SystemObject;
					if (o != null) {
						retValue = o.GetValue(_script, null, _index.GetResult(interpreter));
					}
					else {
						throw new DebuggerException(this, "Invalid indexer with an object.");
					}
					break;
				}
				default:
					throw new DebuggerException(this, "Invalid indexer with an object type %s.", arrayValue.Type.ToString());
			}

			// Records the actual result type for later hinting, replacing the static guess made by
			// CheckValid.
			_valueType = retValue.Type;	// for hinting.			
			return retValue;
		}

		/// <summary>Set a new value to the variable.</summary>
		/// <param name="value">The new value.</param>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		public override void SetResult(SValue value, Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			// Does not rerun CheckValid, so it relies on the kind stored by an earlier CheckValid
			// or GetResult; the target is evaluated again here.
			switch (_innerType)
			{
				case InnerType.Array:
				{
					List<SValue> jarray = _array.GetResult(interpreter).Array;
					if (jarray == null) {
						goto case InnerType.Hash;
					}
					SValue index = _index.GetResult(interpreter);
					if (index.Type.CanConvertTo(new SType(STypes.Number))) {

						int i = (int)index.Integer;
						// Writing past the end grows the list. With two elements and index 4, null
						// values are appended at 2, 3 and 4, then the slot at 4 receives a copy of
						// the value.
						if (jarray.Count <= i) {
							for (int j=jarray.Count; j<i+1; ++j) {
								jarray.Add(new SValue(_script));
							}
							jarray[i].CopyFrom(value);
						}
						else {
							// Within range, the slot is replaced by the assigned SValue instance
							// itself.
							jarray[i] = value;
						}
					}
					else {
						throw new DebuggerException(this, "An index type %s is invalid.", index.Type.ToString());
					}
					break;
				}
				case InnerType.Hash:
				{
					Dictionary<SValue, SValue> hash = _array.GetResult(interpreter).Hash;
					if (hash != null) {
						SValue index = _index.GetResult(interpreter);
						if (hash.ContainsKey(index)) {
							// An existing entry is overwritten in place through CopyFrom, while a
							// new key stores the assigned instance.
							hash[index].CopyFrom(value);
						}
						else {
							hash[index] = value;
						}
					}
					else {
						throw new DebuggerException(this, "Invalid indexer with an object type %s.", _array.Type.ToString());
					}
					break;
				}
				case InnerType.SystemObject:
				{
					SystemObject o = _array.GetResult(interpreter).SystemObject;
					if (o != null) {
						// Passes a null name to the object's setter, with the value given before
						// the evaluated index.
						o.SetValue(_script, null, value, _index.GetResult(interpreter));
					}
					else {
						throw new DebuggerException(this, "Invalid indexer with an object type %s.", _array.Type.ToString());
					}
					break;
				}
				case InnerType.String:
					// Assignment through a string index makes no change.
					break;
			}
		}

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Combines the expression kind with the hashes of target and index, matching Equals,
			// which compares both.
			return (int)_type * 12345 ^ _array.GetHashCode() ^ _index.GetHashCode();
		}

		/// <summary>Determines whether the specified Object is equal to the current Object.</summary>
		/// <param name="obj">he Object to compare with the current Object.</param>
		/// <returns>true if the specified System.Object is equal to the current</returns>
		public override bool Equals(object obj)
		{
			SExpressionIndexer o = obj as SExpressionIndexer;
			if (o == null) {
				return false;
			}
			return _array.Equals(o._array) && _index.Equals(o._index);
		}
	}
}
