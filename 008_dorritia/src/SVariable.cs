/*
 * Represents a named script variable as an SValue that also records where it was declared: a block
 * statement and an id inside it, set together through SetBlockStatement. ActualVariable uses that
 * pair to look up the declared variable in its block. A variable flagged as program-added is its
 * own target instead. Setting IsAny changes the variable's type into an array whose forced element
 * type is the previous type.
 */
using System;

namespace dorritia
{
	public class SVariable : SValue
	{
		/// <summary>
		/// Name given by the constructor that takes no name.
		/// </summary>
		public const string Auto = "#AUTO#";
		protected string _name;
		protected SBlockStatement _blockStatement;
		protected bool _isAny;
		protected bool _isInitialized = false;
		protected bool _isProgramAdded = false;

		/// <summary>
		/// Stays -1 until SetBlockStatement stores the id handed out together with the block.
		/// </summary>
		protected int _id = -1;

		public SVariable(Script script) : base(script) { _name = Auto; }
		public SVariable(Script script, string name) : base(script) { _name = name; }
		public SVariable(Script script, string name, SValue v) : base(script, v) { _name = name; }
		public SVariable(Script script, string name, object v) : base(script, v) { _name = name; }
		public SVariable(Script script, string name, SType type) : base(script, type) { _name = name; }
		internal SVariable(Script script, STypeWithName type) : base(script, type) { _name = type.Name; }
		/// <summary>
		/// Copies only the name, id and block, so the flags keep their defaults. CopyFromVariable,
		/// by contrast, copies every field.
		/// </summary>
		public SVariable(Script script, SVariable s) : base(script, s)
		{
			_name = s._name;
			_id = s._id;
			_blockStatement = s._blockStatement;
		}

		public bool IsDefine { get { return _blockStatement != null; } }

		public string Name { get { return _name; } set { _name = value; } }

		internal bool IsAny
		{
			get
			{
				return _isAny;
			}
			set
			{
				_isAny = value;
				// Enabling wraps the current type: an int variable becomes an Array type whose
				// ForcedValueType is int. Clearing the flag leaves the type as it is.
				if(_isAny)
				{
					SType t = _type;
					_type = new SType(STypes.Array);
					_type.ForcedValueType = t;
				}
			}
		}

		public bool IsInitialized
		{
			get
			{
				return _isInitialized;
			}
			set
			{
				_isInitialized = value;
			}
		}

		public bool IsProgramAdded
		{
			get
			{
				return _isProgramAdded;
			}
			set
			{
				_isProgramAdded = value;
			}
		}

		public SBlockStatement BlockStatement { get { return _blockStatement; } }

		internal void SetBlockStatement(SBlockStatement blockStatement, int id)
		{
			_blockStatement = blockStatement;
			_id = id;
		}

		public SVariable ActualVariable
		{
			get
			{
				if(_isProgramAdded)
				{
					return this;
				}
				// Other variables are resolved by asking the declaring block for the variable
				// stored under _id, so the result may be a different object from this one.
				return _blockStatement.GetVariableFromId(_id);
			}
		}

		public void CopyFromVariable(SVariable src)
		{
			_name = src._name;
			_blockStatement = src._blockStatement;
			_isAny = src._isAny;
			_id = src._id;
			_isInitialized = src._isInitialized;
			_isProgramAdded = src._isProgramAdded;

			CopyFrom(src);
		}

		public override int GetHashCode()
		{
			// Uses only the base hash, so two variables that are equal by value and name still
			// hash alike, even though Equals also compares names.
			return base.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			SVariable v = obj as SVariable;
			if(v == null)
			{
				// A plain SValue is compared by value alone; names matter only when both sides are
				// variables.
				SValue v2 = obj as SValue;
				if(v2 == null)
				{
					return false;
				}

				return base.Equals(v2);
			}

			return base.Equals(v) && _name == v._name;
		}

		public override string ToString()
		{
			return Type.ToString() + " : " + _name + "=" + base.ToString() + (_isAny ? "..." : "");
		}
	}
}
