/*
 * Type-checks and evaluates one operator node of the script language, holding up to three operand
 * expressions in fixed slots with the operator given by the node's ExpressionType. CheckValid
 * picks the node's value type and reports operand types the operator does not accept through the
 * script's notifier. GetResult repeats that check on every evaluation, after evaluating the
 * operands left to right. It skips the unused side of &&, ||, ?? and the ternary, hands the values
 * to SValue.Operator, and writes the left operand back for operators ordered after Assign. Type
 * errors, division by zero and null operands at run time all surface as DebuggerException.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using cssys;
using System.Text.Json;

namespace dorritia
{
    /// <summary>
    /// Slot 0 holds the left operand, or the condition of a ternary. Slot 1 holds the right
    /// operand, or the first branch of a ternary. Slot 2 is used only by the ternary; unary
    /// operators fill slot 0 alone.
    /// </summary>
    public class SExpressions : SExpressionBase
    {
        protected Script _script;
        /// <summary>
        /// The block that was current when the node was parsed; UnboundLocalAccessCheck climbs from
        /// it to find an enclosing function.
        /// </summary>
        protected SBlockStatement _currentBlock;

        public SExpressions(Script script, ExpressionType type)
            : base(type)
        {
            _script = script;
            _currentBlock = _script.CurrentBlock;
            // Only operator types ordered after EXPRS_2 in the enum are accepted; the base
            // constructor has already stored the type when this throws.
            if( type <= ExpressionType.EXPRS_2)
            {
                throw new ArgumentException("Invalid expression type '" + type + "'");
            }
        }

        public SExpressions(
            Script script
            , ExpressionType type
            , SExpressionBase expr0
            , SExpressionBase expr1 = null
            , SExpressionBase expr2 = null
            )
            : this(script, type)
        {
            _script = script;
            _currentBlock = _script.CurrentBlock;

            // Operands left out stay null, which CheckValid reads as a missing right type and
            // GetResult skips.
            _exprs[0] = expr0;
            _exprs[1] = expr1;
            _exprs[2] = expr2;
        }

        /// <summary>
        /// Exprs hands out this array itself, so callers that change an element change this node's
        /// operands.
        /// </summary>
        protected SExpressionBase[] _exprs = new SExpressionBase[3];
        internal SExpressionBase[] Exprs
        {
            get
            {
                return _exprs;
            }
        }

        /// <summary>
        /// The %s placeholders take the operator's display name and then one operand type
        /// (ErrorMessage1) or two (ErrorMessage2).
        /// </summary>
        protected const string ErrorMessage1 = "Invalid operator '%s' at an expression type '%s'.";
        protected const string ErrorMessage2 = "Invalid operator '%s' at an expression type '%s' and type '%s'.";
        /// <summary>
        /// Reads the DisplayAttribute on the enum field named by value, and falls back to the
        /// member name when the field has none.
        /// </summary>
        public string GetDisplayName(ExpressionType value)
        {
            System.ComponentModel.DataAnnotations.DisplayAttribute[] attributes = value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DisplayAttribute), false) as DisplayAttribute[];
            if (attributes != null && attributes.Length > 0)

                return attributes[0].Name;
            else
                return value.ToString();
        }
        /// <summary>
        /// Returns true after reporting an error, which makes the caller fail. The check only runs
        /// while compiling at syntax version 16 or later. It reads slot 0 directly and does not
        /// read ex.
        /// </summary>
        private bool UnboundLocalAccessCheck(SExpressionBase ex)
        {
            if( _script.IsCompiling && _script.CurrentSyntaxVersion >= 16)
            {
                if( _exprs[0].Type == ExpressionType.ReferenceVariable)
                {
                    SExpressionReferenceVariable exRef = (SExpressionReferenceVariable)_exprs[0];
                    if( exRef.IsGlobalAccess == false)
                    {
                        // Only variables that belong to no block or to the global block count; a
                        // non-global left variable that is not marked as global access is then
                        // being written from somewhere else.
                        if( exRef.RawVariable.BlockStatement == null || exRef.RawVariable.BlockStatement.BlockType ==BlockType.Global)
                        {
                            bool inFunction = false;
                            SBlockStatement block;
                            // Any ancestor of the parse-time block that has a ParentFunction means
                            // the write happens inside a function body.
                            for( block = _currentBlock; block != null; block = block.ParentBlock)
                            {
                                if( block.ParentFunction != null)
                                {
                                    inFunction = true;
                                    break;
                                }
                            }
                            if( inFunction)
                            {
                                _script.Notifies.OutError(this, "Unbound local error in operator '%s'.", GetDisplayName(Type));
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false after reporting through _script.Notifies. Cases that end in break fall
        /// through to the final rule, where the right type must convert to the left type; cases
        /// that return skip that rule.
        /// </summary>
        public override bool CheckValid()
        {
            SType leftType = _exprs[0].ValueType;
            // Null for unary operators, whose cases return before the final rule dereferences it.
            SType rightType = _exprs[1]?.ValueType;
            // The default result type is the left type; comparisons, In, Match and the equality
            // operators replace it with Bool, and ?: and ?? choose their own.
            _valueType = leftType;
            bool isAddType;

            // When either side is only known at run time, no type rule can be applied yet. From
            // syntax version 16 on, operators that write back to the left operand still get the
            // unbound-local check.
            if( leftType.IsTypes(STypes.RuntimeEvaluate, true) || (rightType != null && rightType.IsTypes(STypes.RuntimeEvaluate, true)))
            {
                if( _script.CurrentSyntaxVersion >= 16)
                {
                    switch (Type)
                    {
                        case ExpressionType.PrefixPlus2:
                        case ExpressionType.PrefixMinus2:
                        case ExpressionType.PostfixPlus2:
                        case ExpressionType.PostfixMinus2:
                        case ExpressionType.PlusEqual:
                        case ExpressionType.MinusEqual:
                        case ExpressionType.MulEqual:
                        case ExpressionType.DivEqual:
                        case ExpressionType.ModEqual:
                        case ExpressionType.AndEqual:
                        case ExpressionType.OrEqual:
                        case ExpressionType.XorEqual:
                        case ExpressionType.ShiftLEqual:
                        case ExpressionType.ShiftREqual:
                            if (UnboundLocalAccessCheck(_exprs[0]))
                            {
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
            switch (Type)
            {
                case ExpressionType.Plus:
                case ExpressionType.PlusEqual:
                    // An Array, Hash or SystemObject left side is accepted whatever the right side
                    // is. A Bool, Number, String or Path left side goes on to require a right side
                    // convertible to it.
                    switch (leftType.Type)
                    {
                        case STypes.Array:
                        case STypes.Hash:
                        case STypes.SystemObject:
                            return true;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                        case STypes.Path:
                            if (Type == ExpressionType.PlusEqual)
                            {
                                if( UnboundLocalAccessCheck(_exprs[0]))
                                {
                                    return false;
                                }
                            }
                            break;
                    }
                    break;
                case ExpressionType.Minus:
                case ExpressionType.MinusEqual:
                    // The same as Plus, except that Path is not accepted on the left.
                    switch (leftType.Type)
                    {
                        case STypes.Array:
                        case STypes.Hash:
                        case STypes.SystemObject:
                            return true;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                            if (Type == ExpressionType.MinusEqual)
                            {
                                if (UnboundLocalAccessCheck(_exprs[0]))
                                {
                                    return false;
                                }
                            }
                            break;
                    }
                    break;
                case ExpressionType.Mul:
                case ExpressionType.Div:
                case ExpressionType.Mod:
                case ExpressionType.And:
                case ExpressionType.Or:
                case ExpressionType.Xor:
                    // Arithmetic and bitwise operators accept scalar or SystemObject left sides
                    // and then need the right side to convert to the left.
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                        case STypes.SystemObject:
                            break;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                    }
                    break;
                case ExpressionType.MulEqual:
                case ExpressionType.DivEqual:
                case ExpressionType.ModEqual:
                case ExpressionType.AndEqual:
                case ExpressionType.OrEqual:
                case ExpressionType.XorEqual:
                    // The compound forms take the same left types and also write back, so they add
                    // the unbound-local check.
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                        case STypes.SystemObject:
                            if (UnboundLocalAccessCheck(_exprs[0]))
                            {
                                return false;
                            }
                            break;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                    }
                    break;
                case ExpressionType.ShiftR:
                case ExpressionType.ShiftREqual:
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                            if (Type == ExpressionType.ShiftREqual)
                            {
                                if (UnboundLocalAccessCheck(_exprs[0]))
                                {
                                    return false;
                                }
                            }
                            break;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                    }
                    break;
                case ExpressionType.ShiftL:
                case ExpressionType.ShiftLEqual:
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                            if (Type == ExpressionType.ShiftLEqual)
                            {
                                if (UnboundLocalAccessCheck(_exprs[0]))
                                {
                                    return false;
                                }
                            }
                            break;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                    }
                    break;
                case ExpressionType.CAnd:
                case ExpressionType.COr:
                    // Both sides of && and || must convert to Bool. They return here, so the final
                    // convertibility rule does not apply.
                    if (leftType.CanConvertTo(new SType(STypes.Bool)) && rightType.CanConvertTo(new SType(STypes.Bool)))
                    {
                        return true;
                    }
                    _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                    return false;
                case ExpressionType.Not:
                    if (leftType.CanConvertTo(new SType(STypes.Bool)))
                    {
                        return true;
                    }
                    // A SystemObject left side is accepted for ! even when it does not convert to
                    // Bool.
                    if (leftType.Type == STypes.SystemObject)
                    {
                        return true;
                    }
                    _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), leftType.ToString());
                    return false;
                case ExpressionType.BitsNot:
                // These unary operators never look at rightType and return before the final rule.
                case ExpressionType.PrefixMinus:
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                        case STypes.SystemObject:
                            return true;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage1, GetDisplayName(Type), leftType.ToString());
                            return false;
                    }
                case ExpressionType.PrefixPlus2:
                case ExpressionType.PrefixMinus2:
                case ExpressionType.PostfixPlus2:
                case ExpressionType.PostfixMinus2:
                    // Increment and decrement write back to their operand, so a Bool, Number or
                    // String left side also goes through the unbound-local check.
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                            if (UnboundLocalAccessCheck(_exprs[0]))
                            {
                                return false;
                            }
                            return true;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage1, GetDisplayName(Type), leftType.ToString());
                            return false;
                    }
                case ExpressionType.GreatEqual:
                case ExpressionType.Great:
                case ExpressionType.LessEqual:
                case ExpressionType.Less:
                    // The result is Bool, but the final rule still requires the right side to
                    // convert to the left.
                    _valueType = new SType(STypes.Bool);
                    switch (leftType.Type)
                    {
                        case STypes.Bool:
                        case STypes.Number:
                        case STypes.String:
                        case STypes.SystemObject:
                            break;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                    }
                    break;
                case ExpressionType.Ternary:
                    // If the slot 1 and slot 2 branches have equal types, the result has that
                    // type; otherwise it is resolved at run time. The condition in slot 0 must
                    // convert to Bool.
                    SType middleType = _exprs[2].ValueType;
                    if (rightType.Equals(middleType))
                    {
                        _valueType = rightType;
                    }
                    else
                    {
                        _valueType = new SType(STypes.RuntimeEvaluate);
                    }
                    if (leftType.CanConvertTo(new SType(STypes.Bool)) == false)
                    {
                        _script.Notifies.OutError(this, "For the '?' operator, the left-hand value must be convertible to a boolean.");
                        return false;
                    }
                    return true;
                case ExpressionType.FalseCombine:
                    // For example, a Number ?? Number gives Number, while a Number ?? String gives
                    // RuntimeEvaluate. The left side must also convert to Bool.
                    if (leftType.Equals(rightType))
                    {
                        _valueType = rightType;
                    }
                    else
                    {
                        _valueType = new SType(STypes.RuntimeEvaluate);
                    }
                    if (leftType.CanConvertTo(new SType(STypes.Bool)) == false)
                    {
                        _script.Notifies.OutError(this, "For the '??' operator, the left-hand value must be convertible to a boolean.");
                        return false;
                    }
                    return true;
                case ExpressionType.In:
                    _valueType = new SType(STypes.Bool);
                    // In accepts any left side for an Array or Hash container, but a String or
                    // Regex container needs a left side that converts to String.
                    switch (rightType.Type)
                    {
                        case STypes.Array:
                        case STypes.Hash:
                            return true;
                        case STypes.String:
                            if (leftType.CanConvertTo(new SType(STypes.String)))
                            {
                                return true;
                            }
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                        case STypes.Regex:
                            if (leftType.CanConvertTo(new SType(STypes.String)))
                            {
                                return true;
                            }
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                        default:
                            _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                            return false;
                    }
                case ExpressionType.Match:
                    _valueType = new SType(STypes.Bool);
                    // Match only accepts a Regex on the right and a string-convertible value on
                    // the left.
                    if (rightType.Type == STypes.Regex)
                    {
                        if (leftType.CanConvertTo(new SType(STypes.String)))
                        {
                            return true;
                        }
                        _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                        return false;
                    }
                    _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                    return false;
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    // Equality adds no restriction on the left type; only the final convertibility
                    // rule applies.
                    _valueType = new SType(STypes.Bool);
                    break;
            }
            // Assign and the other operators without a case of their own reach this rule directly.
            if (rightType.CanConvertTo(leftType))
            {
                return true;
            }
            else
            {
                _script.Notifies.OutError(this, ErrorMessage2, GetDisplayName(Type), leftType.ToString(), rightType.ToString());
                return false;
            }

        }
        /// <summary>
        /// Returns the operator's result and sets the node's value type to that result's type.
        /// Every failure is rethrown as a DebuggerException attached to this node.
        /// </summary>
        public override SValue GetResult(Interpreter interpreter)
        {
            // Set first so that a function called while evaluating an operand records this node as
            // its call location in CallFunctionImpl.
            interpreter.LastSyntax = this;
            // Declared outside the try so that the NullReferenceException handler can name the
            // operand types already evaluated.
            SValue[] rightValues = null;
            try
            {
                SValue returnValue;
                if (Type == ExpressionType.Assign)
                {
                    // For plain assignment only the right side is evaluated; the left side is
                    // written through SetResult and never read.
                    returnValue = _exprs[1].GetResult(interpreter);
                    if (CheckValid() == false)
                    {
                        if (_script.Notifies.ErrorList.Count > 0)
                        {
                            // The first recorded error is reported, which may come from an earlier
                            // node if the list was not empty before.
                            throw new DebuggerException(this, _script.Notifies.ErrorList[0].Message);
                        }
                        else
                        {
                            throw new DebuggerException(this, "Assign expression error.");
                        }
                    }
                    _exprs[0].SetResult(returnValue, interpreter);
                }
                else
                {
                    // Every non-null slot is evaluated in order before the operator is applied,
                    // but for &&, ||, ?? and the ternary branches only the operand that the left
                    // value selects; a skipped slot stays null.
                    rightValues = new SValue[_exprs.Length];
                    for (int i = 0; i < _exprs.Length; i++)
                    {
                        // At i = 0 rightValues[0] is still null, and every IsSkipped case tests
                        // the index before reading left.Bool. For true ? a : b, slot 1 is
                        // evaluated and slot 2 stays null.
                        rightValues[i] = (_exprs[i] == null || IsSkipped(i, rightValues[0])) ? null : _exprs[i].GetResult(interpreter);
                    }
                    if (CheckValid() == false)
                    {
                        if (_script.Notifies.ErrorList.Count > 0)
                        {
                            throw new DebuggerException(this, _script.Notifies.ErrorList[0].Message);
                        }
                        else
                        {
                            throw new DebuggerException(this, "Expression " + GetDisplayName(Type) + " error.");
                        }
                    }
                    // A null result means SValue.Operator has no rule for these operand values.
                    returnValue = SValue.Operator(_script, Type, rightValues);
                    if (returnValue == null)
                    {
                        // A unary operator or a skipped slot 1 leaves only one operand type to
                        // report.
                        if (rightValues[1] == null)
                        {
                            throw new DebuggerException(this, ErrorMessage1, GetDisplayName(Type), rightValues[0].Type.ToString());
                        }
                        throw new DebuggerException(this, ErrorMessage2, GetDisplayName(Type), rightValues[0].Type.ToString(), rightValues[1].Type.ToString());
                    }
                    // For operators ordered after Assign in the enum, the value in rightValues[0],
                    // as it stands after SValue.Operator, is stored back into the left operand.
                    if (Type > ExpressionType.Assign)
                    {
                        _exprs[0].SetResult(rightValues[0], interpreter);
                    }
                }
                // Recording the run-time type lets a parent node's later CheckValid see this
                // concrete type instead of RuntimeEvaluate.
                _valueType = returnValue.Type;
                return returnValue;
            }
            catch( DebuggerException)
            {
                // Errors already raised as DebuggerException pass through unchanged instead of
                // being rewrapped by the handlers below.
                throw;
            }
            catch (DivideByZeroException)
            {
                throw new DebuggerException(this, "Divide by zero.");
            }
            catch (NullReferenceException)
            {
                // An operand not evaluated yet is named by its expression's type.
                throw new DebuggerException(this, ErrorMessage2, GetDisplayName(Type), (rightValues?[0]?.Type ?? _exprs[0].ValueType).ToString(), (rightValues?[1]?.Type ?? _exprs[1]?.ValueType)?.ToString());
            }
        }

        /// <summary>
        /// True for an operand that the left value leaves out: the right side of && on false, of
        /// || and ?? on true, and the ternary branch not chosen.
        /// </summary>
        protected bool IsSkipped(int index, SValue left)
        {
            // With left true, CAnd skips nothing. COr and ?? skip slot 1. A ternary keeps slot 1
            // and skips slot 2.
            switch (Type)
            {
                case ExpressionType.CAnd:
                    return index == 1 && !left.Bool;
                case ExpressionType.COr:
                case ExpressionType.FalseCombine:
                    return index == 1 && left.Bool;
                case ExpressionType.Ternary:
                    // Trace for a false condition: for index 1, (1 == 1) != false is true, so slot
                    // 1 is skipped; for index 2, false != false is false, so slot 2 is evaluated.
                    return index > 0 && (index == 1) != left.Bool;
                default:
                    return false;
            }
        }
        public override int GetHashCode()
        {
            // Slot 2 is left out of the hash. This still agrees with Equals, because equal nodes
            // have equal slots 0 and 1.
            return ((int)(Type)) * 12345 ^ _exprs[0].GetHashCode() ^ (_exprs[1]?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Compares the operator and the three operand slots pairwise with their own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            SExpressions right = obj as SExpressions;
            if (right == null)
            {
                return false;
            }
            // SequenceEqual compares the three slots in order with default equality, so two null
            // slots count as equal.
            return Type == right.Type && _exprs.SequenceEqual(right._exprs);
        }


    }
}
