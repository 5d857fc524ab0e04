/*
 * Enumerates token kinds for literals, identifiers, keywords, punctuation and operators. Each
 * member is numbered in sequence from an explicit starting value.
 */
namespace dorritia {
    public enum Tokens {
        /// <summary>
        /// Numbering starts at 2, so EOF is 3 and ID is 4, and each later member is one more than
        /// the one before. Inserting or reordering members changes every value after that point.
        /// </summary>
        error = 2, EOF,
        ID, DVAL, NUMBER, STRING, FSTRING, COMMAND, ENVID, REGEX, PATH,
        Value, Variable, Function, ARRAY, TYPE, PSYNTAX, DALLVAL, DVALCOUNT,
        IMPORT, SIMPORT,
        TBOOL, TINTEGER, TNUMBER, TSTRING, TPATH, TREGEX, TARRAY, THASH, TVAR,
        TCLASS, TSTATIC, TTRUE, TFALSE, TTHIS, TBASE, TNULL, TWILDARRAY,
        TFUNCTION, TPROPERTY, TGETTER, TSETTER,
        TFOR, TFOREACH, TDO, TWHILE, TLOOP, TIF, TELSE, TBREAK, TCONTINUE,
        TRETURN, TYIELD, TSWITCH, TCASE, TDEFAULT, TNEW, TCONSTRUCTOR,
        TFORDIRS, TFORDIR,
        DOT3, TDOL, COMMA, DOT, COLON, END, SHARP, QUESTION, QUESTION2, TAL, VCOMMAND,
        PL, MI, MUL, DIV, MOD, XOR, AND, OR, NOT, BNOT,
        ASSIGN, PL_EQ, MI_EQ, MUL_EQ, DIV_EQ, MOD_EQ, XOR_EQ, OR_EQ, AND_EQ,
        PL2, MI2, CAND, COR, EQ, NE, GT, GE, LT, LE,
        AL, RAL, HAL, AR, BL, HBL, BR, DCL, NCL, CL, CR, ARROW,
        TIN, TMATCH, HV_VCOMMAND, SHR_EQ, SHL_EQ, ISTYPE, SHR, SHL,
        /// <summary>
        /// The HV_ members reuse names of operators and keywords listed above, such as NOT and
        /// HV_NOT, yet each has its own value.
        /// </summary>
        HV_CAST, HV_BNOT, HV_NOT, HV_MI, HV_PL, HV_BDEC, HV_BINC, HV_ADEC, HV_AINC,
        HV_NEW, HV_DOT, HV_SCOPY, HV_SCOPYSTDOUT, HV_FUNC, HV_ARRY,
        NEW_ARRAY, DOL_INDEXER
    }
}
