/*
 * Iterates the files under a path, setting a FileObject loop variable for each item and running
 * the block once per item. The walk is done by the cloud drive file utility's FindFirstFile. Its
 * callback runs the block, returns Quit on break and Continue otherwise. Whether subdirectories
 * are included comes either from a constant passed to the constructor or from an expression
 * evaluated on each run.
 */
using cssys;
using SCloudDriveSdk;
using System;

namespace dorritia
{
	// fordir宣言
	public class SFordirStatement : SStatementBase
	{
		protected Script _script;
		protected SVariable _initVariable;
		protected SExpressionBase _pathExpr;
		protected SExpressionBase _subDirExpr;
		/// <summary>
		/// Fixed subdirectory flag; null means _subDirExpr decides at run time.
		/// </summary>
		protected bool? _subDir;
		protected SBlockStatement _block;
		protected Interpreter _interpreter;

		public SFordirStatement(Script script, bool subDir)
			: base(StatementType.Fordir)
		{
			_script = script;
			_initVariable = null;
			_pathExpr = null;
			_subDir = subDir;
		}

		public SFordirStatement(Script script)
			: base(StatementType.Fordir)
		{
			_script = script;
			_initVariable = null;
			_pathExpr = null;
		}

		public void SetExpression(SExpressionBase pathExpr)
		{
			_pathExpr = pathExpr;
		}

		public void SetInitName(string initName)
		{
			// Block must already be set, because the loop variable is added to that block.
			_initVariable = new SVariable(_script, initName, new SType(SType.GetType(SystemObjectManager.GetSystemObjectType(typeof(FileObject)))));
			_block.AddVariable(_initVariable);
		}

		public void SetSubDirProcess(SExpressionBase subDir)
		{
			_subDirExpr = subDir;
			_subDir = null;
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
			// Accepts a path expression or one typed for runtime evaluation; any other type
			// reports an error.
			SType type = _pathExpr.ValueType;
			if (type.IsTypes(STypes.RuntimeEvaluate, true))
				return true;
			if (type.IsTypes(STypes.Path, true))
				return true;

			_script.Notifies.OutError(this, "The target object type can not set to foreach statetemt.");
			return false;
		}

		public override void Run(Interpreter interpreter)
		{
			interpreter.Polling(this);

			_interpreter = interpreter;
			interpreter.PushBlock(_block);
			_block.SetStack(interpreter);

			SFile file = _pathExpr.GetResult(interpreter).Path;
			if (file != null)
			{
				bool subDirFlg = false;
				if (_subDir != null)
					subDirFlg = _subDir.Value;
				else
					subDirFlg = _subDirExpr.GetResult(interpreter).Bool;
				// A result without a value is reported as the path not being found, after the
				// block is popped.
				if (!interpreter.Script.SCopy.ICloudDrive.CloudDrive.GetIFileUtil(file.FullPath).FindFirstFile(file.FullPath, true, subDirFlg,
					delegate(SPath2 file, cssys.FileKind kind, bool isLastItem)
					{
						_initVariable.ActualVariable.Value = new FileObject(new SFile(_script, (string)file), kind);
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
							// Break stops the walk; continue and a normal pass go on to the next
							// item.
							if (!e.IsContinue)
								return cssys.FindFirstFileReturn.Quit;
						}
						return cssys.FindFirstFileReturn.Continue;
					}, true)
				.HasValue)
				{
					interpreter.PopBlock();
					throw new DebuggerException(this, "The path '%s' is not found.", file.FullPath);
				}
				interpreter.PopBlock();
			}
			else
			{
				// A value that is not a path pops the block and fails.
				interpreter.PopBlock();
				throw new DebuggerException(this, "An object is not a path.");
			}
		}
	}
}
