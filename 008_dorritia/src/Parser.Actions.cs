/*
 * Builds a script's syntax tree from grammar reductions, reading the same input twice under the
 * phase held in script.Phase. The ShiftReduceParser base calls DoAction with a rule number.
 * ValueStack[Depth-k] and LocationStack[Depth-k] hold the value and position of the k-th symbol
 * counted back from the end of that rule, and CurrentSemanticValue receives the rule's result.
 * Phase 0 creates declarations and scaffolding (functions, blocks, loop heads, classes, hashes,
 * variable definitions) and queues each with script.PushSyntax; phase 1 takes them back with
 * script.PopSyntax at the matching reduction, in the order they were pushed, and fills in
 * expressions, bodies and checks. The block, statement, function and hash stacks on script are
 * pushed and popped within each phase, so name lookups and enclosing-construct checks see the
 * right context; errors go to script.Notifies.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using QUT.Gppg;

namespace dorritia
{
	public partial class Parser: ShiftReduceParser<ValueType, LexLocation>
	{
#pragma warning disable 162
		/// <summary>
		/// Runs the action for one reduction, chosen by its rule number; numbers without a case do
		/// nothing here. Depth-1 is always the last symbol of the rule and larger offsets reach
		/// further left. Many cases work in only one phase, so the value fields they skip are never
		/// assigned by them in the other phase. An action running in that other phase must not read
		/// those fields, which is why consumers check script.Phase the same way their producers do.
		/// </summary>
		protected override void DoAction(int action)
		{
			switch (action)
			{
				case 2:
				{
					// Root reduction for a statement script. The finished list is appended to
					// whatever block is current; each inner PushBlock in this switch has a
					// matching PopBlock in its closing action, so by this point the inner blocks
					// are off the stack. RootReduce is set so the caller can tell the input
					// reduced to the top rule.
					script.CurrentBlock.AddStatements(ValueStack[ValueStack.Depth-1].stmts);
					script.RootReduce = true;
				}
					break;
				case 3:
				{
					// Root reduction for an expression-only input. The expression is the
					// second-last symbol, so Depth-2 is read and the final symbol is ignored.
					// RootReduce is set as in action 2.
					script.SetExpressionBase(ValueStack[ValueStack.Depth-2].expr);
					script.RootReduce = true;
				}
					break;
				case 4:
				{
					// Starts a statement list. Null statements are left out, so an empty block
					// (action 16 turns it into null) contributes nothing; a script that starts
					// with one gets an empty list rather than a list holding null.
					CurrentSemanticValue.stmts = new List<SStatementBase>();
					if(ValueStack[ValueStack.Depth-1].stmt!=null)CurrentSemanticValue.stmts.Add(ValueStack[ValueStack.Depth-1].stmt);
				}
					break;
				case 5:
				{
					// Grows the list from action 4 in place, again dropping null statements, so
					// one list object collects every statement of the sequence as the rule
					// recurses.
					if(ValueStack[ValueStack.Depth-1].stmt!=null)ValueStack[ValueStack.Depth-2].stmts.Add(ValueStack[ValueStack.Depth-1].stmt);
				}
					break;
				case 6:
				{
					// Error rule for a bad statement. The message is reported at the second-last
					// symbol's position, and yyerrok clears the parser's error-recovery state so
					// parsing continues after the error instead of suppressing further reports.
					script.Notifies.OutError(LocationStack[LocationStack.Depth-2],"Statement syntax error.");
					yyerrok();
				}
					break;
				case 7:
				{ CurrentSemanticValue.stmt = ValueStack[ValueStack.Depth-1].stmt; }
					break;
				case 8:
				{
					// Named function definition used as a statement. Phase 0 rejects a name
					// already visible from the current block; otherwise it wraps the function from
					// Depth-1 in a statement, validates it and adds it to the block at once. Phase
					// 1 only consumes the queue entry that phase 0 left for this reduction.
					if(script.Phase==0){
						if(script.CurrentBlock.SearchVar(ValueStack[ValueStack.Depth-1].function.Name, true, LocationStack[LocationStack.Depth-1]) != null){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "The function named '%s' has been defined already.", ValueStack[ValueStack.Depth-1].function.Name);
							yyerrok();
							// A null entry is queued even for a duplicate, so phase 1's PopSyntax
							// at this same reduction still removes exactly one entry and every
							// later entry stays lined up with its reduction. The return skips
							// adding the statement.
							script.PushSyntax(null);
							return;
						}
						SStatementDefineFunction stmt = new SStatementDefineFunction(script, ValueStack[ValueStack.Depth-1].function);
						stmt.Location = LocationStack[LocationStack.Depth-1];
						stmt.CheckValid();
						script.CurrentBlock.AddStatement(stmt);

						// Queued only so phase 1 has one entry to remove here; the statement was
						// already added to the block in phase 0, so phase 1 does not add it again.
						script.PushSyntax(stmt);
					}
					else if(script.Phase==1){
						script.PopSyntax();
					}
				}
					break;
				case 11:
				{
					if(ValueStack[ValueStack.Depth-1].str.StartsWith("v")){
						try{
							int version = int.Parse(ValueStack[ValueStack.Depth-1].str.Substring(1).Trim());
							if(version < 16 || version > 16){
								script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "The syntax version number '" + version.ToString() + "' is illegal.");
								yyerrok();
							}
							else{
								script.CurrentSyntaxVersion = version;
							}
						}
						catch{
							script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "The pragma '#syntax' format is illegal.");
							yyerrok();
						}
					}
					else{
						script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "The pragma '#syntax' format is illegal.");
						yyerrok();
					}
				}
					break;
				case 12:
				{
					// Reports a statement error at the last symbol. Unlike action 6 it does not
					// call yyerrok, so the parser stays in its normal error-recovery state.
					script.Notifies.OutError(LocationStack[LocationStack.Depth-1],"Statement syntax error.");
				}
					break;
				case 13:
				{
					// Opening of a braced block. Phase 0 creates the block as a child of the
					// current block, makes it current and queues it. Phase 1 gets the same object
					// back and makes it current again, so statements built in phase 1 are resolved
					// against, and later added to, the block phase 0 created.
					if(script.Phase==0){
						SBlockStatement block = new SBlockStatement(script, script.CurrentBlock);
						block.Location = LocationStack[LocationStack.Depth-1];
						script.PushBlock(block);
						script.PushSyntax(block);
						CurrentSemanticValue.block = block;
					}
					else if(script.Phase==1){
						SBlockStatement block = (SBlockStatement)script.PopSyntax();
						// Links the block to the statement on top of the statement stack, if any.
						// That is a while, loop, for, foreach, directory loop or switch pushed
						// before its body was parsed, so a block that is a loop body knows its
						// loop.
						if(script.CurrentStatement != null)
							block.ParentStatement = script.CurrentStatement;
						script.PushBlock(block);
						CurrentSemanticValue.block = block;
					}
				}
					break;
				case 14:
				{
					// Closing of a braced block. Depth-3 is the block value from action 13 and
					// Depth-2 the statement list. Statements are added only in phase 1, where
					// statement objects exist. PopBlock runs in both phases to balance the
					// PushBlock of action 13; without it the current block would stay wrong for
					// everything after the brace.
					SBlockStatement block = CurrentSemanticValue.block = ValueStack[ValueStack.Depth-3].block;
					if(script.Phase==1){
						block.AddStatements(ValueStack[ValueStack.Depth-2].stmts);
					}
					script.PopBlock();
				}
					break;
				case 15:
				{
					if(script.Phase==1){
						// Expression statement from a comma-separated list at Depth-2. Such lists
						// are only built in phase 1 (actions 93–95), which is why the wrap is
						// limited to that phase.
						SExpressionsStatement exst = new SExpressionsStatement(ValueStack[ValueStack.Depth-2].exprs);
						exst.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.stmt = exst;
					}
				}
					break;
				case 16:
				{
					// An empty block yields null, which actions 4, 5 and 51 drop from the
					// enclosing list. For example "{}" adds nothing, while "{ x; }" passes the
					// block itself up as a statement.
					if(ValueStack[ValueStack.Depth-1].block.StatementCount > 0)
						CurrentSemanticValue.stmt = ValueStack[ValueStack.Depth-1].block;
					else
						CurrentSemanticValue.stmt = null;
				}
					break;
				case 17:
				{
					if(script.Phase==1){
						// If head. The condition at Depth-1 is stored now and the branches are
						// attached by actions 18 and 19, which read this partial statement back
						// from Depth-2. The location is that of the symbol before the condition.
						SIfStatement ifstmt = new SIfStatement(ValueStack[ValueStack.Depth-1].expr);
						ifstmt.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.stmt = ifstmt;
					}
				}
					break;
				case 18:
				{
					if(script.Phase==1){
						SIfStatement ifstmt = (SIfStatement)ValueStack[ValueStack.Depth-2].stmt;
						// Attaches the then-branch from Depth-1 to the head built by action 17 and
						// passes the same object up.
						ifstmt.Statement = ValueStack[ValueStack.Depth-1].stmt;
						CurrentSemanticValue.stmt = ifstmt;
					}
				}
					break;
				case 19:
				{
					if(script.Phase==1){
						SIfStatement ifstmt = (SIfStatement)ValueStack[ValueStack.Depth-2].stmt;
						// Sets the else-branch on the if statement at Depth-2. The same object is
						// passed up again, so each if keeps a single SIfStatement from head to
						// else.
						ifstmt.ElseStatement = ValueStack[ValueStack.Depth-1].stmt;
						CurrentSemanticValue.stmt = ifstmt;
					}
				}
					break;
				case 20:
				{
					if(script.Phase==1){
						// While head: the condition comes first and the body is attached later by
						// action 21. Pushing the statement before the body is parsed means
						// CheckValid calls inside the body run while this loop is on the statement
						// stack. Action 21 pops it once the body at Depth-1 has been attached.
						SWhileStatement whilestmt = new SWhileStatement(ValueStack[ValueStack.Depth-1].expr);
						whilestmt.Location = LocationStack[LocationStack.Depth-2];
						script.PushStatement(whilestmt);	// Required for break etc
						CurrentSemanticValue.stmt = whilestmt;
					}
				}
					break;
				case 21:
				{
					if(script.Phase==1){
						SWhileStatement whilestmt = (SWhileStatement)ValueStack[ValueStack.Depth-2].stmt;
						whilestmt.Statement = ValueStack[ValueStack.Depth-1].stmt;
						script.PopStatement();
						CurrentSemanticValue.stmt = whilestmt;
					}
				}
					break;
				case 22:
				{
					if(script.Phase==1){
						// Do-while: the statement is created at the opening keyword, before the
						// body exists, and pushed so the body is checked with it on the statement
						// stack. Action 23 reads it back from Depth-5, the body from Depth-4 and
						// the condition from Depth-2, then pops it.
						SWhileStatement whilestmt = new SWhileStatement();
						whilestmt.Location = LocationStack[LocationStack.Depth-1];
						whilestmt.IsDoWhile = true;
						script.PushStatement(whilestmt);	// Required for break etc
						CurrentSemanticValue.stmt = whilestmt;
					}
				}
					break;
				case 23:
				{
					if(script.Phase==1){
						SWhileStatement whilestmt = (SWhileStatement)ValueStack[ValueStack.Depth-5].stmt;
						whilestmt.Statement = ValueStack[ValueStack.Depth-4].stmt;
						whilestmt.CompareExpression  = ValueStack[ValueStack.Depth-2].expr;
						script.PopStatement();
						CurrentSemanticValue.stmt = whilestmt;
					}
				}
					break;
				case 24:
				{
					if(script.Phase==0){
						// Loop over a variable (Depth-3) and expressions. Phase 0 creates the
						// statement with its own block, makes that block current and queues the
						// statement, so the body is parsed inside the loop's block. Phase 1 gets
						// the same object back, sets the expressions from Depth-2 and pushes both
						// statement and block; action 25 pops both.
						SLoopStatement loopexp = new SLoopStatement(script, new STypeWithName(ValueStack[ValueStack.Depth-3].vr));
						loopexp.Location = LocationStack[LocationStack.Depth-5];
						SBlockStatement block = new SBlockStatement(script, script.CurrentBlock);
						block.Location = LocationStack[LocationStack.Depth-5];
						loopexp.Block = block;
						script.PushBlock(block);	// Required for break etc
						script.PushSyntax(loopexp);
						CurrentSemanticValue.stmt = loopexp;
					}
					else if(script.Phase==1){
						SLoopStatement loopexp = (SLoopStatement)script.PopSyntax();
						loopexp.SetLoopExprs(ValueStack[ValueStack.Depth-2].exprs);
						script.PushStatement(loopexp);	// Required for break etc
						script.PushBlock(loopexp.Block);
						CurrentSemanticValue.stmt = loopexp;
					}
				}
					break;
				case 25:
				{
					// Loop close; Depth-2 is the value from action 24. Phase 0 pops only the
					// block, mirroring its one push. Phase 1 adds the body from Depth-1 to the
					// loop's own block and pops the statement and the block, mirroring its two
					// pushes. If the counts did not match, the current block and statement would
					// be wrong for all following code.
					SLoopStatement loopexp = (SLoopStatement)ValueStack[ValueStack.Depth-2].stmt;
					if(script.Phase==0){
						script.PopBlock();
					}
					else if(script.Phase==1){
						loopexp.Block.AddStatement(ValueStack[ValueStack.Depth-1].stmt);
						script.PopStatement();
						script.PopBlock();
						CurrentSemanticValue.stmt = loopexp;
					}
				}
					break;
				case 26:
				{
					if(script.Phase==0){
						// C-style for head. It is reduced before the parts in parentheses, so
						// those parts and the body are parsed with the loop's block current. The
						// phase scheme is the same as action 24: phase 0 creates and queues, phase
						// 1 restores and pushes statement and block.
						SForStatement forstmt = new SForStatement();
						forstmt.Location = LocationStack[LocationStack.Depth-2];
						SBlockStatement block = new SBlockStatement(script, script.CurrentBlock);
						block.Location = LocationStack[LocationStack.Depth-2];
						forstmt.Block = block;
						script.PushBlock(block);	// Required for break etc
						script.PushSyntax(forstmt);
						CurrentSemanticValue.stmt = forstmt;
					}
					else if(script.Phase==1){
						SForStatement forstmt = (SForStatement)script.PopSyntax();
						script.PushStatement(forstmt);	// Required for break etc
						script.PushBlock(forstmt.Block);
						CurrentSemanticValue.stmt = forstmt;
					}
				}
					break;
				case 27:
				{
					if(script.Phase==0){
						// Full for header: Depth-7 is the statement from action 26, Depth-6 the
						// initializer list, Depth-4 the condition and Depth-2 the step list. Phase
						// 0 only passes the statement through because these expressions are built
						// in phase 1.
						CurrentSemanticValue.stmt = ValueStack[ValueStack.Depth-7].stmt;
					}
					else if(script.Phase==1){
						SForStatement forstmt = (SForStatement)ValueStack[ValueStack.Depth-7].stmt;
						forstmt.SetExpressions(ValueStack[ValueStack.Depth-6].exprs, ValueStack[ValueStack.Depth-4].expr, ValueStack[ValueStack.Depth-2].exprs);
						CurrentSemanticValue.stmt = forstmt;
					}
				}
					break;
				case 28:
				{
					// For close. It balances the pushes of action 26 in the same way action 25
					// balances action 24, adding the body to the loop's block in phase 1.
					SForStatement forstmt = (SForStatement)ValueStack[ValueStack.Depth-2].stmt;
					if(script.Phase==0){
						script.PopBlock();
					}
					else if(script.Phase==1){
						forstmt.Block.AddStatement(ValueStack[ValueStack.Depth-1].stmt);
						script.PopStatement();
						script.PopBlock();
						CurrentSemanticValue.stmt = forstmt;
					}
				}
					break;
				case 29:
				{
					if(script.Phase==0){
						// Foreach head, same scheme as action 26: the statement and its block are
						// created in phase 0 and restored and pushed in phase 1.
						SForeachStatement foreachstmt = new SForeachStatement(script);
						foreachstmt.Location = LocationStack[LocationStack.Depth-2];
						SBlockStatement block = new SBlockStatement(script, script.CurrentBlock);
						block.Location = LocationStack[LocationStack.Depth-2];
						foreachstmt.Block = block;
						script.PushBlock(block);	// Required for break etc
						script.PushSyntax(foreachstmt);
						CurrentSemanticValue.stmt = foreachstmt;
					}
					else if(script.Phase==1){
						SForeachStatement foreachstmt = (SForeachStatement)script.PopSyntax();
						script.PushStatement(foreachstmt);	// Required for break etc
						script.PushBlock(foreachstmt.Block);
						CurrentSemanticValue.stmt = foreachstmt;
					}
				}
					break;
				case 30:
				{
					if(script.Phase==0){
						// Phase 0 records the loop variable from Depth-4 on the statement, before
						// any phase-1 action inside the body runs. Phase 1 sets the collection
						// expression from Depth-2 and validates the statement once both are
						// present. Depth-5 is the head from action 29 in both phases.
						SForeachStatement foreachstmt = (SForeachStatement)ValueStack[ValueStack.Depth-5].stmt;
						foreachstmt.SetInitTypeWithName(new STypeWithName(ValueStack[ValueStack.Depth-4].vr));
						CurrentSemanticValue.stmt = foreachstmt;
					}
					else if(script.Phase==1){
						SForeachStatement foreachstmt = (SForeachStatement)ValueStack[ValueStack.Depth-5].stmt;
						foreachstmt.SetExpression(ValueStack[ValueStack.Depth-2].expr);
						foreachstmt.CheckValid();
						CurrentSemanticValue.stmt = foreachstmt;
					}
				}
					break;
				case 31:
				{
					// Foreach close: in phase 0 the block from action 29 is popped; in phase 1 the
					// body is added and the statement and block are popped.
					SForeachStatement foreachstmt = (SForeachStatement)ValueStack[ValueStack.Depth-2].stmt;
					if(script.Phase==0){
						script.PopBlock();
					}
					else if(script.Phase==1){
						foreachstmt.Block.AddStatement(ValueStack[ValueStack.Depth-1].stmt);
						script.PopStatement();
						script.PopBlock();
						CurrentSemanticValue.stmt = foreachstmt;
					}
				}
					break;
				case 32:
				{
					if(script.Phase==0){
						// First directory-loop head, same scheme as action 26. Its header rule
						// (action 33) takes a name, an expression and a second expression passed
						// to SetSubDirProcess.
						SFordirStatement fordirstmt = new SFordirStatement(script);
						fordirstmt.Location = LocationStack[LocationStack.Depth-2];
						SBlockStatement block = new SBlockStatement(script, script.CurrentBlock);
						block.Location = LocationStack[LocationStack.Depth-2];
						fordirstmt.Block = block;
						script.PushBlock(block);	// Required for break etc
						script.PushSyntax(fordirstmt);
						CurrentSemanticValue.stmt = fordirstmt;
					}
					else if(script.Phase==1){
						SFordirStatement fordirstmt = (SFordirStatement)script.PopSyntax();
						script.PushStatement(fordirstmt);	// Required for break etc
						script.PushBlock(fordirstmt.Block);
						CurrentSemanticValue.stmt = fordirstmt;
					}
				}
					break;
				case 33:
				{
					if(script.Phase==0){
						// Depth-7 is the statement, Depth-6 the name, Depth-4 the expression and
						// Depth-2 the sub-directory expression. The name is stored in phase 0 and
						// the expressions in phase 1, followed by validation.
						SFordirStatement fordirstmt = (SFordirStatement)ValueStack[ValueStack.Depth-7].stmt;
						fordirstmt.SetInitName(ValueStack[ValueStack.Depth-6].str);
						CurrentSemanticValue.stmt = fordirstmt;
					}
					else if(script.Phase==1){
						SFordirStatement fordirstmt = (SFordirStatement)ValueStack[ValueStack.Depth-7].stmt;
						fordirstmt.SetExpression(ValueStack[ValueStack.Depth-4].expr);
						fordirstmt.SetSubDirProcess(ValueStack[ValueStack.Depth-2].expr);
						fordirstmt.CheckValid();
						CurrentSemanticValue.stmt = fordirstmt;
					}
				}
					break;
				case 34:
				{
					// Directory-loop close, balancing action 32's pushes in each phase.
					SFordirStatement fordirstmt = (SFordirStatement)ValueStack[ValueStack.Depth-2].stmt;
					if(script.Phase==0){
						script.PopBlock();
					}
					else if(script.Phase==1){
						fordirstmt.Block.AddStatement(ValueStack[ValueStack.Depth-1].stmt);
						script.PopStatement();
						script.PopBlock();
						CurrentSemanticValue.stmt = fordirstmt;
					}
				}
					break;
				case 35:
				{
					if(script.Phase==0){
						// Second directory-loop head, built with the extra constructor argument
						// true. Its header (action 36) takes only a name and one expression, with
						// no SetSubDirProcess call.
						SFordirStatement fordirstmt = new SFordirStatement(script, true);
						fordirstmt.Location = LocationStack[LocationStack.Depth-2];
						SBlockStatement block = new SBlockStatement(script, script.CurrentBlock);
						block.Location = LocationStack[LocationStack.Depth-2];
						fordirstmt.Block = block;
						script.PushBlock(block);	// Required for break etc
						script.PushSyntax(fordirstmt);
						CurrentSemanticValue.stmt = fordirstmt;
					}
					else if(script.Phase==1){
						SFordirStatement fordirstmt = (SFordirStatement)script.PopSyntax();
						script.PushStatement(fordirstmt);	// Required for break etc
						script.PushBlock(fordirstmt.Block);
						CurrentSemanticValue.stmt = fordirstmt;
					}
				}
					break;
				case 36:
				{
					if(script.Phase==0){
						// Depth-5 is the statement, Depth-4 the name and Depth-2 the expression.
						// The split between phases is the same as action 33.
						SFordirStatement fordirstmt = (SFordirStatement)ValueStack[ValueStack.Depth-5].stmt;
						fordirstmt.SetInitName(ValueStack[ValueStack.Depth-4].str);
						CurrentSemanticValue.stmt = fordirstmt;
					}
					else if(script.Phase==1){
						SFordirStatement fordirstmt = (SFordirStatement)ValueStack[ValueStack.Depth-5].stmt;
						fordirstmt.SetExpression(ValueStack[ValueStack.Depth-2].expr);
						fordirstmt.CheckValid();
						CurrentSemanticValue.stmt = fordirstmt;
					}
				}
					break;
				case 37:
				{
					// Close for the second directory-loop form, balancing action 35's pushes.
					SFordirStatement fordirstmt = (SFordirStatement)ValueStack[ValueStack.Depth-2].stmt;
					if(script.Phase==0){
						script.PopBlock();
					}
					else if(script.Phase==1){
						fordirstmt.Block.AddStatement(ValueStack[ValueStack.Depth-1].stmt);
						script.PopStatement();
						script.PopBlock();
						CurrentSemanticValue.stmt = fordirstmt;
					}
				}
					break;
				case 38:
				{
					if(script.Phase==1){
						// Switch head: the subject at Depth-1 is stored and the switch is pushed
						// onto the statement stack before its block is parsed, so case labels and
						// their CheckValid calls run with it on the stack. Action 39 attaches the
						// block from Depth-1 and pops it.
						SSwitchStatement sw = new SSwitchStatement(script, ValueStack[ValueStack.Depth-1].expr);
						sw.Location = LocationStack[LocationStack.Depth-2];
						script.PushStatement(sw);	// Required for break etc
						CurrentSemanticValue.stmt = sw;
					}
				}
					break;
				case 39:
				{
					if(script.Phase==1){
						SSwitchStatement sw = (SSwitchStatement)ValueStack[ValueStack.Depth-2].stmt;
						sw.Block = ValueStack[ValueStack.Depth-1].block;
						script.PopStatement();
						CurrentSemanticValue.stmt = sw;
					}
				}
					break;
				case 40:
				{
					if(script.Phase==1){
						// Case label with its expression at Depth-2, between the keyword and the
						// closing symbol; the location is the keyword's at Depth-3.
						SCaseOrDefaultStatement csw = new SCaseOrDefaultStatement(script, ValueStack[ValueStack.Depth-2].expr);
						csw.Location = LocationStack[LocationStack.Depth-3];
						csw.CheckValid();
						CurrentSemanticValue.stmt = csw;
					}
				}
					break;
				case 41:
				{
					// Runs part-way through the matching-case rule, before the rest of the rule is
					// parsed. IsInCase stays true for the actions reduced in between and action 42
					// clears it when the rule completes. It runs in both phases.
					script.IsInCase = true;
				}
					break;
				case 42:
				{
					script.IsInCase = false;
					if(script.Phase==1){
						// Matching case label: built like action 40, but with IsMutch set. The
						// expression is at Depth-2 and the location is taken from Depth-4.
						SCaseOrDefaultStatement csw = new SCaseOrDefaultStatement(script, ValueStack[ValueStack.Depth-2].expr);
						csw.Location = LocationStack[LocationStack.Depth-4];
						csw.IsMutch = true;
						csw.CheckValid();
						CurrentSemanticValue.stmt = csw;
					}
				}
					break;
				case 43:
				{
					if(script.Phase==1){
						// Default label: a null expression is passed instead of a value.
						SCaseOrDefaultStatement csw = new SCaseOrDefaultStatement(script, null);
						csw.Location = LocationStack[LocationStack.Depth-2];
						csw.CheckValid();
						CurrentSemanticValue.stmt = csw;
					}
				}
					break;
				case 44:
				{
					if(script.Phase==1){
						// Action 44 passes false as the second argument and action 45 passes true.
						// CheckValid runs in phase 1, while the loop and switch statements pushed
						// by the actions above are still on the statement stack.
						SBreakOrContinueStatement brk = new SBreakOrContinueStatement(script, false);
						brk.Location = LocationStack[LocationStack.Depth-2];
						brk.CheckValid();
						CurrentSemanticValue.stmt = brk;
					}
				}
					break;
				case 45:
				{
					if(script.Phase==1){
						SBreakOrContinueStatement ctn = new SBreakOrContinueStatement(script, true);
						ctn.Location = LocationStack[LocationStack.Depth-2];
						ctn.CheckValid();
						CurrentSemanticValue.stmt = ctn;
					}
				}
					break;
				case 46:
				{
					if(script.Phase==1){
						// Return with a value at Depth-2. Action 47 passes null for a bare return,
						// and action 48 is the same as this one but with the third argument true.
						SReturnStatement ret = new SReturnStatement(script, ValueStack[ValueStack.Depth-2].expr, false);
						ret.Location = LocationStack[LocationStack.Depth-3];
						ret.CheckValid();
						CurrentSemanticValue.stmt = ret;
					}
				}
					break;
				case 47:
				{
					if(script.Phase==1){
						SReturnStatement ret = new SReturnStatement(script, null, false);
						ret.Location = LocationStack[LocationStack.Depth-2];
						ret.CheckValid();
						CurrentSemanticValue.stmt = ret;
					}
				}
					break;
				case 48:
				{
					if(script.Phase==1){
						SReturnStatement ret = new SReturnStatement(script, ValueStack[ValueStack.Depth-2].expr, true);
						ret.Location = LocationStack[LocationStack.Depth-3];
						ret.CheckValid();
						CurrentSemanticValue.stmt = ret;
					}
				}
					break;
				case 49:
				{
					if(script.Phase==1){
						// Single-expression statement: the expression is wrapped in a one-element
						// list so it uses the same statement type as action 15.
						SExpressionsStatement exst = new SExpressionsStatement(new List<SExpressionBase>(){ValueStack[ValueStack.Depth-1].expr});
						exst.Location = LocationStack[LocationStack.Depth-1];
						CurrentSemanticValue.stmt = exst;
					}
				}
					break;
				case 50:
				{
					// Unlike actions 6 and 12, this error rule stops the whole parse with YYAbort,
					// so no later actions run for this input.
					script.Notifies.OutError(LocationStack[LocationStack.Depth-2],"Statement syntax error.");
					YYAbort();
				}
					break;
				case 51:
				{
					// Starts a second kind of statement list the same way as action 4, dropping a
					// null first statement.
					CurrentSemanticValue.stmts = new List<SStatementBase>();
					if(ValueStack[ValueStack.Depth-1].stmt!=null)CurrentSemanticValue.stmts.Add(ValueStack[ValueStack.Depth-1].stmt);
				}
					break;
				case 52:
				{
					// Appends the statement at Depth-1 to the list at Depth-2 in place when that
					// list exists.
					if(ValueStack[ValueStack.Depth-2].stmts!=null)ValueStack[ValueStack.Depth-2].stmts.Add(ValueStack[ValueStack.Depth-1].stmt);
				}
					break;
				case 53:
				{
					// An empty statement yields null.
					CurrentSemanticValue.stmt = null;
				}
					break;
				case 54:
				{ CurrentSemanticValue.stmt = ValueStack[ValueStack.Depth-1].stmt; }
					break;
				case 55:
				{ CurrentSemanticValue.type = new SType(STypes.Bool); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 56:
				{ CurrentSemanticValue.type = new SType(STypes.Integer); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 57:
				{ CurrentSemanticValue.type = new SType(STypes.Number); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 58:
				{ CurrentSemanticValue.type = new SType(STypes.String); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 59:
				{ CurrentSemanticValue.type = new SType(STypes.Path); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 60:
				{ CurrentSemanticValue.type = new SType(STypes.Regex); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 61:
				{ CurrentSemanticValue.type = new SType(STypes.Array); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 62:
				{ CurrentSemanticValue.type = new SType(STypes.Hash); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 63:
				{ CurrentSemanticValue.type = new SType(STypes.Function); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 64:
				{ CurrentSemanticValue.type = new SType(STypes.RuntimeEvaluate); CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 65:
				{ CurrentSemanticValue.type = ValueStack[ValueStack.Depth-1].type; CurrentSemanticValue.type.Location = LocationStack[LocationStack.Depth-1]; }
					break;
				case 66:
				{
					// Named function head: the name is at Depth-4 and the parameter list at
					// Depth-2. Phase 0 creates the function, makes it current and queues it; phase
					// 1 gets the same object back. PushFunction runs in both phases because action
					// 67 pops it in both.
					if(script.Phase==0){
						// Phase 0 stores only the parameter variables. Their defaults are added in
						// phase 1 by SetDefaultExpressions.
						SFunction func = new SFunction(script, ValueStack[ValueStack.Depth-4].str, ValueStack[ValueStack.Depth-2].vrds.Select(v=>v.Variable).ToList());
						func.Location = LocationStack[LocationStack.Depth-4];
						script.PushFunction(func);
						script.PushSyntax(func);
						CurrentSemanticValue.function = func;
					}
					else if(script.Phase==1){
						SFunction func = (SFunction)script.PopSyntax();
						// The defaults come from the FuncArg entries built in phase 1, where
						// action 73 carries the default expression. A false result only triggers
						// yyerrok; no message is written here.
						if(!func.SetDefaultExpressions(ValueStack[ValueStack.Depth-2].vrds.Select(v=>v.Default).ToArray())){
							yyerrok();
						}
						script.PushFunction(func);
						CurrentSemanticValue.function = func;
					}
				}
					break;
				case 67:
				{
					// Function body: Depth-2 is the head from action 66 and Depth-1 the block.
					// Phase 0 links block and function both ways. Phase 1 calls Setup once the
					// body has been fully parsed, and PopFunction in both phases ends the scope
					// opened by action 66.
					SFunction func = CurrentSemanticValue.function = ValueStack[ValueStack.Depth-2].function;
					if(script.Phase==0){
						ValueStack[ValueStack.Depth-1].block.ParentFunction = func;
						func.Block = ValueStack[ValueStack.Depth-1].block;
					}
					else if(script.Phase==1){
						func.Setup();
					}
					script.PopFunction();
					CurrentSemanticValue.function = func;
				}
					break;
				case 68:
				{
					// Anonymous function with parameters that may have defaults. Phase 0 wraps the
					// function in a value and that value in a reference expression, then queues
					// the wrapper. The second constructor argument is true here and in actions 70
					// and 115–117, where the value holds a function; the literal actions pass
					// false.
					if(script.Phase==0){
						SFunction func = new SFunction(script, ValueStack[ValueStack.Depth-2].vrds.Select(v=>v.Variable).ToList());
						func.Location = LocationStack[LocationStack.Depth-3];
						script.PushFunction(func);
						SExpressionReferenceValue ret = new SExpressionReferenceValue(new SValue(script, func){Location = LocationStack[LocationStack.Depth-3]}, true){Location = LocationStack[LocationStack.Depth-3]};
						script.PushSyntax(ret);
						//----
						CurrentSemanticValue.expr = ret;
					}
					else if(script.Phase==1){
						SExpressionReferenceValue ret = (SExpressionReferenceValue)script.PopSyntax();
						// Phase 1 applies defaults as action 66 does, then makes the function
						// current so the body is parsed inside it.
						if(!ret.Value.Function.SetDefaultExpressions(ValueStack[ValueStack.Depth-2].vrds.Select(v=>v.Default).ToArray())){
							yyerrok();
						}
						script.PushFunction(ret.Value.Function);
						//----
						CurrentSemanticValue.expr = ret;
					}
				}
					break;
				case 69:
				{
					// Close of an anonymous function. The wrapper from action 68 at Depth-2
					// becomes the result, and its function receives the block from Depth-1. The
					// cast matches because action 68 produces an SExpressionReferenceValue in both
					// phases.
					SFunction func = ((SExpressionReferenceValue)(CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-2].expr)).Value.Function;
					if(script.Phase==0){
						ValueStack[ValueStack.Depth-1].block.ParentFunction = func;
						func.Block = ValueStack[ValueStack.Depth-1].block;
					}
					else if(script.Phase==1){
						func.Setup();
					}
					script.PopFunction();
				}
					break;
				case 70:
				{
					if(script.Phase==0){
						// Anonymous function whose parameters come from a plain variable list at
						// Depth-2. That list is built only in phase 0 (actions 80–82), so it is
						// read only there and no defaults are set. The location is taken from
						// Depth-1.
						SFunction func = new SFunction(script, ValueStack[ValueStack.Depth-2].vrs);
						func.Location = LocationStack[LocationStack.Depth-1];
						script.PushFunction(func);
						SExpressionReferenceValue ret = new SExpressionReferenceValue(new SValue(script, func){Location = LocationStack[LocationStack.Depth-1]}, true){Location = LocationStack[LocationStack.Depth-1]};
						script.PushSyntax(ret);
						//----
						CurrentSemanticValue.expr = ret;
					}
					else if(script.Phase==1){
						SExpressionReferenceValue ret = (SExpressionReferenceValue)script.PopSyntax();
						script.PushFunction(ret.Value.Function);
						//----
						CurrentSemanticValue.expr = ret;
					}
				}
					break;
				case 71:
				{
					// Close for action 70, handled the same way as action 69.
					SFunction func = ((SExpressionReferenceValue)(CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-2].expr)).Value.Function;
					if(script.Phase==0){
						ValueStack[ValueStack.Depth-1].block.ParentFunction = func;
						func.Block = ValueStack[ValueStack.Depth-1].block;
					}
					else if(script.Phase==1){
						func.Setup();
					}
					script.PopFunction();
				}
					break;
				case 72:
				{
					// Parameter without a default: the variable gets the runtime-evaluated type
					// and the name's position.
					CurrentSemanticValue.vrd = new FuncArg(new SVariable(script, ValueStack[ValueStack.Depth-1].str, new SType(STypes.RuntimeEvaluate)), null);
					CurrentSemanticValue.vrd.Variable.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 73:
				{
					// Parameter with a default: Depth-3 is the name and Depth-1 the default. Phase
					// 0 passes null because the default expression is only built in phase 1. Phase
					// 1 keeps the expression and gives it the name's location, so default errors
					// point at the parameter.
					if(script.Phase==0){
						CurrentSemanticValue.vrd = new FuncArg(new SVariable(script, ValueStack[ValueStack.Depth-3].str, new SType(STypes.RuntimeEvaluate)), null);
						CurrentSemanticValue.vrd.Variable.Location = LocationStack[LocationStack.Depth-3];
					}
					else if(script.Phase==1){
						CurrentSemanticValue.vrd = new FuncArg(new SVariable(script, ValueStack[ValueStack.Depth-3].str, new SType(STypes.RuntimeEvaluate)), ValueStack[ValueStack.Depth-1].expr);
						CurrentSemanticValue.vrd.Variable.Location = LocationStack[LocationStack.Depth-3];
						CurrentSemanticValue.vrd.Default.Location = LocationStack[LocationStack.Depth-3];
					}
				}
					break;
				case 74:
				{
					CurrentSemanticValue.vrd = new FuncArg(new SVariable(script, ValueStack[ValueStack.Depth-1].str, new SType(STypes.RuntimeEvaluate)), null);
					CurrentSemanticValue.vrd.Variable.Location = LocationStack[LocationStack.Depth-1];
					// Parameter with IsAny set and no default.
					CurrentSemanticValue.vrd.Variable.IsAny = true;
				}
					break;
				case 75:
				{
					// Plain variable used by lists 80–82 and as the loop variable of actions 24
					// and 30. It is built in both phases.
					CurrentSemanticValue.vr = new SVariable(script, ValueStack[ValueStack.Depth-1].str, new SType(STypes.RuntimeEvaluate));
					CurrentSemanticValue.vr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 76:
				{
					CurrentSemanticValue.vr = new SVariable(script, ValueStack[ValueStack.Depth-1].str, new SType(STypes.RuntimeEvaluate));
					CurrentSemanticValue.vr.Location = LocationStack[LocationStack.Depth-1];
					CurrentSemanticValue.vr.IsAny = true;
				}
					break;
				case 77:
				{
					// Empty parameter list. Action 78 starts a list with one entry and action 79
					// appends the Depth-1 entry to the list at Depth-3 in place.
					CurrentSemanticValue.vrds = new List<FuncArg>();
				}
					break;
				case 78:
				{
					CurrentSemanticValue.vrds = new List<FuncArg>();
					CurrentSemanticValue.vrds.Add(ValueStack[ValueStack.Depth-1].vrd);
				}
					break;
				case 79:
				{
					ValueStack[ValueStack.Depth-3].vrds.Add(ValueStack[ValueStack.Depth-1].vrd);
				}
					break;
				case 80:
				{
					// Variable lists exist only in phase 0 and are left unassigned in phase 1.
					// This matches actions 70 and 111, which read them only in phase 0.
					if(script.Phase==0)CurrentSemanticValue.vrs = new List<SVariable>();
				}
					break;
				case 81:
				{
					if(script.Phase==0){
						CurrentSemanticValue.vrs = new List<SVariable>();
						CurrentSemanticValue.vrs.Add(ValueStack[ValueStack.Depth-1].vr);
					}
				}
					break;
				case 82:
				{
					if(script.Phase==0)ValueStack[ValueStack.Depth-3].vrs.Add(ValueStack[ValueStack.Depth-1].vr);
				}
					break;
				case 83:
				{
					if(script.Phase==0){
						// Property head: a function with only a name, taken from Depth-2. It is
						// queued in phase 0 and taken back in phase 1, and made current in both
						// phases so the getter and setter actions 87–90 can reach it through
						// script.CurrentFunction.
						SFunction func = new SFunction(script, ValueStack[ValueStack.Depth-2].str);
						func.Location = LocationStack[LocationStack.Depth-2];
						script.PushFunction(func);
						script.PushSyntax(func);
						CurrentSemanticValue.function = func;
					}
					else if(script.Phase==1){
						SFunction func = (SFunction)script.PopSyntax();
						script.PushFunction(func);
						CurrentSemanticValue.function = func;
					}
				}
					break;
				case 84:
				{
					// Property close: Depth-3 is the head from action 83. Setup runs in phase 1
					// after the getter and setter blocks have been attached, and PopFunction runs
					// in both phases.
					SFunction func = CurrentSemanticValue.function = ValueStack[ValueStack.Depth-3].function;
					if(script.Phase==1){
						func.Setup();
					}
					script.PopFunction();
					CurrentSemanticValue.function = func;
				}
					break;
				case 87:
				{
					// Getter marker: uses the function made current by action 83. In phase 0 a
					// second getter finds Block already set by action 88 and is reported. The
					// function is passed on to action 88 at Depth-2.
					SFunction func = script.CurrentFunction;
					if(script.Phase==0 && func.Block != null){
						script.Notifies.OutError(LocationStack[LocationStack.Depth-1], $"The property '{func.Name}' has have getter already.");
						yyerrok();
					}
					CurrentSemanticValue.function = func;
				}
					break;
				case 88:
				{
					SFunction func = ValueStack[ValueStack.Depth-2].function;
					if(script.Phase==0){
						// The getter block is attached in phase 0 only. Phase 1 works on the same
						// function and block objects, so nothing needs redoing.
						func.Block = ValueStack[ValueStack.Depth-1].block;
						ValueStack[ValueStack.Depth-1].block.ParentFunction = func;
					}
				}
					break;
				case 89:
				{
					// Setter marker: same check as action 87 but on SetterBlock, which action 90
					// sets in phase 0.
					SFunction func = script.CurrentFunction;
					if(script.Phase==0 && func.SetterBlock != null){
						script.Notifies.OutError(LocationStack[LocationStack.Depth-1], $"The property '{func.Name}' has have setter already.");
						yyerrok();
					}
					CurrentSemanticValue.function = func;
				}
					break;
				case 90:
				{
					SFunction func = ValueStack[ValueStack.Depth-2].function;
					if(script.Phase==0){
						// Attaches the setter block in phase 0 only and links it back to the
						// function.
						func.SetterBlock = ValueStack[ValueStack.Depth-1].block;
						ValueStack[ValueStack.Depth-1].block.ParentFunction = func;
					}
				}
					break;
				case 91:
				{
					// Variable definition without an initializer: created in phase 0 and queued,
					// then retrieved unchanged in phase 1.
					if(script.Phase==0){
						SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-1].str);
						variable.Location = LocationStack[LocationStack.Depth-1];
						SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
						define.Location = LocationStack[LocationStack.Depth-1];
						script.PushSyntax(define);
						CurrentSemanticValue.expr = define;
					}
					else if(script.Phase==1){
						SExpressionDefineVariable define = (SExpressionDefineVariable)script.PopSyntax();
						CurrentSemanticValue.expr = define;
					}
				}
					break;
				case 92:
				{
					if(script.Phase==0){
						// Definition with an initializer: the name is at Depth-3 and the
						// initializer at Depth-1. The initializer is set and validated only in
						// phase 1, where the expression exists.
						SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-3].str);
						variable.Location = LocationStack[LocationStack.Depth-3];
						SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
						define.Location = LocationStack[LocationStack.Depth-3];
						script.PushSyntax(define);
						CurrentSemanticValue.expr = define;
					}
					else if(script.Phase==1){
						SExpressionDefineVariable define = (SExpressionDefineVariable)script.PopSyntax();
						define.InitExpression = ValueStack[ValueStack.Depth-1].expr;
						define.CheckValid();
						CurrentSemanticValue.expr = define;
					}
				}
					break;
				case 93:
				{
					if(script.Phase==1){
						// Expression lists used by actions 15 and 27 are built only in phase 1:
						// action 93 makes an empty one, 94 starts one and 95 appends in place to
						// the list at Depth-3.
						CurrentSemanticValue.exprs = new List<SExpressionBase>();
					}
				}
					break;
				case 94:
				{
					if(script.Phase==1){
						CurrentSemanticValue.exprs = new List<SExpressionBase>();
						CurrentSemanticValue.exprs.Add(ValueStack[ValueStack.Depth-1].expr);
					}
				}
					break;
				case 95:
				{
					if(script.Phase==1){
						ValueStack[ValueStack.Depth-3].exprs.Add(ValueStack[ValueStack.Depth-1].expr);
					}
				}
					break;
				case 96:
				{
					if(script.Phase==1){
						// Array literal: the element list at Depth-2 comes from actions 97–100,
						// and the array is given the runtime-evaluated type.
						SExpressionArray array = new SExpressionArray(script, ValueStack[ValueStack.Depth-2].exprs, new SType(STypes.RuntimeEvaluate));
						array.Location = LocationStack[LocationStack.Depth-3];
						array.CheckValid();
						CurrentSemanticValue.expr = array;
					}
				}
					break;
				case 97:
				{
					if(script.Phase==1){
						CurrentSemanticValue.exprs = new List<SExpressionBase>();
					}
				}
					break;
				case 98:
				{
					if(script.Phase==1){
						// Passes the list at Depth-2 through, ignoring the last symbol.
						CurrentSemanticValue.exprs = ValueStack[ValueStack.Depth-2].exprs;
					}
				}
					break;
				case 99:
				{
					if(script.Phase==1){
						CurrentSemanticValue.exprs = new List<SExpressionBase>();
						CurrentSemanticValue.exprs.Add(ValueStack[ValueStack.Depth-1].expr);
					}
				}
					break;
				case 100:
				{
					if(script.Phase==1){
						ValueStack[ValueStack.Depth-3].exprs.Add(ValueStack[ValueStack.Depth-1].expr);
					}
				}
					break;
				case 101:
				case 102:
				{
					// Array error rules report a message only, without yyerrok.
					script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "Array syntax error.");
				}
					break;
				case 103:
				{
					// Class definition head with the name at Depth-2. Phase 0 queues two entries,
					// first the hash and then the define, and phase 1 pops them in that same
					// order; the casts (hash first, define second) only fit that order. The hash
					// is also registered in script.Objects under its name.
					if(script.Phase==0){
						SExpressionHash hash = new SExpressionHash(script);
						hash.Name = ValueStack[ValueStack.Depth-2].str;
						hash.Location = LocationStack[LocationStack.Depth-1];
						script.Objects.Add(ValueStack[ValueStack.Depth-2].str, hash);
						script.PushSyntax(hash);
						SExpressionBase defined = script.CurrentBlock.SearchVar(ValueStack[ValueStack.Depth-2].str, true, LocationStack[LocationStack.Depth-2]);
						// PushHash runs before the duplicate check, so the PopHash in the closing
						// action has a hash to remove.
						script.PushHash(hash);
						// ExprHash is taken from CurrentHash right after PushHash, so it is
						// whatever PushHash made current.
						hash.ExprHash = script.CurrentHash;
						if(defined != null){
							// The error is reported and the define is still pushed, so phase 1 pops
							// the same pair.
							script.Notifies.OutError(LocationStack[LocationStack.Depth-3], "Id '%s' has been defined.", ValueStack[ValueStack.Depth-2].str);
							yyerrok();
						}
						SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-2].str);
						variable.Location = LocationStack[LocationStack.Depth-2];
						SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
						define.Location = LocationStack[LocationStack.Depth-3];
						script.PushSyntax(define);
					}
					else if(script.Phase==1){
						SExpressionHash hash = (SExpressionHash)script.PopSyntax();
						// Phase 1 pushes the hash again so member actions 111–117 write into
						// CurrentHash. The define's initializer is the hash itself, and the define
						// goes up as exclass for action 104.
						script.PushHash(hash);
						SExpressionDefineVariable define = (SExpressionDefineVariable)script.PopSyntax();
						define.InitExpression = hash;
						define.CheckValid();
						CurrentSemanticValue.exclass = define;
					}
				}
					break;
				case 104:
				{
					// Class close: Depth-3 is the define from action 103. The hash is validated in
					// phase 1, after all members have been added, and PopHash runs in both phases
					// so the outer hash becomes current again.
					SExpressionDefineVariable define = ValueStack[ValueStack.Depth-3].exclass;
					if(script.Phase==1){
						((SExpressionHash)define.InitExpression).CheckValid();
					}
					script.PopHash();
					CurrentSemanticValue.expr = define;
				}
					break;
				case 105:
				{
					// Derived class head: the same two-entry sequence as action 103. The name is
					// at Depth-4, the duplicate message and define use Depth-5, and the hash
					// location is Depth-3.
					if(script.Phase==0){
						SExpressionHash hash = new SExpressionHash(script);
						hash.Name = ValueStack[ValueStack.Depth-4].str;
						hash.Location = LocationStack[LocationStack.Depth-3];
						script.Objects.Add(ValueStack[ValueStack.Depth-4].str, hash);
						script.PushSyntax(hash);
						SExpressionBase defined = script.CurrentBlock.SearchVar(ValueStack[ValueStack.Depth-4].str, true, LocationStack[LocationStack.Depth-4]);
						script.PushHash(hash);
						hash.ExprHash = script.CurrentHash;
						if(defined != null){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-5], "Id '%s' has been defined.", ValueStack[ValueStack.Depth-4].str);
							yyerrok();
						}
						SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-4].str);
						variable.Location = LocationStack[LocationStack.Depth-4];
						SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
						define.Location = LocationStack[LocationStack.Depth-5];
						script.PushSyntax(define);
					}
					else if(script.Phase==1){
						SExpressionHash hash = (SExpressionHash)script.PopSyntax();
						script.PushHash(hash);
						SExpressionDefineVariable define = (SExpressionDefineVariable)script.PopSyntax();
						define.InitExpression = hash;
						define.CheckValid();
						CurrentSemanticValue.exclass = define;
					}
				}
					break;
				case 106:
				{
					SExpressionDefineVariable define = ValueStack[ValueStack.Depth-3].exclass;
					if(script.Phase==1){
						// The base name at Depth-5 is looked up in phase 1 only, and the found
						// expression's Location is set to Depth-8. When nothing is found an error
						// is reported and SetBaseObjectHashExpression receives null. Validation
						// follows in every case.
						SExpressionBase baseObject = script.CurrentBlock.SearchVar(ValueStack[ValueStack.Depth-5].str, true, LocationStack[LocationStack.Depth-8]);
						if(baseObject != null){
							baseObject.Location = LocationStack[LocationStack.Depth-8];
						}
						else{
							script.Notifies.OutError(LocationStack[LocationStack.Depth-5], "No variable named '%s' is defined.", ValueStack[ValueStack.Depth-5].str);
							yyerrok();
						}
						((SExpressionHash)define.InitExpression).SetBaseObjectHashExpression(baseObject);
						((SExpressionHash)define.InitExpression).CheckValid();
					}
					script.PopHash();
					CurrentSemanticValue.expr = define;
				}
					break;
				case 111:
				{
					if(script.Phase==0){
						// Constructor: a function named "#CONSTRUCTOR#" with parameters from the
						// phase-0 variable list. It is stored in the current hash under a key
						// wrapping that same string, and a second constructor in one class is
						// reported and not stored. Unlike action 68, the wrapper here is built
						// with false.
						SFunction func = new SFunction(script, "#CONSTRUCTOR#", ValueStack[ValueStack.Depth-2].vrs);
						func.Location = LocationStack[LocationStack.Depth-3];
						script.PushFunction(func);
						SExpressionReferenceValue ret = new SExpressionReferenceValue(new SValue(script, func){Location = LocationStack[LocationStack.Depth-3]}, false){Location = LocationStack[LocationStack.Depth-3]};
						script.PushSyntax(ret);
						SExpressionReferenceValue constructorKey = new SExpressionReferenceValue(new SValue(script, "#CONSTRUCTOR#"), false);
						// A new key object is built for each check, so ContainsKey finds an
						// earlier constructor only if SExpressionReferenceValue keys compare by
						// what they wrap.
						if(script.CurrentHash.Elements.ContainsKey(constructorKey)){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-4], "The constructor has been defined already.");
							yyerrok();
						}
						else{
							script.CurrentHash.Elements[constructorKey] = ret;
						}
						//----
						CurrentSemanticValue.expr = ret;
					}
					else if(script.Phase==1){
						SExpressionReferenceValue ret = (SExpressionReferenceValue)script.PopSyntax();
						script.PushFunction(ret.Value.Function);
						//----
						CurrentSemanticValue.expr = ret;
					}
				}
					break;
				case 112:
				{
					// Constructor close: PopFunction runs first, before the block is linked. Any
					// phase other than 0 takes the else branch and runs Setup.
					script.PopFunction();
					SExpressionReferenceValue ret = (SExpressionReferenceValue)ValueStack[ValueStack.Depth-2].expr;
					if(script.Phase==0){
						ValueStack[ValueStack.Depth-1].block.ParentFunction = ret.Value.Function;
						ret.Value.Function.Block = ValueStack[ValueStack.Depth-1].block;
					}
					else{
						ret.Value.Function.Setup();
					}
				}
					break;
				case 113:
				{
					if(script.Phase==0){
						// Field member: the name is at Depth-4 and the initializer at Depth-2.
						// Phase 0 reserves the name with a placeholder expression so a repeated
						// name is caught; phase 1 writes the real initializer under a newly built
						// key with the same name.
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-4].str), false);
						if(script.CurrentHash.Elements.ContainsKey(member)){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-4], "The member named '%s' has been defined already.", ValueStack[ValueStack.Depth-4].str);
							yyerrok();
						}
						else{
							script.CurrentHash.Elements[member] = new SExpressionBase(ExpressionType.ReferenceValue);
						}
					}
					else if(script.Phase==1){
						script.CurrentHash.Elements[new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-4].str), false)] = ValueStack[ValueStack.Depth-2].expr;
					}
				}
					break;
				case 114:
				{
					if(script.Phase==0){
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-4].str), false);
						// Static field: same as action 113, but the key carries IsStatic in both
						// phases.
						member.IsStatic = true;
						if(script.CurrentHash.Elements.ContainsKey(member)){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-5], "The static member named '%s' has been defined already.", ValueStack[ValueStack.Depth-4].str);
							yyerrok();
						}
						else{
							script.CurrentHash.Elements[member] = new SExpressionBase(ExpressionType.ReferenceValue);
						}
					}
					else if(script.Phase==1){
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-4].str), false);
						member.IsStatic = true;
						script.CurrentHash.Elements[member] = ValueStack[ValueStack.Depth-2].expr;
					}
				}
					break;
				case 115:
				{
					SExpressionReferenceValue ret;
					if(script.Phase==0){
						// Member function or property: Depth-1 holds the function from action 67
						// or 84. Phase 0 wraps it, queues the wrapper and stores it under the
						// function's name unless the name is already present. Phase 1 pops the
						// same wrapper and writes it again under a fresh key.
						ret = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function){Location = LocationStack[LocationStack.Depth-1]}, true){Location = LocationStack[LocationStack.Depth-1]};
						script.PushSyntax(ret);
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function.Name), false);
						if(script.CurrentHash.Elements.ContainsKey(member)){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "The member named '%s' has been defined already.", ValueStack[ValueStack.Depth-1].function.Name);
							yyerrok();
						}
						else{
							script.CurrentHash.Elements[member] = ret;
						}
					}
					else if(script.Phase==1){
						ret = (SExpressionReferenceValue)script.PopSyntax();
						script.CurrentHash.Elements[new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function.Name), false)] = ret;
					}
				}
					break;
				case 116:
				{
					SExpressionReferenceValue ret;
					if(script.Phase==0){
						// Static member function. Phase 0 stores it with no duplicate check, so a
						// later static member with the same name overwrites the earlier entry when
						// the keys compare equal. Phase 1 compares the stored entry with this
						// member's own wrapper. With two static "f", phase 0 leaves the second
						// wrapper stored, so in phase 1 the first "f" sees a different entry and
						// reports the duplicate.
						ValueStack[ValueStack.Depth-1].function.IsStatic = true;
						ret = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function){Location = LocationStack[LocationStack.Depth-1]}, true){Location = LocationStack[LocationStack.Depth-1]};
						script.PushSyntax(ret);
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function.Name), false);
						member.IsStatic = true;
						script.CurrentHash.Elements[member] = ret;
					}
					else if(script.Phase==1){
						ret = (SExpressionReferenceValue)script.PopSyntax();
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function.Name), false);
						member.IsStatic = true;
						if(script.CurrentHash.Elements[member] != ret){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "The static member named '%s' has been defined already.", ValueStack[ValueStack.Depth-1].function.Name);
							yyerrok();
						}
						else{
							script.CurrentHash.Elements[member] = ret;
						}
					}
				}
					break;
				case 117:
				{
					SExpressionReferenceValue ret;
					if(script.Phase==0){
						// Same handling as action 115 for another member form.
						ret = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function){Location = LocationStack[LocationStack.Depth-1]}, true){Location = LocationStack[LocationStack.Depth-1]};
						script.PushSyntax(ret);
						SExpressionReferenceValue member = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function.Name), false);
						if(script.CurrentHash.Elements.ContainsKey(member)){
							script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "The member named '%s' has been defined already.", ValueStack[ValueStack.Depth-1].function.Name);
							yyerrok();
						}
						else{
							script.CurrentHash.Elements[member] = ret;
						}
					}
					else if(script.Phase==1){
						ret = (SExpressionReferenceValue)script.PopSyntax();
						script.CurrentHash.Elements[new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].function.Name), false)] = ret;
					}
				}
					break;
				case 118:
				case 119:
				{
					// Class error rules report a message only.
					script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "Class syntax error.");
				}
					break;
				case 120:
				{
					// Hash literal open: phase 0 creates the hash, makes it current so entries
					// 127–128 are stored in it, and queues it. Phase 1 retrieves it and makes it
					// current again. Action 121 validates it in phase 1 and pops it in both
					// phases.
					if(script.Phase==0){
						SExpressionHash hash = new SExpressionHash(script, new SType(STypes.RuntimeEvaluate));
						hash.Location = LocationStack[LocationStack.Depth-1];
						script.PushHash(hash);
						script.PushSyntax(hash);
						CurrentSemanticValue.exhash = hash;
					}
					else if(script.Phase==1){
						SExpressionHash hash = (SExpressionHash)script.PopSyntax();
						script.PushHash(hash);
						CurrentSemanticValue.exhash = hash;
					}
				}
					break;
				case 121:
				{
					SExpressionHash hash = ValueStack[ValueStack.Depth-3].exhash;
					if(script.Phase==1){
						hash.CheckValid();
					}
					script.PopHash();
					CurrentSemanticValue.exhash = hash;
				}
					break;
				case 122:
				{
					if(script.Phase==0){
						// Another hash form: created and queued in phase 0 and retrieved in phase
						// 1, but never made current. The location comes from Depth-2.
						SExpressionHash hash = new SExpressionHash(script, new SType(STypes.RuntimeEvaluate));
						hash.Location = LocationStack[LocationStack.Depth-2];
						script.PushSyntax(hash);
						CurrentSemanticValue.exhash = hash;
					}
					else if(script.Phase==1){
						SExpressionHash hash = (SExpressionHash)script.PopSyntax();
						CurrentSemanticValue.exhash = hash;
					}
				}
					break;
				case 127:
				case 128:
				{
					// Key-value entry: the key string is at Depth-3 and the value at Depth-1.
					// Phase 0 reserves the key with a placeholder and phase 1 stores the value
					// expression. There is no duplicate check, so a repeated key is simply written
					// again.
					if(script.Phase==0){
						script.CurrentHash.Elements[new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-3].str), false)] = new SExpressionBase(ExpressionType.ReferenceValue);
					}
					else if(script.Phase==1){
						script.CurrentHash.Elements[new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-3].str), false)] = ValueStack[ValueStack.Depth-1].expr;
					}
				}
					break;
				case 129:
				case 130:
				{
					// Hash error rules report a message only.
					script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "Hash syntax error.");
				}
					break;
				case 131:
				{
					// Tuple assignment: Depth-4 is the target list (built in phase 0 by actions
					// 132–139) and Depth-1 the right-hand expression. Phase 0 builds and validates
					// the targets and queues the assignment. The other phase takes it back, sets
					// the expression and calls Setup.
					if(script.Phase==0){
						SExpressionTupleAssign exasn = new SExpressionTupleAssign(script, ValueStack[ValueStack.Depth-4].tplasgs.ToArray());
						exasn.Location = LocationStack[LocationStack.Depth-5];
						exasn.CheckValid();
						script.PushSyntax(exasn);
						CurrentSemanticValue.expr = exasn;
					}
					else{
						SExpressionTupleAssign exasn = (SExpressionTupleAssign)script.PopSyntax();
						exasn.Expression = ValueStack[ValueStack.Depth-1].expr;
						exasn.Setup();
						CurrentSemanticValue.expr = exasn;
					}
				}
					break;
				case 132:
				{
					if(script.Phase==0){
						// Target lists are built only in phase 0, which is the only phase in which
						// action 131 reads them.
						CurrentSemanticValue.tplasgs = new List<SExpressionTupleAssign.Node>();
					}
				}
					break;
				case 133:
				{
					if(script.Phase==0){
						CurrentSemanticValue.tplasgs = new List<SExpressionTupleAssign.Node>();
						CurrentSemanticValue.tplasgs.Add(ValueStack[ValueStack.Depth-1].tplasge);
					}
				}
					break;
				case 134:
				{
					if(script.Phase==0){
						CurrentSemanticValue.tplasgs = ValueStack[ValueStack.Depth-3].tplasgs;
						CurrentSemanticValue.tplasgs.Add(ValueStack[ValueStack.Depth-1].tplasge);
					}
				}
					break;
				case 135:
				{
					if(script.Phase==0){
						// Target taken from a name at Depth-1.
						CurrentSemanticValue.tplasge = new SExpressionTupleAssign.Node(ValueStack[ValueStack.Depth-1].str);
						CurrentSemanticValue.tplasge.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 136:
				{
					if(script.Phase==0){
						// Target with a count expression: phase 0 creates the node with a
						// placeholder variable reference and queues it. The other phase pops it
						// and sets CountExpression from Depth-2, changing the same node already
						// held in the tuple's target list.
						SExpressionReferenceVariable refv = new SExpressionReferenceVariable(new SVariable(script), false);
						refv.Location = LocationStack[LocationStack.Depth-4];
						CurrentSemanticValue.tplasge = new SExpressionTupleAssign.Node(ValueStack[ValueStack.Depth-4].str, refv);
						CurrentSemanticValue.tplasge.Location = LocationStack[LocationStack.Depth-4];
						script.PushSyntax(CurrentSemanticValue.tplasge);
					}
					else{
						((SExpressionTupleAssign.Node)script.PopSyntax()).CountExpression = ValueStack[ValueStack.Depth-2].expr;
					}
				}
					break;
				case 137:
				{
					if(script.Phase==0){
						// Target from the name at Depth-2 with null as the second argument.
						CurrentSemanticValue.tplasge = new SExpressionTupleAssign.Node(ValueStack[ValueStack.Depth-2].str, null);
						CurrentSemanticValue.tplasge.Location = LocationStack[LocationStack.Depth-2];
					}
				}
					break;
				case 138:
				{
					if(script.Phase==0){
						// Targets built from a flag: action 138 passes false and action 139 passes
						// true.
						CurrentSemanticValue.tplasge = new SExpressionTupleAssign.Node(false);
						CurrentSemanticValue.tplasge.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 139:
				{
					if(script.Phase==0){
						CurrentSemanticValue.tplasge = new SExpressionTupleAssign.Node(true);
						CurrentSemanticValue.tplasge.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 140:
				{
					// Literal constants are built in both phases because they need no name lookup,
					// and are wrapped with the flag false.
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].fv), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 141:
				{
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].str), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 142:
				{
					SValue fsv = new SValue(script);
					// If the interpolation string cannot be set, the error is reported, but an
					// expression holding the value is still produced so the enclosing action
					// receives something non-null.
					if(!fsv.SetInterpolationString(ValueStack[ValueStack.Depth-1].fstr))
					{
						script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "Invalid interpolation string litteral.");
						yyerrok();
					}
					CurrentSemanticValue.expr = new SExpressionReferenceValue(fsv, false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 143:
				{
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].regex), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 144:
				{
					if(script.Phase==1){
						// Special-variable reference built in phase 1. If CheckValid fails, only
						// yyerrok is called here.
						CurrentSemanticValue.expr = new SExpressionReferenceVariable(script, SExpressionReferenceVariable.SpecialVariable.Dol);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
						if(!CurrentSemanticValue.expr.CheckValid()){
							yyerrok();
						}
					}
				}
					break;
				case 145:
				{
					if(script.Phase==1){
						// The enum value is the token's integer added to Dol0's numeric value. For
						// example iv = 2 gives (int)Dol0 + 2, so the members meant for this form
						// must follow Dol0 with consecutive values.
						CurrentSemanticValue.expr = new SExpressionReferenceVariable(script, (SExpressionReferenceVariable.SpecialVariable)((int)SExpressionReferenceVariable.SpecialVariable.Dol0 + ValueStack[ValueStack.Depth-1].iv));
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 146:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressionReferenceVariable(script, SExpressionReferenceVariable.SpecialVariable.DolAll);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 147:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressionReferenceVariable(script, SExpressionReferenceVariable.SpecialVariable.DolCount);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 148:
				{
					if(script.Phase==1){
						// Reference through the expression at Depth-2 between two enclosing
						// symbols, built with the flag true. Action 149 is the same without the
						// flag.
						CurrentSemanticValue.expr = new SExpressionReferenceVariable(script, ValueStack[ValueStack.Depth-2].expr, true);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-3];
						if(!CurrentSemanticValue.expr.CheckValid()){
							yyerrok();
						}
					}
				}
					break;
				case 149:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressionReferenceVariable(script, ValueStack[ValueStack.Depth-2].expr);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-3];
						if(!CurrentSemanticValue.expr.CheckValid()){
							yyerrok();
						}
					}
				}
					break;
				case 150:
				{
					// Actions 150 and 151 wrap the integers 1 and 0. Action 152 wraps a value
					// built from the script alone.
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script, 1), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 151:
				{
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script, 0), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 152:
				{
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 153:
				{
					if(script.Phase==1){
						// Reference to the current object, built and checked in phase 1.
						SExpressionReferenceVariable thisv = new SExpressionReferenceVariable(script, SExpressionReferenceVariable.SpecialVariable.This);
						thisv.Location = LocationStack[LocationStack.Depth-1];
						if(!thisv.CheckValid()){
							yyerrok();
						}
						CurrentSemanticValue.expr = thisv;
					}
				}
					break;
				case 154:
				{
					CurrentSemanticValue.expr = new SExpressionReferenceValue(new SValue(script, ValueStack[ValueStack.Depth-1].path), false);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 155:
				{
					// Environment-variable reference by name, built in both phases.
					CurrentSemanticValue.expr = new SExpressionReferenceEnvironmentVariable(ValueStack[ValueStack.Depth-1].str);
					CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
				}
					break;
				case 156:
				{
					if(script.Phase==1){
						// Grouped expression: the inner expression is passed up unchanged.
						CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr;	// When used as a group.
					}
				}
					break;
				case 157:
				{
					if(script.Phase==1){
						// Name lookups run only in phase 1, after phase 0 has created the
						// definitions. If nothing is found, a placeholder reference with a fresh
						// variable is used so the enclosing actions still get a non-null
						// expression. The Location of whatever SearchVar returned is then set to
						// this use site.
						SExpressionBase refv = script.CurrentBlock.SearchVar(ValueStack[ValueStack.Depth-1].str, true, LocationStack[LocationStack.Depth-1]);
						if(refv != null)
							CurrentSemanticValue.expr = refv;
						else{
							SExpressionReferenceVariable undefined = new SExpressionReferenceVariable(new SVariable(script), false);
							undefined.Location = LocationStack[LocationStack.Depth-1];
							CurrentSemanticValue.expr = undefined;
							script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "No variable named '%s' is defined.", ValueStack[ValueStack.Depth-1].str);
							yyerrok();
						}
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
					}
				}
					break;
				case 158:
				{
					// Global-variable reference works only from syntax version 16. Below that, an
					// error is reported and a placeholder is produced in both phases. The lookup
					// itself uses the prefix's position at Depth-2.
					if(script.CurrentSyntaxVersion >= 16){
						if(script.Phase==1){
							SExpressionBase refv = script.CurrentBlock.SearchGlobalVar(ValueStack[ValueStack.Depth-1].str, LocationStack[LocationStack.Depth-2]);
							if(refv != null)
								CurrentSemanticValue.expr = refv;
							else{
								SExpressionReferenceVariable undefined = new SExpressionReferenceVariable(new SVariable(script), true);
								undefined.Location = LocationStack[LocationStack.Depth-1];
								CurrentSemanticValue.expr = undefined;
								script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "No global variable named '%s' is defined.", ValueStack[ValueStack.Depth-1].str);
								yyerrok();
							}
							CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
						}
					}
					else{
						SExpressionReferenceVariable refv = new SExpressionReferenceVariable(new SVariable(script), true);
						refv.Location = LocationStack[LocationStack.Depth-1];
						CurrentSemanticValue.expr = refv;
						script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "The syntax error in this version.");
						yyerrok();
					}
				}
					break;
				case 159:
				{
					if(script.Phase==1){
						// Indexer: the target is at Depth-4 and the index at Depth-2; the location
						// is the opening bracket at Depth-3.
						SExpressionIndexer indexer = new SExpressionIndexer(script, ValueStack[ValueStack.Depth-4].expr, ValueStack[ValueStack.Depth-2].expr);
						indexer.Location = LocationStack[LocationStack.Depth-3];
						indexer.CheckValid();
						CurrentSemanticValue.expr = indexer;
					}
				}
					break;
				case 160:
				{
					if(script.Phase==1){
						// Property access: the object is at Depth-3 and the name at Depth-1.
						SExpressionPropertyReference property = new SExpressionPropertyReference(script, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].str);
						property.Location = LocationStack[LocationStack.Depth-1];
						property.CheckValid();
						CurrentSemanticValue.expr = property;
					}
				}
					break;
				case 161:
				{
					if(script.Phase==1){
						// Static property on the SystemObjectType of the type at Depth-3.
						SExpressionStaticPropertyReference property = new SExpressionStaticPropertyReference(script, ValueStack[ValueStack.Depth-3].type.SystemObjectType, ValueStack[ValueStack.Depth-1].str);
						property.Location = LocationStack[LocationStack.Depth-1];
						property.CheckValid();
						CurrentSemanticValue.expr = property;
					}
				}
					break;
				case 162:
				{
					if(script.Phase==1){
						// Call: the callee is at Depth-4 and the arguments at Depth-2. The
						// argument list is null when empty (action 168).
						SExpressionFunctionCall call = new SExpressionFunctionCall(script, ValueStack[ValueStack.Depth-4].expr);
						call.Location = LocationStack[LocationStack.Depth-3];
						call.SetArguments(ValueStack[ValueStack.Depth-2].exprs);
						call.CheckValid();
						CurrentSemanticValue.expr = call;
					}
				}
					break;
				case 163:
				{
					if(script.Phase==1){
						// Member call: the object is at Depth-6, the member name at Depth-4 and
						// the arguments at Depth-2.
						SExpressionMemberFunctionCall call = new SExpressionMemberFunctionCall(script, ValueStack[ValueStack.Depth-6].expr, ValueStack[ValueStack.Depth-4].str);
						call.Location = LocationStack[LocationStack.Depth-4];
						call.SetArguments(ValueStack[ValueStack.Depth-2].exprs);
						call.CheckValid();
						CurrentSemanticValue.expr = call;
					}
				}
					break;
				case 164:
				{
					if(script.Phase==1){
						// Base member call: the base reference is built and checked here, not
						// taken from the stack; Depth-6 gives its position.
						SExpressionReferenceVariable basev = new SExpressionReferenceVariable(script, SExpressionReferenceVariable.SpecialVariable.Base);
						basev.Location = LocationStack[LocationStack.Depth-6];
						basev.CheckValid();
						SExpressionBaseMemberFunctionCall call = new SExpressionBaseMemberFunctionCall(script, basev, ValueStack[ValueStack.Depth-4].str);
						call.Location = LocationStack[LocationStack.Depth-4];
						call.SetArguments(ValueStack[ValueStack.Depth-2].exprs);
						call.CheckValid();
						CurrentSemanticValue.expr = call;
					}
				}
					break;
				case 165:
				{
					if(script.Phase==1){
						// Static member call on the SystemObjectType of the type at Depth-6.
						SExpressionStaticMemberFunctionCall call = new SExpressionStaticMemberFunctionCall(script, ValueStack[ValueStack.Depth-6].type.SystemObjectType, ValueStack[ValueStack.Depth-4].str);
						call.Location = LocationStack[LocationStack.Depth-4];
						call.SetArguments(ValueStack[ValueStack.Depth-2].exprs);
						call.CheckValid();
						CurrentSemanticValue.expr = call;
					}
				}
					break;
				case 166:
				{
					// New from a type. Phase 0 queues an unfilled object, which phase 1 pops and
					// completes with the type from Depth-4 and the arguments from Depth-2. The two
					// ifs cannot both run because script.Phase holds one value.
					if(script.Phase==0){
						SExpressionNew newexpr = new SExpressionNew(script);
						newexpr.Location = LocationStack[LocationStack.Depth-5];
						script.PushSyntax(newexpr);
						CurrentSemanticValue.expr = newexpr;
					}
					if(script.Phase==1){
						SExpressionNew newexpr = (SExpressionNew)script.PopSyntax();
						newexpr.SetTypeNew(ValueStack[ValueStack.Depth-4].type);
						newexpr.SetArguments(ValueStack[ValueStack.Depth-2].exprs);
						newexpr.CheckValid();
						CurrentSemanticValue.expr = newexpr;
					}
				}
					break;
				case 167:
				{
					if(script.Phase==0){
						SExpressionNew newexpr = new SExpressionNew(script);
						newexpr.Location = LocationStack[LocationStack.Depth-5];
						script.PushSyntax(newexpr);
						CurrentSemanticValue.expr = newexpr;
					}
					if(script.Phase==1){
						SExpressionNew newexpr = (SExpressionNew)script.PopSyntax();
						// New from an object expression at Depth-4, with the same queueing as
						// action 166.
						newexpr.SetObjectNew(ValueStack[ValueStack.Depth-4].expr);
						newexpr.SetArguments(ValueStack[ValueStack.Depth-2].exprs);
						newexpr.CheckValid();
						CurrentSemanticValue.expr = newexpr;
					}
				}
					break;
				case 168:
				{
					if(script.Phase==1){
						// An empty argument list is null, not an empty list, so consumers of exprs
						// receive null.
						CurrentSemanticValue.exprs = null;
					}
				}
					break;
				case 169:
				{
					if(script.Phase==1){
						CurrentSemanticValue.exprs = ValueStack[ValueStack.Depth-1].exprs;
					}
				}
					break;
				case 170:
				{
					if(script.Phase==1){
						// Starts a new list for a single argument. Action 171 appends to the list
						// at Depth-3 in place and passes the same list up.
						List<SExpressionBase> subexprs = new List<SExpressionBase>();
						subexprs.Add(ValueStack[ValueStack.Depth-1].expr);
						CurrentSemanticValue.exprs = subexprs;
					}
				}
					break;
				case 171:
				{
					if(script.Phase==1){
						ValueStack[ValueStack.Depth-3].exprs.Add(ValueStack[ValueStack.Depth-1].expr);
						CurrentSemanticValue.exprs = ValueStack[ValueStack.Depth-3].exprs;
					}
				}
					break;
				case 172:
				{
					if(script.Phase==1){
						// An optional expression that is absent is null.
						CurrentSemanticValue.expr = null;
					}
				}
					break;
				case 173:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr;
					}
				}
					break;
				case 174:
				{
					if(script.Phase==1){
						// Action 174 makes a one-element list and action 175 a two-element list
						// from Depth-3 and Depth-1.
						CurrentSemanticValue.exprs = new List<SExpressionBase>();
						CurrentSemanticValue.exprs.Add(ValueStack[ValueStack.Depth-1].expr);
					}
				}
					break;
				case 175:
				{
					if(script.Phase==1){
						CurrentSemanticValue.exprs = new List<SExpressionBase>();
						CurrentSemanticValue.exprs.Add(ValueStack[ValueStack.Depth-3].expr);
						CurrentSemanticValue.exprs.Add(ValueStack[ValueStack.Depth-1].expr);
					}
				}
					break;
				case 176:
				{
					// This form is reported as an error from syntax version 16 on, but the value
					// is still passed up and yyerrok is not called.
					if(script.CurrentSyntaxVersion >= 16){
						script.Notifies.OutError(LocationStack[LocationStack.Depth-1], "The syntax error in this version.");
					}
					CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr;
				}
					break;
				case 177:
				{ CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr; }
					break;
				case 178:
				{ CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].exhash; }
					break;
				case 179:
				{ CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr; }
					break;
				case 180:
				{ CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr; }
					break;
				case 181:
				{
					if(script.Phase==1){
						// Command expression from a string; action 182 builds one from an
						// expression instead.
						CurrentSemanticValue.expr = new SExpressionCommand(script, ValueStack[ValueStack.Depth-1].str);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 182:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressionCommand(script, ValueStack[ValueStack.Depth-1].expr);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 183:
				{
					if(script.Phase==1){
						// Unary operators use only the first operand slot and pass null for the
						// other two. Postfix forms take the location from Depth-1, prefix forms
						// from the operator at Depth-2.
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.PostfixPlus2, ValueStack[ValueStack.Depth-2].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 184:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.PostfixMinus2, ValueStack[ValueStack.Depth-2].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-1];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 185:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.PrefixPlus2, ValueStack[ValueStack.Depth-1].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 186:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.PrefixMinus2, ValueStack[ValueStack.Depth-1].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 187:
				{
					if(script.Phase==1){
						// Cast: the type is at Depth-3 and the operand at Depth-1; the location is
						// the type's.
						CurrentSemanticValue.expr = new SExpressionCast(script, ValueStack[ValueStack.Depth-1].expr, ValueStack[ValueStack.Depth-3].type){Location = LocationStack[LocationStack.Depth-3]};
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 188:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.PrefixMinus, ValueStack[ValueStack.Depth-1].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 189:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Not, ValueStack[ValueStack.Depth-1].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 190:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.BitsNot, ValueStack[ValueStack.Depth-1].expr, null, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 191:
				{
					if(script.Phase==1){
						// Binary operators: the left operand is at Depth-3, the right at Depth-1,
						// and the location is the operator at Depth-2. The third operand slot is
						// used only by the ternary in action 226.
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Mul, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 192:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Div, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 193:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Mod, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 194:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Plus, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 195:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Minus, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 196:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Less, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 197:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.LessEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 198:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Great, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 199:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.GreatEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 200:
				{
					if(script.Phase==1){
						// Type test: the value at Depth-3 is tested against the type at Depth-1.
						CurrentSemanticValue.expr = new SExpressionIsType(ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].type);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 201:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Equal, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 202:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.NotEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 203:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.And, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 204:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Xor, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 205:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Or, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 206:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.ShiftL, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 207:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.ShiftR, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 208:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.CAnd, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 209:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.COr, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 210:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.In, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 211:
				{ //Perlstyle
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Match, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 212:
				{
					if(script.Phase==1){
						// Assignment to a bare name (Depth-3) that defines the variable when no
						// existing one is found. Below version 16 the lookup is SearchVar, from 16
						// it is DefSearchVar. For example "x = 1" with no x found yields a define
						// with initializer 1, while a later "x = 2" finds x and becomes an Assign.
						if(script.CurrentSyntaxVersion < 16){
							SExpressionBase refv = script.CurrentBlock.SearchVar(ValueStack[ValueStack.Depth-3].str, true, LocationStack[LocationStack.Depth-3]);
							if(refv != null){
								refv.CheckValid();
								SExpressions assign = new SExpressions(script, ExpressionType.Assign, refv, ValueStack[ValueStack.Depth-1].expr, null);
								assign.Location = LocationStack[LocationStack.Depth-2];
								assign.CheckValid();
								CurrentSemanticValue.expr = assign;
							}
							else{
								SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-3].str);
								variable.Location = LocationStack[LocationStack.Depth-3];
								SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
								define.Location = LocationStack[LocationStack.Depth-2];
								define.InitExpression = ValueStack[ValueStack.Depth-1].expr;
								define.CheckValid();
								CurrentSemanticValue.expr = define;
							}
						}
						else{
							SExpressionBase refv = script.CurrentBlock.DefSearchVar(ValueStack[ValueStack.Depth-3].str, true, LocationStack[LocationStack.Depth-3]);
							if(refv != null){
								refv.CheckValid();
								SExpressions assign = new SExpressions(script, ExpressionType.Assign, refv, ValueStack[ValueStack.Depth-1].expr, null);
								assign.Location = LocationStack[LocationStack.Depth-2];
								assign.CheckValid();
								CurrentSemanticValue.expr = assign;
							}
							else{
								SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-3].str);
								variable.Location = LocationStack[LocationStack.Depth-3];
								SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
								define.Location = LocationStack[LocationStack.Depth-2];
								define.InitExpression = ValueStack[ValueStack.Depth-1].expr;
								define.CheckValid();
								CurrentSemanticValue.expr = define;
							}
						}
					}
				}
					break;
				case 213:
				{
					if(script.Phase==1){
						// Global assignment: reported as an error below version 16. From 16 on it
						// assigns to an existing global; otherwise it reports an error and yields
						// a define with no initializer, so the parent still gets an expression.
						if(script.CurrentSyntaxVersion < 16){
							SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-3].str);
							variable.Location = LocationStack[LocationStack.Depth-3];
							SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
							define.Location = LocationStack[LocationStack.Depth-2];
							CurrentSemanticValue.expr = define;
							script.Notifies.OutError(LocationStack[LocationStack.Depth-2], "The syntax error in this version.");
							yyerrok();
						}
						else{
							SExpressionBase refv = script.CurrentBlock.SearchGlobalVar(ValueStack[ValueStack.Depth-3].str, LocationStack[LocationStack.Depth-3]);
							if(refv != null){
								refv.CheckValid();
								SExpressions assign = new SExpressions(script, ExpressionType.Assign, refv, ValueStack[ValueStack.Depth-1].expr, null);
								assign.Location = LocationStack[LocationStack.Depth-1];
								assign.CheckValid();
								CurrentSemanticValue.expr = assign;
							}
							else{
								SVariable variable = new SVariable(script, ValueStack[ValueStack.Depth-3].str);
								variable.Location = LocationStack[LocationStack.Depth-3];
								SExpressionDefineVariable define = new SExpressionDefineVariable(script, variable);
								define.Location = LocationStack[LocationStack.Depth-2];
								script.Notifies.OutError(LocationStack[LocationStack.Depth-3], "No global variable named '%s' is defined.", ValueStack[ValueStack.Depth-3].str);
								yyerrok();
								CurrentSemanticValue.expr = define;
							}
						}
					}
				}
					break;
				case 214:
				{
					if(script.Phase==1){
						// Plain and compound assignments (actions 214–224) to any target
						// expression, with target at Depth-3 and value at Depth-1.
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Assign, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 215:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.MulEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 216:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.DivEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 217:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.ModEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 218:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.PlusEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 219:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.MinusEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 220:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.AndEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 221:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.OrEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 222:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.XorEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 223:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.ShiftLEqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 224:
				{
					if(script.Phase==1){
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.ShiftREqual, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 225:
				{
					if(script.Phase==1){
						// FalseCombine operator with the same operand layout as the other binary
						// operators.
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.FalseCombine, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr, null);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-2];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 226:
				{
					if(script.Phase==1){
						// Ternary: the condition is at Depth-5, the first branch at Depth-3 and
						// the second at Depth-1; the location is the symbol at Depth-4.
						CurrentSemanticValue.expr = new SExpressions(script, ExpressionType.Ternary, ValueStack[ValueStack.Depth-5].expr, ValueStack[ValueStack.Depth-3].expr, ValueStack[ValueStack.Depth-1].expr);
						CurrentSemanticValue.expr.Location = LocationStack[LocationStack.Depth-4];
						CurrentSemanticValue.expr.CheckValid();
					}
				}
					break;
				case 227:
				{ CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr; }
					break;
				case 228:
				{
					// Bracketed expression: the inner expression at Depth-2 is passed up in phase
					// 1.
					if(script.Phase==1){CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-2].expr;}
				}
					break;
			}
		}
#pragma warning restore 162
	}
}
