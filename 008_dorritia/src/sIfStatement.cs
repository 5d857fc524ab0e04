/*
 * Runs the then-statement when the condition is true, otherwise the optional else-statement. A
 * branch that is a block is pushed and bound to the interpreter's stack around its run, and popped
 * on normal completion or when an SSkipException passes through.
 */
using System;

namespace dorritia
{
	// if宣言
	public class SIfStatement : SStatementBase
	{
		protected SExpressionBase _compareExpr;
		protected SStatementBase _stmt;
		protected SStatementBase _elseStmt;
		/// <summary>
		/// Holds the condition result only during Run; it is cleared to null at the end.
		/// </summary>
		protected bool? _isTrue;

		public SIfStatement(SExpressionBase compareExpr)
			: base(StatementType.If)
		{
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

		public SStatementBase ElseStatement
		{
			get { return _elseStmt; }
			set
			{
				_elseStmt = value;
			}
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);
			_isTrue = _compareExpr.GetResult(interpreter).Bool;
			if (_isTrue.Value)
			{
				if (_stmt.Type == StatementType.Block)
				{
					interpreter.PushBlock((SBlockStatement)_stmt);
					((SBlockStatement)_stmt).SetStack(interpreter);
				}
				try
				{
					_stmt.Run(interpreter);
				}
				catch (SSkipException)
				{
					if (_stmt.Type == StatementType.Block)
						interpreter.PopBlock();
					throw;
				}
				if (_stmt.Type == StatementType.Block)
					interpreter.PopBlock();
			}
			else
			{
				// With no else-statement, a false condition does nothing.
				if (_elseStmt != null)
				{
					if (_elseStmt.Type == StatementType.Block)
					{
						interpreter.PushBlock((SBlockStatement)_elseStmt);
						((SBlockStatement)_elseStmt).SetStack(interpreter);
					}
					try
					{
						_elseStmt.Run(interpreter);
					}
					catch (SSkipException)
					{
						if (_elseStmt.Type == StatementType.Block)
							interpreter.PopBlock();
						throw;
					}
					if (_elseStmt.Type == StatementType.Block)
						interpreter.PopBlock();
				}
			}
			_isTrue = null;
		}
	}
}
