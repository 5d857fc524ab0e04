/*
 * Runs a C-style loop over one block. The block is pushed once for the whole loop, so the init
 * expressions and every iteration share the same scope.
 */
using System.Collections.Generic;

namespace dorritia
{
	// for宣言
	public class SForStatement : SStatementBase
	{
		protected List<SExpressionBase> _initExprs;
		protected SExpressionBase _compareExpr;
		protected List<SExpressionBase> _loopExprs;
		protected SBlockStatement _block;

		public SForStatement()
			: base(StatementType.For)
		{
		}

		public void SetExpressions(List<SExpressionBase> initExprs, SExpressionBase compareExpr, List<SExpressionBase> loopExprs)
		{
			_initExprs = initExprs;
			_compareExpr = compareExpr;
			_loopExprs = loopExprs;
		}

		public SBlockStatement Block
		{
			get { return _block; }
			set
			{
				_block = value;
			}
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);

			interpreter.PushBlock(_block);
			_block.SetStack(interpreter);

			foreach (SExpressionBase expr in _initExprs)
			{
				expr.GetResult(interpreter);
			}

			// The condition is checked before each pass. Continue still runs the loop expressions;
			// break leaves without running them.
			while (_compareExpr.GetResult(interpreter).Bool)
			{
				try
				{
					_block.Run(interpreter);
					interpreter.Polling(_block);
				}
				catch (SReturnException)
				{
					// A return pops the block before propagating, because the final PopBlock below
					// is skipped.
					interpreter.PopBlock();
					throw;
				}
				catch (SBreakOrContinueException e)
				{
					if (!e.IsContinue)
						break;
				}

				foreach (SExpressionBase expr in _loopExprs)
				{
					expr.GetResult(interpreter);
				}
			}
			interpreter.PopBlock();
		}
	}
}
