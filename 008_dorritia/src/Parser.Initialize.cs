/*
 * Hands the Gppg shift-reduce base parser its static grammar tables and special token codes during
 * Initialize.
 */
using System;
using System.CodeDom.Compiler;
using QUT.Gppg;


namespace dorritia
{
    public partial class Parser: ShiftReduceParser<ValueType, LexLocation>
    {
        /// <summary>
        /// These static tables are shared by every Parser instance.
        /// </summary>
        private static Rule[] rules;
        private static State[] states;
        private static string[] nonTerms;

        protected override void Initialize()
        {
            InitSpecialTokens((int)Tokens.error, (int)Tokens.EOF);
            InitStates(states);
            InitRules(rules);
            InitNonTerminals(nonTerms);
        }
    }
}
