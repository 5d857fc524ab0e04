/*
 * A statement node that carries a StatementType, which can be changed after construction and is
 * shown by ToString.
 */
using System;
using System.Text.Json;

namespace dorritia
{
    public class SStatementBase : SyntaxBaseRunnerble
    {
        protected StatementType _type;

        public SStatementBase(StatementType type)
        {
            _type = type;
        }

        public StatementType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public override string ToString()
        {
            return "Statement" + base.ToString() + ":" + _type.ToString();
        }
    }
}
