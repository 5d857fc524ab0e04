namespace dorritia
{
	/// <summary>The reference variable expression.</summary>
	public class SExpressionReferenceVariable : SExpressionBase
	{
		/// <summary>
		/// Dol0 must stay last: values at or above it stand for $0, $1, ... by offset, so Dol0 + 2
		/// reads match group 2.
		/// </summary>
		public enum SpecialVariable
		{
			None,
			This,
			Base,
			Dol,
			DolAll,
			DolCount,
			DolIndexer,
			Dol0
		}

		protected Script _script;
		protected SVariable _variable;
		protected SpecialVariable _special;
		protected SExpressionBase _expr;
		protected bool _isGlobalAccess;
		protected bool _toArray;

		//-------------------------------------------------------------------------------------------------------
		//	Constructor/Destructor
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Initialize a new instance.</summary>
		/// <param name="variable">The variable object.</param>
		/// <param name="isGlobalAccess">The global reference flag.</param>
		public SExpressionReferenceVariable(SVariable variable, bool isGlobalAccess) : base(ExpressionType.ReferenceVariable)
		{
			_script			= null;
			_variable		= variable;
			_valueType		= _variable.Type;
			_isGlobalAccess	= isGlobalAccess;
		}

		/// <summary>Initialize a new instance.</summary>
		/// <param name="script">The Attached script.</param>
		/// <param name="specialVariable">the special variable.</param>
		public SExpressionReferenceVariable(Script script, SpecialVariable specialVariable) : base(ExpressionType.ReferenceVariable)
		{
			_script = script;
			_variable = null;
			_special = specialVariable;
			// None and DolIndexer fall to the default branch and are rejected here. DolIndexer has
			// its own constructor.
			switch (specialVariable) {
			case SpecialVariable.This:
			case SpecialVariable.Base:
				_valueType = new SType(STypes.Hash);
				break;
			case SpecialVariable.Dol:
				// Starts as Null. CheckValid replaces it with the switch expression type once the
				// enclosing switch is known.
				_valueType = new SType(STypes.Null);
				break;
			case SpecialVariable.DolAll:
				_valueType = new SType(SystemObjectManager.GetSystemObjectType(typeof(System.Text.RegularExpressions.Match)));
				break;
			case SpecialVariable.DolCount:
				_valueType = new SType(STypes.Number);
				break;
			default:
				if (specialVariable >= SpecialVariable.Dol0) {
					_valueType = new SType(SystemObjectManager.GetSystemObjectType(typeof(System.Text.RegularExpressions.Group)));
				}
				else {
					throw new System.ArgumentException("Invalid special variable type.");
				}
				break;
			}
		}

		/// <summary>Initialize a new instance.</summary>
		/// <param name="script">The Attached script.</param>
		/// <param name="dolIndex">the expression of $[n].</param>
		public SExpressionReferenceVariable(Script script, SExpressionBase dolIndex) : base(ExpressionType.ReferenceVariable)
		{
			_script = script;
			_variable = null;
			_expr = dolIndex;
			_special = SpecialVariable.DolIndexer;
			_valueType = new SType(SystemObjectManager.GetSystemObjectType(typeof(System.Text.RegularExpressions.Group)));
		}

		/// <summary>Initialize a new instance(For coproccess @[expression]/'@[code string]').</summary>
		/// <param name="script">The Attached script.</param>
		/// <param name="expr">The expression result.</param>
		/// <param name="toArray">The to array flag.</param>
		public SExpressionReferenceVariable(Script script, SExpressionBase expr, bool toArray) : base(ExpressionType.ReferenceVariable)
		{
			_script = script;
			_variable = null;
			_expr = expr;
			_toArray = toArray;
			_valueType = new SType(STypes.Array);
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
				if (_variable != null && _variable.Location.StartLine < 0) {
					_variable.Location = value;
				}
			}
		}

		//-------------------------------------------------------------------------------------------------------
		//	Accessor
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Get the raw variable.</summary>
		/// <returns>The value.</returns>
		public SVariable RawVariable
		{
			get { return _variable; }
		}

		/// <summary>Get the value.</summary>
		/// <returns>The value.</returns>
		public SVariable Value
		{
			// Resolves to the variable that actually holds the value, while RawVariable gives it
			// as declared.
			get { return _variable != null ? _variable.ActualVariable : null; }
		}

		/// <summary>Is global access.</summary>
		public bool IsGlobalAccess
		{
			get
			{
				return _isGlobalAccess;
			}
		}

		//-------------------------------------------------------------------------------------------------------
		//	Method
		//-------------------------------------------------------------------------------------------------------

		/// <summary>Check validations recursively.</summary>
		/// <returns>The check result.</returns>
		public override bool CheckValid()
		{
			if (_variable == null && !_toArray) {
				switch (_special)
				{
					case SpecialVariable.This:
					{
						// Only 'this' is checked here. 'base' outside a function passes this check
						// and throws at run time.
						if (_script.CurrentFunction == null) {
							// You can not access a variable 'this' out of a function.
							_script.Notifies.OutError(this, "Be sure that a variable 'this' can not be accessed from out of a function.");
							return false;
						}
						break;
					}
					case SpecialVariable.Dol:
					{
						SStatementBase st = _script.CurrentStatement;
						// $ is valid only inside a case, where the current statement is a switch
						// and the current block's parent statement is also a switch.
						if (!_script.IsInCase || st == null) {
							// $ variable error.
							_script.Notifies.OutError(this, "Invalid $ reference.");
							return false;
						}
						else if (st.Type == StatementType.Switch) {
							SStatementBase stParent = _script.CurrentBlock.ParentStatement;
							if (stParent != null && stParent.Type == StatementType.Switch) {
								SSwitchStatement sw = (SSwitchStatement)st;
								_valueType = sw.Expr.ValueType;	// for hinting
							}
							else {
								// $ variable error.
								_script.Notifies.OutError(this, "Invalid $ reference.");
								return false;
							}
						}
						else {
							// $ variable error.
							_script.Notifies.OutError(this, "Invalid $ reference.");
							return false;
						}
						break;
					}
				}
			}
			else if (_toArray) {
				SType ty = _expr.ValueType;
				if (ty.IsTypes(STypes.RuntimeEvaluate, true)) {
					return true;
				}
				if (ty.IsTypes(STypes.Array, true)) {
					return true;
				}
				if (ty.IsTypes(STypes.Hash, true)) {
					return true;
				}
				if (ty.IsTypes(STypes.SystemObject, true)) {
					if (ty.SystemObjectType.HasEnumerator || ty.SystemObjectType.IsEnumerator) {
						return true;
					}
				}
				_script.Notifies.OutError(this, "The target object type can not set to '$[?]' expression.");
				return false;
			}
			
			return true;
		}

		/// <summary>Get an expression result.</summary>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		/// <returns>The expression result.</returns>
		public override SValue GetResult(Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			SValue ret;

			// Plain variables and @[...] expressions are handled here, and the special variables
			// below.
			if (_special == SpecialVariable.None) {
				if (_toArray) {
					ret = _expr.GetResult(interpreter);
					// The coprocess result is turned into an array. The message is used when the
					// value cannot be turned into one.
					ret = Interpreter.ConvertCoprocessToArray(_script, ret, this, "The '@[?]' expression value is invalid type '%s'.");
					return ret;
				}
				else {
					return new SValue(interpreter.Script, Value);
				}
			}

			switch (_special)
			{
				case SpecialVariable.This:
				{
					SFunction func = interpreter.CurrentFunction;
					if (func != null) {
						return func.ThisValue;
					}
					else {
						// Outside a function 'this' reads as null instead of failing, unlike
						// 'base'.
						return new SValue(interpreter.Script);	// null.
					}
				}
				case SpecialVariable.Base:
				{
					SFunction func = interpreter.CurrentFunction;
					if (func != null) {
						return func.ThisValue;
					}
					else {
						throw new DebuggerException(this, "Can not access a variable 'base'.");
					}
				}
				case SpecialVariable.Dol:
				{
					// Reads the switch value that the script keeps for the case being run.
					return interpreter.Script.CurrentSwitchValue;
				}
				case SpecialVariable.DolAll:
				{
					return new SValue(interpreter.Script, interpreter.Script.CurrentMatch);
				}
				case SpecialVariable.DolCount:
				{
					// Groups.Count includes group 0, the whole match, so a pattern with two
					// capture groups gives 3.
					return new SValue(interpreter.Script, interpreter.Script.CurrentMatch.Groups.Count);
				}
				case SpecialVariable.DolIndexer:
				{
					int index = (int)_expr.GetResult(interpreter).Integer;
					// A negative or too large index gives null instead of an error.
					if (index >= 0 && index < interpreter.Script.CurrentMatch.Groups.Count) {
						return new SValue(interpreter.Script, interpreter.Script.CurrentMatch.Groups[index]);
					}
					else {
						return new SValue(null);
					}
				}
				default:
				{
					if (_special >= SpecialVariable.Dol0) {
						// The index cannot be negative here, because _special is at or above Dol0.
						int index = _special - SpecialVariable.Dol0;
						if (index < interpreter.Script.CurrentMatch.Groups.Count) {
							return new SValue(interpreter.Script, interpreter.Script.CurrentMatch.Groups[index]);
						}
						else {
							return new SValue(null);
						}
					}
					else {
						throw new DebuggerException(this, "Can not access a variable '%s'.", _special.ToString().ToLower());
					}
				}
			}
		}

		/// <summary>Set a new value to the variable.</summary>
		/// <param name="value">The new value.</param>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		public override void SetResult(SValue value, Interpreter interpreter)
		{
			interpreter.LastSyntax = this;

			if (_special == SpecialVariable.None) {
				// Only plain variables can be assigned. The value is copied into the actual
				// variable, so every reference to that variable sees it.
				if (!_toArray) {
					SVariable hv = Value;
					hv.CopyFrom(value);
					_valueType = hv.Type;	// for hinting.
				}
				else {
					throw new DebuggerException(this, "Can not set to '@[?]' expression.");
				}
			}
			else {
				throw new DebuggerException(this, "Can not set to a variable '%s'.", _special.ToString().ToLower());
			}
		}

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			return (int)_type * 12345 ^ (_variable != null ? _variable.GetHashCode() : (int)_special);
		}

		/// <summary>Determines whether the specified Object is equal to the current Object.</summary>
		/// <param name="obj">he Object to compare with the current Object.</param>
		/// <returns>true if the specified System.Object is equal to the current</returns>
		public override bool Equals(object obj)
		{
			SExpressionReferenceVariable o = obj as SExpressionReferenceVariable;
			if (o == null) {
				return false;
			}
			return Equals(_variable, o._variable) && _special == o._special && Equals(_expr, o._expr);
		}

	}
}
