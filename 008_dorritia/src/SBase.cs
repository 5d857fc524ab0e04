/*
 * Defines two enums that classify expression and statement nodes. Operator members carry Display
 * names with the symbol they stand for. Two marker members split the expression kinds into plain,
 * operator and assignment groups.
 */
using cssys;
using SCloudDriveSdk;
using SConsoleInput;
using SEnvironmentVariables;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace dorritia {
    #region ExpressionOperator enum
    /// <summary>
    /// Values follow declaration order, so ReferenceValue is 0, EXPRS_2 is 19, Plus is 20 and
    /// ASSIGN_EXPRS is 45. Every member between the two markers carries an operator symbol, and
    /// every member after ASSIGN_EXPRS is an assignment or increment form. Inserting a member moves
    /// every later value.
    /// </summary>
    public enum ExpressionType {
        ReferenceValue, ReferenceVariable, ReferenceEnvironmentVariable,
        Indexer, FunctionCall, DefineVariable,
        New, Array, Hash, PropertyReference, StaticPropertyReference,
        MemberFunctionCall, BaseMemberFunctionCall, StaticMemberFunctionCall,
        TupleAssign, Command, SCopy,
        IsType, Cast,
        EXPRS_2,
        [Display(Name = "+")] Plus,
        [Display(Name = "-")] Minus,
        [Display(Name = "*")] Mul,
        [Display(Name = "/")] Div,
        [Display(Name = "%")] Mod,
        [Display(Name = "&")] And,
        [Display(Name = "|")] Or,
        [Display(Name = "^")] Xor,
        [Display(Name = "<<")] ShiftL,
        [Display(Name = ">>")] ShiftR,
        [Display(Name = "!")] Not,
        [Display(Name = "~")] BitsNot,
        [Display(Name = "&&")] CAnd,
        [Display(Name = "||")] COr,
        [Display(Name = "in")] In,
        [Display(Name = "match")] Match,
        [Display(Name = "==")] Equal,
        [Display(Name = "!=")] NotEqual,
        [Display(Name = ">=")] GreatEqual,
        [Display(Name = ">")] Great,
        [Display(Name = "<=")] LessEqual,
        [Display(Name = "<")] Less,
        /// <summary>
        /// The symbol is the same as Minus, so the Display name alone does not tell unary from
        /// binary minus.
        /// </summary>
        [Display(Name = "-")] PrefixMinus,
        /// <summary>
        /// One Display name covers both parts of the conditional operator.
        /// </summary>
        [Display(Name = "? :")] Ternary,
        [Display(Name = "??")] FalseCombine,
        ASSIGN_EXPRS,
        [Display(Name = "=")] Assign,
        [Display(Name = "+=")] PlusEqual,
        [Display(Name = "-=")] MinusEqual,
        [Display(Name = "*=")] MulEqual,
        [Display(Name = "/=")] DivEqual,
        [Display(Name = "%=")] ModEqual,
        [Display(Name = "&=")] AndEqual,
        [Display(Name = "|=")] OrEqual,
        [Display(Name = "^=")] XorEqual,
        [Display(Name = "<<=")] ShiftLEqual,
        [Display(Name = ">>=")] ShiftREqual,
        /// <summary>
        /// Prefix and postfix forms share the same symbols, so only the member itself distinguishes
        /// them.
        /// </summary>
        [Display(Name = "++")] PrefixPlus2,
        [Display(Name = "--")] PrefixMinus2,
        [Display(Name = "++")] PostfixPlus2,
        [Display(Name = "--")] PostfixMinus2
    }
    #endregion
    #region StatementType enum
    /// <summary>
    /// Lists statement kinds, from function definitions and jumps to blocks, loops and branches.
    /// </summary>
    public enum StatementType {
        DefineFunction,
        Return, BreakOrContinue,
        Block,
        Expression, For, Foreach, Fordir, While, Loop, If, Switch, CaseOrDefault
    }
    #endregion
}
