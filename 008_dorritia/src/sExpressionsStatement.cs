/*
 * Evaluates a list of expressions in order for their side effects and discards each result.
 */
using System;
using System.Collections.Generic;

namespace dorritia
{
	// 式
	public class SExpressionsStatement : SStatementBase
	{
		protected List<SExpressionBase> _exprs;

		public SExpressionsStatement(List<SExpressionBase> exprs)
			: base(StatementType.Expression)
		{
			_exprs = exprs;
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);

			try
			{
				foreach (SExpressionBase expr in _exprs)
				{
					expr.GetResult(interpreter);
				}
			}
			catch (SReturnException)
			{
				throw;
			}
			catch (SBreakOrContinueException)
			{
				throw;
			}
			catch (DebuggerException)
			{
				throw;
			}
			catch (Exception e)
			{
				// Failures other than control flow are wrapped with this statement's file and
				// line, and the remaining expressions in the list are not evaluated.
				throw new ScriptUncaughtException(e, this.File, this.Line);
			}
		}
	}
}
