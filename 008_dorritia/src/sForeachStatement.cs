/*
 * Runs a block once per element of a hash, an array or an enumerable system object, tried in that
 * order. Hash entries, and key/value pairs from an enumerator, reach the loop variable as a new
 * two-entry hash with the keys "key" and "value". Array elements go through CopyFrom, and other
 * enumerator items are assigned as they are. The block is pushed once for the whole loop and
 * popped on each normal exit, on return, and before the error for an unsupported value.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace dorritia
{
	// foreach宣言
	public class SForeachStatement : SStatementBase
	{
		protected Script _script;
		protected SVariable _initVariable;
		protected SExpressionBase _arrayExpr;
		protected SBlockStatement _block;

		public SForeachStatement(Script script)
			: base(StatementType.Foreach)
		{
			_script = script;
			_initVariable = null;
			_arrayExpr = null;
		}

		public void SetExpression(SExpressionBase arrayExpr)
		{
			_arrayExpr = arrayExpr;
		}

		public void SetInitTypeWithName(STypeWithName initTypeWithName)
		{
			// Block must be set first, because the loop variable becomes a variable of that block.
			_initVariable = new SVariable(_script, initTypeWithName);
			_block.AddVariable(_initVariable);
		}

		public SBlockStatement Block
		{
			get { return _block; }
			set
			{
				_block = value;
			}
		}

		public override bool CheckValid()
		{
			// An array's element type must match the loop variable's type. Hash and enumerable
			// system-object sources need a loop variable of hash or runtime type, because
			// key/value items arrive as hashes.
			SType type = _arrayExpr.ValueType;
			if (type.IsTypes(STypes.RuntimeEvaluate, true))
				return true;
			if (type.IsTypes(STypes.Array, true))
			{
				if (type.ForcedValueType.IsTypes(_initVariable.Type.Type, false))
					return true;
			}
			else if (type.IsTypes(STypes.Hash, true))
			{
				if (_initVariable.Type.IsTypes(STypes.RuntimeEvaluate, true))
					return true;
				if (_initVariable.Type.IsTypes(STypes.Hash, true))
					return true;
			}
			else if (type.IsTypes(STypes.SystemObject, true))
			{
				if (type.SystemObjectType.HasEnumerator || type.SystemObjectType.IsEnumerator)
				{
					if (_initVariable.Type.IsTypes(STypes.RuntimeEvaluate, true))
						return true;
					if (_initVariable.Type.IsTypes(STypes.Hash, true))
						return true;
				}
			}

			_script.Notifies.OutError(this, "The target object type can not set to foreach statetemt.");
			return false;
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);

			interpreter.PushBlock(_block);
			_block.SetStack(interpreter);

			SValue value = _arrayExpr.GetResult(interpreter);
			Dictionary<SValue, SValue> hash = value.Hash;
			// The hash is checked first, so a value that yields both a hash and an array is
			// iterated as a hash.
			if (hash != null)
			{
				foreach (KeyValuePair<SValue, SValue> vpair in hash)
				{
					_initVariable.ActualVariable.Value = 
						new Dictionary<SValue,SValue>(){
						{new SValue(_script, "key"), vpair.Key},
						{new SValue(_script, "value"), vpair.Value},
						};
					try
					{
						_block.Run(interpreter);
						interpreter.Polling(_block);
					}
					catch (SReturnException)
					{
						interpreter.PopBlock();
						throw;
					}
					catch (SBreakOrContinueException e)
					{
						if (!e.IsContinue)
							break;
					}
				}
				interpreter.PopBlock();
				return;
			}

			List<SValue> arr = value.Array;
			if (arr != null)
			 {
				foreach (SValue ele in arr)
				{
					_initVariable.ActualVariable.CopyFrom(ele);
					try
					{
						_block.Run(interpreter);
						interpreter.Polling(_block);
					}
					catch (SReturnException)
					{
						interpreter.PopBlock();
						throw;
					}
					catch (SBreakOrContinueException e)
					{
						if (!e.IsContinue)
							break;
					}
				}
				interpreter.PopBlock();
				return;
			}

			// Only values typed as system objects are enumerated.
			var sobj = value.Type.IsTypes(STypes.SystemObject, true) ? value.SystemObject : null;
			if (sobj != null)
			{
				bool first = true;
				IEnumerator enu = sobj.GetEnumerator();
			   // A null enumerator, or one with no first item, runs the block zero times. After
			   // each pass the do-while advances with MoveNext.
			   if (enu != null)
					first = enu.MoveNext();
				if (enu != null && first)
				{
					do
					{
						if (enu.Current is KeyValuePair<object, object>)
						{
							var item = (KeyValuePair<object, object>)enu.Current;
							_initVariable.ActualVariable.Value = 
								new Dictionary<SValue, SValue>(){
								{new SValue(_script, "key"), new SValue(_script, item.Key)},
								{new SValue(_script, "value"), new SValue(_script, item.Value)},
							};
						}
						else
						{
							_initVariable.ActualVariable.Value = enu.Current;
						}
						try
						{
							_block.Run(interpreter);
							interpreter.Polling(_block);
						}
						catch (SReturnException)
						{
							interpreter.PopBlock();
							throw;
						}
						catch (SBreakOrContinueException e)
						{
							if (!e.IsContinue)
								break;
						}
					} while (enu.MoveNext());
				}
				interpreter.PopBlock();
				return;
			}
			// Values of any other kind pop the block and raise an error.
			interpreter.PopBlock();
			throw new DebuggerException(this, "An object is not a kind of array.");
		}
	}
}
