/*
 * Implements return and yield by throwing SReturnException, which carries the value out of nested
 * statements. CheckValid must run first. It binds the enclosing function and marks that function
 * as a yield function when this statement is a yield; the yield path relies on the bound
 * _function.
 */
using cssys;
using System;

namespace dorritia
{
	// return宣言
	public class SReturnException : SSkipException
	{
		protected SValue _value;

		public SReturnException(Script script)
		{
			// Used for a return with no expression; the carried value is a new SValue for the
			// script.
			_value = new SValue(script);
		}

		public SReturnException(SValue value)
		{
			_value = value;
		}

		public SValue ReturnValue { get { return _value; } }
	}

	public class SReturnStatement : SStatementBase
	{
		protected Script _script;
		protected SExpressionBase _expr;
		protected SFunction _function;
		protected bool _isYield;
		/// <summary>
		/// For a yield, whether execution continues after it instead of leaving the function.
		/// </summary>
		protected bool _hasNext;

		public SReturnStatement(Script script, SExpressionBase expr = null, bool isYield = false)
			: base(StatementType.Return)
		{
			_script = script;

			_expr = expr;
			_isYield = isYield;
		}

		public SExpressionBase Expression { get { return _expr; } }

		public bool IsYield
		{
			get { return _isYield; }
			set { _isYield = value; }
		}

		public bool HasNext
		{
			get { return _hasNext; }
			set { _hasNext = value; }
		}

		public override bool CheckValid()
		{
			_function = _script.CurrentFunction;
			if (_function != null)
			{
				_function.IsYield |= _isYield;
				return true;
			}

			_script.Notifies.OutError(this, "Invalid return statement.");
			return false;
		}

		public override void Run(Interpreter interpreter)
		{
			// 通常リターン
			if (!_isYield)
			{
				interpreter.Polling(this);

				if (_expr != null)
				{
					// Evaluation happens inside the try so that evaluation errors are wrapped with
					// this statement's location, while the SReturnException itself passes through
					// the first catch.
					try
					{
						throw new SReturnException(_expr.GetResult(interpreter));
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
						throw new ScriptUncaughtException(e, this.File, this.Line);
					}
				}
				else
					throw new SReturnException(interpreter.Script);
			}
			else
			{
				// Records this statement as the interpreter's LastSyntax before either yield path
				// runs.
				interpreter.LastSyntax = this;

				if (_expr != null)
				{
					// yield
					interpreter.Polling(this, -1, true);

					try
					{
						SValue res = _expr.GetResult(interpreter);
						// With _hasNext set, execution continues after the yield. Without it, the
						// return leaves the function, which yields the value last once the body
						// has unwound.
						if (!_hasNext)
							throw new SReturnException(res);
						// The value is handed to the function and the statement completes
						// normally, so the function body keeps running.
						_function.SetYieldReturnValue(res, _hasNext);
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
						throw new ScriptUncaughtException(e, this.File, this.Line);
					}
				}
				else
				{
					interpreter.Polling(this, -1, false);
					// A return with no value leaves the function, which ends the sequence once
					// the body has unwound.
					throw new SReturnException((SValue)null);
				}
			}
		}
	}
}
