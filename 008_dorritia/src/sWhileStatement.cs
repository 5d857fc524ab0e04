/*
 * Runs while and do-while loops over a single statement. When that statement is a block, it is
 * pushed and bound to the stack on every pass and popped at the end of that pass, including on
 * continue, break and return. Unlike for, each pass enters the block afresh.
 */
using System;

namespace dorritia
{
	// while宣言
	public class SWhileStatement : SStatementBase
	{
		protected bool _isDoWhile;
		protected SExpressionBase _compareExpr;
		protected SStatementBase _stmt;

		// doのwhile
		public SWhileStatement()
			: base(StatementType.While)
		{
			// A do-while gets its condition later through CompareExpression, which must be set
			// before Run.
			_isDoWhile = true;
			_compareExpr = null;
		}

		// whileのdo
		public SWhileStatement(SExpressionBase compareExpr)
			: base(StatementType.While)
		{
			_isDoWhile = false;
			_compareExpr = compareExpr;
		}

		public SStatementBase Statement
		{
			get { return _stmt; }
			set
			{
				_stmt = value;
			}
		}

		public bool IsDoWhile
		{
			get { return _isDoWhile; }
			set { _isDoWhile = value; }
		}

		public SExpressionBase CompareExpression
		{
			get { return _compareExpr; }
			set { _compareExpr = value; }
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);
			if (!_isDoWhile)
			{
				// The condition is checked before each pass, so a condition that is false at the
				// start runs nothing.
				while (_compareExpr.GetResult(interpreter).Bool)
				{
					if (_stmt.Type == StatementType.Block)
					{
						interpreter.PushBlock((SBlockStatement)_stmt);
						((SBlockStatement)_stmt).SetStack(interpreter);
					}
					try
					{
						_stmt.Run(interpreter);
						interpreter.Polling(_stmt);
						if (_stmt.Type == StatementType.Block)
							interpreter.PopBlock();
					}
					catch (SReturnException)
					{
						if (_stmt.Type == StatementType.Block)
							interpreter.PopBlock();
						throw;
					}
					catch (SBreakOrContinueException e)
					{
						if (_stmt.Type == StatementType.Block)
							interpreter.PopBlock();
						// Continue moves on to the next condition check; break ends the loop.
						if (!e.IsContinue)
							break;
					}
				}
			}
			else
			{
				// The body runs once before the first check, and continue still evaluates the
				// condition.
				do
				{
					if (_stmt.Type == StatementType.Block)
					{
						interpreter.PushBlock((SBlockStatement)_stmt);
						((SBlockStatement)_stmt).SetStack(interpreter);
					}
					try
					{
						_stmt.Run(interpreter);
						interpreter.Polling(_stmt);
						if (_stmt.Type == StatementType.Block)
							interpreter.PopBlock();
					}
					catch (SReturnException)
					{
						if (_stmt.Type == StatementType.Block)
							interpreter.PopBlock();
						throw;
					}
					catch (SBreakOrContinueException e)
					{
						if (_stmt.Type == StatementType.Block)
							interpreter.PopBlock();
						if (!e.IsContinue)
							break;
					}
				} while (_compareExpr.GetResult(interpreter).Bool);
			}
		}
	}
}
