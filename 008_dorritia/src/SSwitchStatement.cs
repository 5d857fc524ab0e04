/*
 * Runs a script switch. While parsing, each case, default or mutch label checks itself against the
 * enclosing switch and registers there. Assigning the switch body records where each label sits in
 * the body's statement list. At run time the switch evaluates its case expressions and looks up
 * the switch value among them, then tries the mutch conditions in order, then the default. It runs
 * the body from the chosen statement index as its own interpreter block, pushed before running and
 * popped afterwards.
 */
using System;
using System.Collections.Generic;

namespace dorritia
{
    public class SSwitchStatement : SStatementBase
    {
        protected Script _script;

        protected SExpressionBase _expr;
        protected SBlockStatement _block;
        protected SCaseOrDefaultStatement _default;
        /// <summary>
        /// Keyed by the case's expression node, not by its value; the values are computed again on
        /// each Run.
        /// </summary>
        protected Dictionary<SExpressionBase, SCaseOrDefaultStatement> _cases = new Dictionary<SExpressionBase, SCaseOrDefaultStatement>();
        /// <summary>
        /// Conditional labels, tried in the order they were added when no plain case value matches.
        /// </summary>
        protected List<SCaseOrDefaultStatement> _mutches = new List<SCaseOrDefaultStatement>();

        public SSwitchStatement(Script script, SExpressionBase expr) : base(StatementType.Switch)
        {
            _script = script;
            _expr = expr;
        }
        
        public SExpressionBase Expr { get { return _expr; } }
        public SBlockStatement Block
        {
            get
            {
                return _block;
            }
            set
            {
                _block = value;
                // Addresses come from the statements in the block at this moment, so the labels
                // must already be in the block; any label added later keeps address -1.
                SetCaseOrDefaultAddresses();
            }
        }

        /// <summary>
        /// Returns false and reports an error when the case expression node is already registered
        /// or a default already exists.
        /// </summary>
        public bool AddCase(SCaseOrDefaultStatement caseStatement)
        {
            if (!caseStatement.IsDefault) {
                if (!_cases.ContainsKey(caseStatement.Expr)) {
                    _cases[caseStatement.Expr] = caseStatement;
                    return true;
                }
            }
            else if (_default==null) {
                _default = caseStatement;
                return true;
            }
            _script.Notifies.OutError(this, "Multiple define default statement.");
            return false;
        }

        public void AddMutch(SCaseOrDefaultStatement caseStatement)
        {
            _mutches.Add(caseStatement);
        }

        /// <summary>
        /// Gives each case or default label its zero-based index in the block, counting every
        /// statement. Example: statements [a, case 1, b, default] give the case 1 and the default
        /// 3.
        /// </summary>
        void SetCaseOrDefaultAddresses()
        {
            int c = 0;
            foreach (var s in _block.Statements) {
                if (s.Type == StatementType.CaseOrDefault) {
                    ((SCaseOrDefaultStatement)s).StatementAddress = c;
                }
                ++c;
            }
        }

        public override void Run(Interpreter interpreter)
        {
            int startAddress = -1;

            interpreter.Polling(this);

            // Case values are keyed by the evaluated object, so matching uses that value's own
            // Equals: a boxed int 2 matches int 2 but not a double 2.0.
            Dictionary<object, SCaseOrDefaultStatement> caseDict = new Dictionary<object, SCaseOrDefaultStatement>();
            foreach (var c in _cases)
            {
                object v = c.Key.GetResult(interpreter).Value;
                // If two cases evaluate to the same value, the one stored last wins.
                caseDict[v] = c.Value;
            }

            SValue value = _expr.GetResult(interpreter);
            object o = value.Value;
            if (caseDict.ContainsKey(o)) {
                startAddress = caseDict[o].StatementAddress;
            }
            else if (_mutches.Count > 0)
            {
                // Exposes the switch value to the mutch conditions through the script before they
                // are evaluated; the first condition that yields true wins.
                interpreter.Script.CurrentSwitchValue.CopyFrom(value);
                foreach (var m in _mutches) {
                    if (m.Expr.GetResult(interpreter).Bool) {
                        startAddress = m.StatementAddress;
                        break;
                    }
                }
            }

            // Also reached when the matched label has no address (-1), so such a match falls back
            // to the default; with no default the body is skipped entirely.
            if (startAddress<0) {
                if (_default!=null) {
                    startAddress = _default.StatementAddress;
                }
                else {
                    return;
                }
            }

            interpreter.PushBlock(_block);
            _block.SetStack(interpreter);
            try {
                _block.SetStartStatementAddress(startAddress);
                _block.Run(interpreter);
            }
            catch (SReturnException ) {
                // A return leaves the switch as well, so the block is popped before the exception
                // goes on to the caller.
                interpreter.PopBlock();
                throw;
            }
            catch (SBreakOrContinueException e) {
                // Continue belongs to an enclosing loop and is passed on. Break ends only this
                // switch, so it is swallowed and control reaches the final pop.
                if (e.IsContinue) {
                    interpreter.PopBlock();
                    throw;
                }
            }
            interpreter.PopBlock();
        }
    }

    /// <summary>
    /// A case, default or mutch label inside a switch body; a null expression makes it the default,
    /// and its address is set when the switch body is assigned.
    /// </summary>
    public class SCaseOrDefaultStatement : SStatementBase
    {
        protected Script _script;
        protected bool _isDefault;
        protected bool _isMutch;
        protected SExpressionBase _expr;
        protected int _statementAddress = -1;

        public SCaseOrDefaultStatement(Script script, SExpressionBase expr) : base(StatementType.CaseOrDefault)
        {
            _script = script;
            _expr = expr;
            _isDefault = expr == null;
        }
        
        public bool IsDefault { get { return _isDefault; } }
        public bool IsMutch
        {
            get
            {
                return _isMutch;
            }
            set
            {
                _isMutch = value;
            }
        }

        public SExpressionBase Expr { get { return _expr; } }

        public int StatementAddress
        {
            get
            {
                return _statementAddress;
            }
            set
            {
                _statementAddress = value;
            }
        }

        public override bool CheckValid()
        {
            // Registers with the switch only when the statement being built is a switch and the
            // current block's parent is a switch too, so labels outside a switch body are
            // rejected. A mutch goes to the condition list and anything else goes through AddCase,
            // whose result is ignored here.
            SStatementBase p = _script.CurrentStatement;
            if (p != null && p.Type == StatementType.Switch) {
                var sb = _script.CurrentBlock.ParentStatement;
                if (sb!=null && sb.Type == StatementType.Switch) {
                    if (!_isMutch) ((SSwitchStatement)p).AddCase(this);
                    else ((SSwitchStatement)p).AddMutch(this);
                    return true;
                }
            }
            _script.Notifies.OutError(this, "Invalid %s statement.", _isMutch?"mutch":_isDefault?"default":"case");
            return false;
        }
    }
}
