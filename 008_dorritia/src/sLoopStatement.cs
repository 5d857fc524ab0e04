/*
 * Runs a block a counted number of times with an integer loop variable, which is registered in the
 * block when Block is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace dorritia
{
	// loop宣言
	public class SLoopStatement : SStatementBase
	{
		protected SVariable _initVariable;
		protected SExpressionBase[] _exprs;
		protected SBlockStatement _block;

		public SLoopStatement(Script script, STypeWithName initTypeWithName)
			: base(StatementType.Loop)
		{
			InitVariable = new SVariable(script, initTypeWithName);
		}

		/// <summary>
		/// One expression gives a count starting at 0; two give a start value and a count.
		/// </summary>
		public void SetLoopExprs(List<SExpressionBase> exprs)
		{
			_exprs = exprs.ToArray();
		}

		public SBlockStatement Block
		{
			get { return _block; }
			set
			{
				_block = value;
				_block.AddVariable(_initVariable);
			}
		}

		public SVariable InitVariable
		{
			// Reads through ActualVariable, which Run uses to set the loop value.
			get { return _initVariable.ActualVariable; }
			set { _initVariable = value; }
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);

			interpreter.PushBlock(_block);
			_block.SetStack(interpreter);
			// For example, a single expression of 4 runs the block with the values 0 through 3.
			if (_exprs.Length == 1)
			{
				// The variable is set before the loop, so with a count of zero or less it keeps 0,
				// or the start value in the two-expression form.
				InitVariable.Value = 0;

				int exprVal = (int)_exprs[0].GetResult(interpreter).Integer;
				for (int i = 0; i < exprVal; i++)
				{
					InitVariable.Value = i;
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
			}
			else
			{
				int startVal = (int)_exprs[0].GetResult(interpreter).Integer;
				InitVariable.Value = startVal;
				// The second expression is a count, not an end: a start of 5 and a count of 3 give
				// an end of 8 and run 5, 6 and 7.
				int exprVal = (int)_exprs[1].GetResult(interpreter).Integer + startVal;
				for (int i = startVal; i < exprVal; i++)
				{
					InitVariable.Value = i;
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
			}
			interpreter.PopBlock();
		}
	}
}
