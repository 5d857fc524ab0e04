namespace dorritia
{
	/// <summary>The reference environment variable expression.</summary>
	public class SExpressionReferenceEnvironmentVariable : SExpressionBase
	{
		//-------------------------------------------------------------------------------------------------------
		//	Constructor/Destructor
		//-------------------------------------------------------------------------------------------------------

		protected string _id;

		/// <summary>Initialize a new instance.</summary>
		/// <param name="id">The id of environment variable.</param>
		public SExpressionReferenceEnvironmentVariable(string id) : base(ExpressionType.ReferenceEnvironmentVariable)
		{
			// The lookup happens on each evaluation, so a value set earlier by the script is seen.
			_id		= id;
			// The static type is always String, whatever the variable holds.
			_valueType = new SType(STypes.String);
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
			string value = interpreter.Script.SCopy.EnvironmentVariables[_id];
			return new SValue(interpreter.Script, value);
		}

		/// <summary>Set a new value to the variable.</summary>
		/// <param name="value">The new value.</param>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		public override void SetResult(SValue value, Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			// Stores the string form of the value, as SValue.String gives it.
			interpreter.Script.SCopy.EnvironmentVariables.Set(_id, value.String);
		}

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Nodes naming the same variable are equal. In .NET string.GetHashCode differs between
			// process runs, so this hash must not be persisted.
			return (int)_type * 12345 ^ _id.GetHashCode();
		}

		/// <summary>Determines whether the specified Object is equal to the current Object.</summary>
		/// <param name="obj">he Object to compare with the current Object.</param>
		/// <returns>true if the specified System.Object is equal to the current</returns>
		public override bool Equals(object obj)
		{
			SExpressionReferenceEnvironmentVariable o = obj as SExpressionReferenceEnvironmentVariable;
			if (o == null) {
				return false;
			}
			return _id.Equals(o._id);
		}
	}
}
