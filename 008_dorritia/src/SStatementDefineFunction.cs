/*
 * Turns a function definition into a variable named after the function, registered in the block
 * that is current when the statement is constructed. Run stores the function into that variable's
 * actual value.
 */
using System;
using System.Text.Json;

namespace dorritia
{
    public class SSkipException : System.Exception
    {
        public SSkipException() :
            base()
        {
        }
    }
    public class SStatementDefineFunction : SStatementBase
    {
        protected Script _script;
        protected SFunction _function;
        protected SVariable _variable;

        public SStatementDefineFunction(Script script, SFunction function)
            : base(StatementType.DefineFunction)
        {
            _script = script;
            _function = function;
            _variable = new SVariable(script, _function.Name, _function);
            // The variable is added at parse time, so the name is declared in the block before the
            // statement runs.
            _script.CurrentBlock.AddVariable(_variable);
        }

        public override bool CheckValid()
        {
            // The variable takes the statement's location so that errors reported on it point at
            // the definition.
            _variable.Location = Location;
            return true;
        }
        public override void Run(Interpreter interpreter)
        {
            _variable.ActualVariable.Value = _function;
        }
    }
}
