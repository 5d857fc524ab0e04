namespace dorritia
{
	/// <summary>The reference expression common super class.</summary>
	public class SExpressionReferenceValue : SExpressionBase
	{
		/// <summary>
		/// Literal node. Each evaluation returns a new SValue built from the stored value, and the
		/// stored value itself is never handed out.
		/// </summary>
		protected SValue _value;
		protected bool _isLambdaExpr;

		//-------------------------------------------------------------------------------------------------------
		//	Constructor/Destructor
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Initialize a new instance.</summary>
		/// <param name="value">The value.</param>
		/// <param name="isLambdaExpr">The lambda expression flag.</param>
		public SExpressionReferenceValue(SValue value, bool isLambdaExpr=false) : base(ExpressionType.ReferenceValue)
		{
			_value = value;
			_valueType = _value.Type;
			_isLambdaExpr = isLambdaExpr;
		}

		/// <summary>Get the value.</summary>
		public SValue Value
		{
			get { return _value; }
		}

		/// <summary>Get or set the static indication flag.</summary>
		public bool IsStatic
		{
			get;
			set;
		}

		//-------------------------------------------------------------------------------------------------------
		//	Locaton
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Location value.</summary>
		public override QUT.Gppg.LexLocation Location
		{
			get
			{
				return base.Location;
			}
			set
			{
				base.Location = value;
				// Sets the value's location only when it has none (StartLine below zero), so an
				// existing location is never overwritten.
				if (_value.Location.StartLine < 0) {
					_value.Location = value;
				}
			}
		}

		//-------------------------------------------------------------------------------------------------------
		//	Method
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Get an expression result.</summary>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		/// <returns>The expression result.</returns>
		public override SValue GetResult(Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			SType vty = _value.Type;
			SValue ret;

			// String literals are decoded by the interpreter on every evaluation, not once at
			// construction, so the result follows the interpreter state at that moment.
			if (vty.IsTypes(STypes.String, true)) {
				ret = new SValue(interpreter.Script, interpreter.DecodeStringValues(_value.String));
				_valueType = ret.Type;
				ret.IsStatic = IsStatic;
				return ret;
			}
			// A lambda used as a lambda expression carries a copy of the interpreter's current
			// lambda stacks, taken anew on each evaluation.
			if (_isLambdaExpr && vty.IsTypes(STypes.Function, true) && _value.Function.IsLambda) {
				return new SValue(interpreter.Script, _value){
					LambdaStacks = interpreter.CopyLambdaStacks(),
					IsStatic = IsStatic,
				};
			}

			ret = new SValue(interpreter.Script, Value);
			_valueType = ret.Type;
			ret.IsStatic = IsStatic;
			return ret;
		}

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			return (int)_type * 12345 ^ _value.GetHashCode();
		}

		/// <summary>Determines whether the specified Object is equal to the current Object.</summary>
		/// <param name="obj">he Object to compare with the current Object.</param>
		/// <returns>true if the specified System.Object is equal to the current</returns>
		public override bool Equals(object obj)
		{
			// Equality and the hash rest on the stored value only. IsStatic and the lambda flag
			// take no part.
			SExpressionReferenceValue o = obj as SExpressionReferenceValue;
			if (o == null) {
				return false;
			}
			return _value.Equals(o._value);
		}
	}
}
