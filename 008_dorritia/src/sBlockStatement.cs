/*
 * Holds one scope of statements and the variables declared in it. At parse time it resolves names,
 * and at run time it runs its statements in order. Blocks form a tree through the parent link.
 * Name lookup walks up that tree, checking local variables, then members of the owning hash for a
 * function block, then system properties and system functions. At run time a block is entered with
 * the interpreter's PushBlock, then SetStack binds it to the interpreter's current stack, which
 * GetVariableFromId reads. RunStatement pushes and pops nested blocks. Control-flow exceptions
 * pass through Run; other failures are wrapped with the file and line of the statement that was
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUT.Gppg;

namespace dorritia
{
	// ブロック
	public class SBlockStatement : SStatementBase
	{
		protected Script _script;
		/// <summary>
		/// Statements in the order they were added while parsing; Run copies them once into
		/// _statementArray.
		/// </summary>
		protected List<SStatementBase> _statements = new List<SStatementBase>();
		/// <summary>
		/// Cached copy built on the first Run, so statements added after that run are not executed.
		/// </summary>
		protected SStatementBase[] _statementArray;
		/// <summary>
		/// Variables declared in this block, keyed by name; redeclaring a name replaces the entry.
		/// </summary>
		protected Dictionary<string, SVariable> _vars = new Dictionary<string, SVariable>();
		protected BlockType _blockType;
		protected SBlockStatement _parentBlock;
		protected object _parentStatement;
		/// <summary>
		/// Next id handed out by AddVariable. It starts at 0 and counts every call, including ones
		/// that overwrite a name.
		/// </summary>
		protected int nextId;
		/// <summary>
		/// One-shot index of the statement Run starts from; 0 means the first statement.
		/// </summary>
		protected int _startStatementAddress;
		protected Interpreter _interpreter;
		protected SStack _currentStack;
		/// <summary>
		/// Stack bound by SetStack; GetVariableFromId looks up variables in it by id.
		/// </summary>
		protected SStack _stack;

		/// <summary>
		/// Class names the ParentStatement setter accepts. The match is on the exact runtime class
		/// name, so a subclass of these types has a different name and is rejected.
		/// </summary>
		protected static HashSet<string> s_parentStatementTypes = new HashSet<string>()
		{
			"SForStatement",
			"SForeachStatement",
			"SFordirStatement",
			"SWhileStatement",
			"SLoopStatement",
			"SIfStatement",
			"SSwitchStatement",
		};

		public SBlockStatement(Script script)
			: base(StatementType.Block)
		{
			_script = script;
			_blockType = BlockType.Global;
		}

		public SBlockStatement(Script script, SBlockStatement parent)
			: base(StatementType.Block)
		{
			_script = script;
			_blockType = BlockType.Nest;
			_parentBlock = parent;
		}

		/// <summary>
		/// Registers v under its name and gives it the next id; for example, the third call on a
		/// block gives id 2. Returns true when the name was already present, in which case the old
		/// entry is replaced.
		/// </summary>
		public bool AddVariable(SVariable v)
		{
			bool bOverwrite = _vars.ContainsKey(v.Name);

			_vars[v.Name] = v;
			v.SetBlockStatement(this, nextId++);

			return bOverwrite;
		}

		public Dictionary<string, SVariable> Variables
		{
			get { return _vars; }
		}

		/// <summary>
		/// Returns the owning control statement only for blocks marked Statement. The setter marks
		/// the block that way and throws ArgumentException for a class not in
		/// s_parentStatementTypes.
		/// </summary>
		public SStatementBase ParentStatement
		{
			get
			{
				if (_blockType != BlockType.Statement)
					return null;
				return (SStatementBase)_parentStatement;
			}
			set
			{
				_blockType = BlockType.Statement;
				string typeName = value.GetType().Name;
				if (s_parentStatementTypes.Contains(typeName))
					_parentStatement = value;
				else
					throw new ArgumentException("Invalid statement type '" + typeName + "'.");
			}
		}

		// 親の各種
		public SFunction ParentFunction
		{
			get
			{
				if (_blockType != BlockType.Function)
					return null;
				return (SFunction)_parentStatement;
			}
			set
			{
				// A null value is ignored. Otherwise the block becomes a function block and each
				// argument is added as a variable in order, so the arguments take the ids that
				// follow any earlier variables.
				if (value == null)
					return;
				_blockType = BlockType.Function;
				_parentStatement = value;
				foreach (SVariable v in value.Arguments)
				{
					AddVariable(v);
				}
			}
		}

		public BlockType BlockType { get { return _blockType; } }
		public SBlockStatement ParentBlock { get { return _parentBlock; } }

		/// <summary>
		/// Looks only in the script's global block, and flags global access on the reference it
		/// builds.
		/// </summary>
		public SExpressionBase SearchGlobalVar(string name, LexLocation location = null)
		{
			_defSearchInFunction = false;
			return _script.GlobalBlock.SearchVarImple(name, true, location);
		}

		/// <summary>
		/// Lookup used for declarations. It resets the shared flag that records whether a function
		/// block has been passed on the way up.
		/// </summary>
		public SExpressionBase DefSearchVar(string name, bool isRecursive, LexLocation location = null)
		{
			_defSearchInFunction = false;
			return DefSearchVar2(name, isRecursive, location);
		}

		protected SExpressionBase DefSearchVar2(string name, bool isRecursive, LexLocation location = null)
		{
			if (!isRecursive)
			{
				return SearchVarImple(name, false, location);
			}
			else
			{
				// Records that the walk has entered a function's scope. The flag is static, so it
				// stays set for the parent blocks visited later in the same lookup.
				if (ParentFunction != null)
					_defSearchInFunction = true;

				SExpressionBase expr = SearchVarImple(name, false, location);
				if (expr != null)
					return expr;
				// From syntax version 16 on, once a function block has been passed, the walk stops
				// before the global block, so a name found only in the global block resolves to
				// null here. Older versions always go up to the root.
				if (_script.CurrentSyntaxVersion >= 16)
				{
					if (_defSearchInFunction && _parentBlock != null && _parentBlock._blockType != BlockType.Global ||
						!_defSearchInFunction && _parentBlock != null)
						return _parentBlock.DefSearchVar2(name, true, location);
				}
				else
				{
					if (_parentBlock != null)
						return _parentBlock.DefSearchVar2(name, true, location);
				}
				return null;
			}
		}

		/// <summary>
		/// Recursive lookup with no function boundary: it checks this block, then each parent up to
		/// and including the global block, and returns null if none of them resolves the name.
		/// </summary>
		public SExpressionBase SearchVar(string name, bool isRecursive, LexLocation location = null)
		{
			return SearchVar2(name, isRecursive, location);
		}

		protected SExpressionBase SearchVar2(string name, bool isRecursive, LexLocation location = null)
		{
			if (!isRecursive)
			{
				return SearchVarImple(name, false, location);
			}
			else
			{
				SExpressionBase expr = SearchVarImple(name, false, location);
				if (expr != null)
					return expr;
				if (_parentBlock != null)
					return _parentBlock.SearchVar2(name, true, location);
				return null;
			}
		}

		/// <summary>
		/// Checks in this order: this block's variables, then members of the owning hash (function
		/// blocks only), then system properties, then system functions. Returns null when nothing
		/// matches.
		/// </summary>
		protected SExpressionBase SearchVarImple(string name, bool isGlobalAccess, LexLocation location)
		{
			// 変数検索
			if (_vars.ContainsKey(name))
			{
				SExpressionReferenceVariable t = new SExpressionReferenceVariable(_vars[name], isGlobalAccess);
				if (location != null)
					t.Location = location;
				return t;
			}
			// In a function block, members of the owning hash come after its parameters and locals.
			// An instance member is reached through 'this', and a static function gets null for it.
			// A static member is reached through the variable named after the current hash.
			if (_blockType == BlockType.Function)
			{
				SFunction function = ParentFunction;
				if (((SFunction)_parentStatement).ThisHash != null)
				{
					foreach (KeyValuePair<SExpressionBase, SExpressionBase> kvp in ((SFunction)_parentStatement).ThisHash.Elements)
					{
						if (kvp.Key.Type == ExpressionType.ReferenceValue)
						{
							SExpressionReferenceValue refv = (SExpressionReferenceValue)kvp.Key;
							if (refv.Value.String == name)
							{
								// An instance member seen from a static function ends the lookup
								// in this block with null and skips the system lookups; a
								// recursive caller then tries the parent block.
								if (!refv.IsStatic)
									if (function.IsStatic)
										return null;
									else
									{
										SExpressionReferenceVariable refvt = new SExpressionReferenceVariable(_script, SExpressionReferenceVariable.SpecialVariable.This);
										refvt.Location = location;
										return new SExpressionPropertyReference(_script, refvt, name) { Location = location };
									}
								else
								{
									SExpressionBase typeThis = this.SearchVar(_script.CurrentHash.Name, true);
									typeThis.Location = location;
									return new SExpressionPropertyReference(_script, typeThis, name) { Location = location };
								}
							}
						}
					}
				}
			}

			// システム関数/プロアティ検索
			SysProperty prop = SystemObjectManager.GetSystemProperty(name);
			// A system property becomes a property reference with no target object.
			if (prop != null)
			{
				SExpressionPropertyReference spr = new SExpressionPropertyReference(_script, null, name);
				if (location != null)
					spr.Location = location;
				return spr;
			}
			object system = SystemObjectManager.GetSystemFunction(name);
			if (system != null)
			{
				SExpressionReferenceValue srv = new SExpressionReferenceValue(new SValue(_script, system), false);
				if (location != null)
					srv.Location = location;
				return srv;
			}

			return null;
		}

		// ローカル変数を変数領域のindexで引く
		public SVariable GetVariableFromId(int id)
		{
			// SetStack must have run first. An id past the end of the bound stack's variables
			// throws InvalidOperationException naming the stack and the block.
			if (_stack.Variables.Length <= id)
				throw new InvalidOperationException("The value id is invalid.\n(" + _stack.ToString() + ":" +ToString());
			return _stack.Variables[id];
		}

		// 宣言
		public void AddStatement(SStatementBase statement)
		{
			// Every statement goes through _script.AddFileLine before it is stored, here and in
			// AddStatements.
			_script.AddFileLine(statement);
			_statements.Add(statement);
		}

		public void AddStatements(List<SStatementBase> statements)
		{
			foreach (SStatementBase stmt in statements)
				_script.AddFileLine(stmt);
			_statements.AddRange(statements);
		}

		public int StatementCount { get { return _statements.Count; } }

		public List<SStatementBase> Statements { get { return _statements; } }

		public delegate bool EachStatementsDelegate(SStatementBase statement);

		/// <summary>
		/// Shared by all blocks; DefSearchVar and SearchGlobalVar reset it, and DefSearchVar2 sets
		/// and reads it.
		/// </summary>
		private static bool _defSearchInFunction = false;

		/// <summary>
		/// Depth-first, pre-order walk: the delegate sees each statement before its children. A
		/// false return stops the whole walk and makes it return false.
		/// </summary>
		public bool EachStatements(EachStatementsDelegate statementsDelegate)
		{
			foreach (SStatementBase statement in _statements)
			{
				if (!EachStatementsProcessStatement(statement, statementsDelegate))
					return false;
			}
			return true;
		}

		private bool EachStatementsProcessStatement(SStatementBase statement, EachStatementsDelegate statementsDelegate)
		{
			if (!statementsDelegate(statement))
				return false;
			// Descends into the block of block, switch, for, foreach and loop statements, into the
			// body of while, and into both branches of if. Other statement types are visited but
			// not entered.
			switch (statement.Type)
			{
				case StatementType.Block:
					return ((SBlockStatement)statement).EachStatements(statementsDelegate);
				case StatementType.Switch:
					return ((SSwitchStatement)statement).Block.EachStatements(statementsDelegate);
				case StatementType.For:
					return ((SForStatement)statement).Block.EachStatements(statementsDelegate);
				case StatementType.Foreach:
					return ((SForeachStatement)statement).Block.EachStatements(statementsDelegate);
				case StatementType.While:
					return EachStatementsProcessStatement(((SWhileStatement)statement).Statement, statementsDelegate);
				case StatementType.Loop:
					return ((SLoopStatement)statement).Block.EachStatements(statementsDelegate);
				case StatementType.If:
					SIfStatement stmt = (SIfStatement)statement;
					if (!EachStatementsProcessStatement(stmt.Statement, statementsDelegate))
						return false;
					else if (stmt.ElseStatement != null)
						return EachStatementsProcessStatement(stmt.ElseStatement, statementsDelegate);
					else
						return true;
				default:
					return true;
			}
		}

		public SStack CurrentStack { get { return _currentStack; } set { _currentStack = value; } }

		public override void Run(Interpreter interpreter)
		{
			var pc = 0;
			_interpreter = interpreter;

			if (_statementArray == null)
			{
				_statementArray = _statements.ToArray();
			}

			// A nonzero start address is used once and then reset, so the next run starts from
			// statement 0. For example, an address of 3 on a five-statement block runs only
			// statements 3 and 4.
			if (_startStatementAddress > 0)
			{
				pc = _startStatementAddress;
				_startStatementAddress = 0;
			}

			SStatementBase lastStatement = null;
			try
			{
				while (pc < _statementArray.Length)
				{
					lastStatement = _statementArray[pc];

					RunStatement(lastStatement);

					pc++;
				}
			}
			catch (SReturnException)
			{
				// Control-flow exceptions and ones already wrapped pass through unchanged.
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
			catch (ScriptUncaughtException)
			{
				throw;
			}
			catch (Exception e)
			{
				// Any other failure is wrapped with the location of the statement that was
				// running, or with the block's own location when none had started.
				if (lastStatement != null)
					throw new ScriptUncaughtException(e, lastStatement.File, lastStatement.Line);
				else
					throw new ScriptUncaughtException(e, this.File, this.Line);
			}
		}

		/// <summary>
		/// A nested block is pushed and bound to the interpreter's stack before it runs, and popped
		/// afterwards, including when an SSkipException passes through. Other statements run
		/// directly. Always returns true.
		/// </summary>
		public bool RunStatement(SStatementBase statement)
		{
			if (statement.Type == StatementType.Block)
			{
				try
				{
					_interpreter.PushBlock((SBlockStatement)statement);
					((SBlockStatement)statement).SetStack(_interpreter);
					statement.Run(_interpreter);
					_interpreter.PopBlock();
				}
				catch (SSkipException)
				{
					_interpreter.PopBlock();
					throw;
				}
			}
			else
			{
				try
				{
					statement.Run(_interpreter);
				}
				catch (SSkipException)
				{
					throw;
				}
			}

			return true;
		}

		/// <summary>
		/// Callers in these files call this right after PushBlock, so the block gets the stack that
		/// is current for its new scope.
		/// </summary>
		public void SetStack(Interpreter interpreter)
		{
			_stack = interpreter.CurrentStack;
		}

		public void SetStack(SStack stack)
		{
			_stack = stack;
		}

		/// <summary>
		/// Sets where the next Run starts; Run clears the value once it has used it.
		/// </summary>
		public void SetStartStatementAddress(int address)
		{
			_startStatementAddress = address;
		}
	}
}
