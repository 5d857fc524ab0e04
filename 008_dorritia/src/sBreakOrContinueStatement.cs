/*
 * Implements break and continue by throwing an SBreakOrContinueException that the enclosing loop
 * statements catch; the exception's flag tells a continue from a break.
 */
using System;

namespace dorritia
{
	public class SBreakOrContinueException : SSkipException
	{
		protected bool _isContinue;

		public SBreakOrContinueException(bool isContinue)
		{
			_isContinue = isContinue;
		}

		public bool IsContinue { get { return _isContinue; } }
	}

	// break/continue宣言
	public class SBreakOrContinueStatement : SStatementBase
	{
		protected Script _script;
		protected bool _isContinue;

		public SBreakOrContinueStatement(Script script, bool isContinue)
			: base(StatementType.BreakOrContinue)
		{
			_script = script;
			_isContinue = isContinue;
		}

		/// <summary>
		/// Checks only the statement that Script reports as current. Continue needs a for, foreach,
		/// fordir, while or loop statement; break also accepts switch. Anything else reports an
		/// error and returns false.
		/// </summary>
		public override bool CheckValid()
		{
			SStatementBase statement = _script.CurrentStatement;
			if (statement == null)
				return false;
			// continueのループとしては、for with/foreachも、なんでもループ文全般
			if (_isContinue)
			{
				if (statement.Type == StatementType.For ||
					statement.Type == StatementType.Foreach ||
					statement.Type == StatementType.Fordir ||
					statement.Type == StatementType.While ||
					statement.Type == StatementType.Loop)
					return true;
			}
			// breakのループとしては、for with/foreachも、なんでもループ文 + switch
			if (!_isContinue)
			{
				if (statement.Type == StatementType.For ||
					statement.Type == StatementType.Foreach ||
					statement.Type == StatementType.Fordir ||
					statement.Type == StatementType.While ||
					statement.Type == StatementType.Loop ||
					statement.Type == StatementType.Switch)
					return true;
			}
			_script.Notifies.OutError(this, "Invalid %s statement.", _isContinue ? "continue" : "break");
			return false;
		}

		public override void Run(Interpreter interpreter)
		{
			// Polls the interpreter before throwing, so the jump itself is a point where Polling
			// runs.
			interpreter.Polling(this);

			throw new SBreakOrContinueException(_isContinue);
		}
	}
}
