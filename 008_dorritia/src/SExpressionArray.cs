namespace dorritia
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>The array expression.</summary>
	public class SExpressionArray : SExpressionBase
	{
		protected Script _script;
		protected SType _forcedValueType;
		protected List<SExpressionBase> _elements;
		//-------------------------------------------------------------------------------------------------------
		//	Constructor/Destructor
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Initialize a new instance.</summary>
		/// <param name="script">The parent attached script.</param>
		/// <param name="elements">The element expressions.</param>
		/// <param name="forcedValueType">The forced value type.</param>
		public SExpressionArray(Script script, List<SExpressionBase> elements, SType forcedValueType) : base(ExpressionType.Array)
		{
			_script	= script;
			_elements = elements;
			if (forcedValueType != null) {
				_forcedValueType = forcedValueType;
			}
			else {
				// Without a forced type the element type is left to run time, and CheckValid
				// accepts any elements.
				_forcedValueType = new SType(STypes.RuntimeEvaluate);
			}
			_valueType = new SType(STypes.Array, _forcedValueType);
		}

		//-------------------------------------------------------------------------------------------------------
		//	Method
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Check validations.</summary>
		/// <returns>The check result.</returns>
		public override bool CheckValid()
		{
			if (_forcedValueType.IsTypes(STypes.RuntimeEvaluate, true)) {
				return true;
			}
			bool ret = true;
			foreach (SExpressionBase e in _elements) {
				// Every element is checked, so all mismatches are reported, not only the first.
				if (!e.ValueType.CanConvertTo(_forcedValueType)) {
					_script.Notifies.OutError(e, "Invalid an array element type.");
					ret = false;
				}
			}
			return ret;
		}

		/// <summary>Get an expression result.</summary>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		/// <returns>The expression result.</returns>
		public override SValue GetResult(Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			// Elements are evaluated left to right into a fresh list on each evaluation. No
			// elements give an empty array.
			List<SValue> array = _elements.Select(element => element.GetResult(interpreter)).ToList();
			SValue ret = new SValue(interpreter.Script, array);
			// After evaluation the hint becomes the type of the built value.
			_valueType = ret.Type;	// array{t}
			return ret;
		}

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			return (int)_type * 12345 ^ _elements.Count ^ _forcedValueType.GetHashCode();
		}

		/// <summary>Determines whether the specified Object is equal to the current Object.</summary>
		/// <param name="obj">he Object to compare with the current Object.</param>
		/// <returns>true if the specified System.Object is equal to the current</returns>
		public override bool Equals(object obj)
		{
			SExpressionArray o = obj as SExpressionArray;
			if (o == null) {
				return false;
			}
			return _elements.SequenceEqual(o._elements) && _forcedValueType.Equals(o._forcedValueType);
		}
	}
}
