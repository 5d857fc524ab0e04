using System;
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{

	/// <summary>The tuple assign expression.</summary>
	public class SExpressionTupleAssign : SExpressionBase
	{
		/// <summary>The tuple assign type of instance.</summary>
		public enum TupleAssignType
		{
			/// <summary>
			/// CenterWild fills from both ends, StartWild from the end only, and EndWild from the
			/// start only.
			/// </summary>
			CenterWild,
			StartWild,
			EndWild,
		}
		/// <summary>The tuple assign element type of instance.</summary>
		public enum NodeType
		{
			Id,
			Array,
			Dummy,
		}
		/// <summary>The tuple assign element node.</summary>
		public class Node : SyntaxBase
		{
			/// <summary>
			/// An array node without a count expression is a wildcard that takes the remaining
			/// elements.
			/// </summary>
			public Node(string id, SExpressionBase expressionCount)
			{
				this.NodeType = NodeType.Array;
				Id					= id;
				CountExpression		= expressionCount;
				IsWildcard			= expressionCount == null;
			}
			public Node(string id)
			{
				this.NodeType = NodeType.Id;
				Id					= id;
				CountExpression		= null;
				IsWildcard			= false;
			}
			/// <summary>
			/// A dummy uses up an element without storing it. A wildcard dummy stops the fill on
			/// its side.
			/// </summary>
			public Node(bool isWildCard)
			{
				this.NodeType = NodeType.Dummy;
				Id					= null;
				CountExpression		= null;
				IsWildcard			= isWildCard;
			}
			public NodeType NodeType { get; set; }
			public string Id { get; set; }
			public SExpressionBase CountExpression {get;set;}
			public int? Count {get;set;}
			public bool IsWildcard {get;set;}
			public SVariable Variable { get; set; }
		}

		//------------------------------------------------------------------------------------------------------------------
		//	Constructor
		//------------------------------------------------------------------------------------------------------------------
		protected Script _script;
		protected TupleAssignType _tplasgType;
		protected List<SVariable> _variables = new List<SVariable>();
		protected SExpressionBase _expr;
		protected Node[] _definitions;
		/// <summary>
		/// The first source index not used by the starting side. The ending side never reads below
		/// it.
		/// </summary>
		protected int _processedIndex;

		/// <summary>Initialize a new instance.</summary>
		/// <param name="script">The attached parent script.</param>
		/// <param name="definitions">The node array of tuple assign.</param>
		public SExpressionTupleAssign(Script script, Node[] definitions) : base(ExpressionType.TupleAssign)
		{
			_script = script;
			_definitions = definitions;
		}

		//------------------------------------------------------------------------------------------------------------------
		//	Accessor
		//------------------------------------------------------------------------------------------------------------------

		/// <summary>Get or set the expression.</summary>
		public SExpressionBase Expression
		{
			get { return _expr; }
			set { _expr = value; }
		}

		//------------------------------------------------------------------------------------------------------------------
		//	Method
		//------------------------------------------------------------------------------------------------------------------

		/// <summary>Setup the these fields.
		/// If handle expression value type is 'RuntimeEvaluate', 'array{?}', the variable type is set to valid type.
		/// </summary>
		public void Setup()
		{
			// Narrows only variables whose type is still Null or RuntimeEvaluate, and only when
			// the source element type is known.
			if (_expr.ValueType.IsTypes(STypes.Array, true) && !_expr.ValueType.ForcedValueType.IsTypes(STypes.RuntimeEvaluate, true)) {
				foreach (SVariable sv in _variables) {
					if (sv.Type.IsTypes(STypes.Null, true) || sv.Type.IsTypes(STypes.RuntimeEvaluate, true)) {
						sv.Type = _expr.ValueType.ForcedValueType;
					}
				}
			}
		}

		/// <summary>Check validations recursively.</summary>
		/// <returns>The check result.</returns>
		public override bool CheckValid()
		{
			return CheckValid(null);
		}
		/// <summary>Check validations recursively.</summary>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		/// <returns>The check result.</returns>
		public bool CheckValid(Interpreter interpreter)
		{
			// Without an interpreter (compile time) this declares the variables. With one (run
			// time) it evaluates array counts. Both set the assign type.
			bool ret = true;

			bool firstElement = true;
			bool startSideExists = false;
			bool endSideExists = false;
			bool foundWild = false;
			int processedCount = 0;

			foreach (Node node in _definitions) {
				// Reached at the last node once a wildcard was seen. A non-wildcard last node
				// after a wildcard means there is an ending side.
				if (processedCount >= _definitions.Length-1 && foundWild) {
					endSideExists = true;
				}
				if (node.IsWildcard) {
					if (firstElement) {
						startSideExists = false;
					}
					else if (endSideExists) {
						endSideExists = false;
					}
					if (!foundWild) {
						foundWild = true;
					}
					else {
						_script.Notifies.OutError(node, "A tuple assign can not has more two wildcard elements.");	// 2 wildcard elements not permit.
						ret = false;
					}
				}
				else {
					if (firstElement) {
						startSideExists = true;
					}
					else if (endSideExists) {
						endSideExists = true;
					}
				}
				switch (node.NodeType)
				{
					case NodeType.Array:
						// Counts are evaluated on each run, with a shortcut for literal counts. A
						// count of zero is an error.
						if (!node.IsWildcard && interpreter != null) {
							if (node.CountExpression.Type == ExpressionType.ReferenceValue) {
								SExpressionReferenceValue numExpr = (SExpressionReferenceValue)node.CountExpression;
								node.Count = (int)numExpr.Value.Integer;
								if (0 == node.Count) {
									_script.Notifies.OutError(node, "When a tuple assign you should not has a zero element array identitity.");	// Not permit
									ret = false;
									break;
								}
							}
							else {
								node.Count = (int)node.CountExpression.GetResult(interpreter).Integer;
								if (0 == node.Count) {
									_script.Notifies.OutError(node, "When a tuple assign you should not has a zero element array identitity.");	// Not permit
									ret = false;
									break;
								}
							}
						}
						// Declaring fails if the current block already has the name, so each name
						// may appear only once.
						if (interpreter == null) {
							if (_script.CurrentBlock.SearchVar(node.Id, false, Location) == null) {
								SVariable var = new SVariable(_script, node.Id, new List<SValue>());
								var.Location = node.Location;
								node.Variable = var;
								_variables.Add(var);
								_script.CurrentBlock.AddVariable(var);
							}
							else {
								_script.Notifies.OutError(node, "The variable '" + node.Id + "' has been defined already, You cannot have multiple definitions for a variable in parallel expansion assignment.");
								ret = false;
							}
						}
						break;
					case NodeType.Id:
						if (interpreter == null) {
							if (_script.CurrentBlock.SearchVar(node.Id, false, Location) == null) {
								SVariable var = new SVariable(_script, node.Id, new SType(STypes.RuntimeEvaluate));
								var.Location = node.Location;
								node.Variable = var;
								_variables.Add(var);
								_script.CurrentBlock.AddVariable(var);
							}
							else {
								_script.Notifies.OutError(node, "The variable '" + node.Id + "' has been defined already, You cannot have multiple definitions for a variable in parallel expansion assignment.");
								ret = false;
							}
						}
						break;
					case NodeType.Dummy:
						// Nothing to do.
						break;
				}
				firstElement = false;
				++processedCount;
			}

			// Example: [a, *r, b] gives CenterWild, [*r, b] gives StartWild, and both [a, *r] and
			// [a, b] give EndWild.
			if (!startSideExists) {
				_tplasgType = TupleAssignType.StartWild;
			}
			else if (!endSideExists) {
				_tplasgType = TupleAssignType.EndWild;
			}
			else {
				_tplasgType = TupleAssignType.CenterWild;
			}
			
			_valueType = new SType(STypes.Null);
			return ret;
		}

		/// <summary>Get an expression result.</summary>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		/// <returns>The expression result.</returns>
		public override SValue GetResult(Interpreter interpreter)
		{
			// Checked again on each run so that count expressions are evaluated anew. The filling
			// consumes the counts by resetting them to null.
			CheckValid(interpreter);
			interpreter.LastSyntax = this;
			SValue evalAssignedValue = _expr.GetResult(interpreter);
			SetResult(evalAssignedValue, interpreter);
			// The assign yields null, matching the Null value type set in CheckValid.
			return new SValue(interpreter.Script);
		}

		/// <summary>Assign values to the variables by the source value.</summary>
		/// <param name="v">The source value.</param>
		/// <param name="interpreter">The parent interpreter that manage a variable scope.</param>
		public override void SetResult(SValue v, Interpreter interpreter)
		{
			interpreter.LastSyntax = this;
			v = Interpreter.ConvertCoprocessToArray(_script, v, this, "Tuple assign error the variable to set is invalid type '%s'.");

			// Each array variable still recorded in _variables gets a new list, so a list held
			// elsewhere is not appended to. The record is emptied afterwards.
			foreach (SVariable sv in _variables) {
				if (sv.Type.IsTypes(STypes.Array, true)) {
					sv.ActualVariable.Value = new List<SValue>();	// Once delete to prevent pipe target.
				}
			}
			_variables.Clear();
			
			List<SValue> srcArray = v.Array;
			switch (_tplasgType)
			{
				case TupleAssignType.CenterWild:
					SetStartingSide(interpreter, srcArray);
					SetEndingSide(interpreter, srcArray);
					break;
				case TupleAssignType.StartWild:
					// With no starting side, the ending side may read down to index 0.
					_processedIndex = 0;	// dummy
					SetEndingSide(interpreter, srcArray);
					break;
				case TupleAssignType.EndWild:
					SetStartingSide(interpreter, srcArray);
					break;
			}
		}

		/// <summary>
		/// Walks definitions and source forward. It stops when the source runs out, at a wildcard
		/// dummy or a wildcard array with an ending side after it, or after a wildcard array took
		/// the rest.
		/// </summary>
		protected void SetStartingSide(Interpreter interpreter, List<SValue> array)
		{
			int index = 0;
			foreach (Node node in _definitions) {
				// Source array value is empty.
				SVariable dest = node.NodeType != NodeType.Dummy ? node.Variable.ActualVariable : null;
				if (index < array.Count) {
					// Rest elements finish(No more multi to prepare).
					bool finishFlag = false;
					switch (node.NodeType)
					{
						case NodeType.Array:
						{
							List<SValue> destAry = dest.Array;
							int count = node.Count == null ? 0 : node.Count.Value;
							node.Count = null;
							// Example: count 2 starting at index 1 of [1,2,3,4,5] takes 2 and 3,
							// and the next node starts at index 3.
							if (count > 0) {
								for (int i=0; i<count; ++i) {
									destAry.Add(new SValue(interpreter.Script, array[index]));
									if (i >= count-1 || ++index >= array.Count){	// All value copy finish.
										break;
									}
								}
							}
							else if (_tplasgType == TupleAssignType.CenterWild) {
								// The ending side fills it with the elements between both sides.
								finishFlag = true;
							}
							else {
								do {
									destAry.Add(new SValue(interpreter.Script, array[index]));
								} while (++index < array.Count);
								finishFlag = true;
							}
							break;
						}
						case NodeType.Id:
							dest.Value = array[index];
							break;
						case NodeType.Dummy:
							if (node.IsWildcard) {
								finishFlag = true;
							}
							break;
					}
					if (finishFlag) {
						break;
					}
				}
				else {
					++index;
					break;
				}
				++index;
			}
			_processedIndex = index;
		}
		/// <summary>
		/// Mirror of SetStartingSide, from the last definition and the last element. Insert(0)
		/// keeps source order inside array destinations. Example: [*r, a, b] on [1,2,3,4] sets b=4,
		/// a=3 and r=[1,2].
		/// </summary>
		protected void SetEndingSide(Interpreter interpreter, List<SValue> array)
		{
			int index = array.Count - 1;
			for (int i=_definitions.Length-1; i>=0; --i) {
				Node node = _definitions[i];
				// Source array value is empty.
				SVariable dest = node.NodeType != NodeType.Dummy ? node.Variable.ActualVariable : null;
				if (index >= _processedIndex) {
					// Rest elements finish(No more multi to prepare).
					bool finishFlag = false;
					switch (node.NodeType)
					{
						case NodeType.Array:
						{
							List<SValue> destAry = dest.Array;
							int count = node.Count == null ? 0 : node.Count.Value;
							node.Count = null;
							if (count > 0) {
								for (int j=0; j<count; ++j) {
									destAry.Insert(0, new SValue(interpreter.Script, array[index]));
									if (j >= count-1 || --index < _processedIndex){	// All value copy finish.
										break;
									}
								}
							}
							else {
								do {
									destAry.Insert(0, new SValue(interpreter.Script, array[index]));
								} while (--index >= _processedIndex);
								finishFlag = true;
							}
							break;
						}
						case NodeType.Id:
							dest.Value = array[index];
							break;
						case NodeType.Dummy:
							if (node.IsWildcard) {
								finishFlag = true;
							}
							break;
					}
					if (finishFlag) {
						return;
					}
				}
				else {
					--index;
					return;
				}
				--index;
			}
		}

		/// <summary>Returns the hash code for this instance.</summary>
		/// <returns> A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			return (int)_type * 12345 ^ _definitions.GetHashCode();
		}

		/// <summary>Determines whether the specified Object is equal to the current Object.</summary>
		/// <param name="obj">he Object to compare with the current Object.</param>
		/// <returns>true if the specified System.Object is equal to the current</returns>
		public override bool Equals(object obj)
		{
			SExpressionTupleAssign o = obj as SExpressionTupleAssign;
			if (o == null) {
				return false;
			}
			return _definitions.SequenceEqual(o._definitions);
		}
	}
}
