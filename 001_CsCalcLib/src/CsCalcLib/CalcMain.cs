/*
 * Evaluates text expressions into numbers or dates and manages the named variables those
 * expressions can read and assign. Calculate records the date-span option, then Parse wraps the
 * expression, runs a Parser that is handed this instance, and judges success from Result and the
 * error field afterwards. The typed Result accessors convert the stored SCValue. Variables live in
 * one dictionary; host code adds program-set entries, while expression assignment goes through
 * AddVariableByAssigning and RemoveVariableByAssigning, which protect program-set entries and
 * consult the host callbacks. SeparateToken runs only the scanner and turns its tokens into
 * display strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CsCalcLibTest;
using cssys;

namespace CsCalcLib {
    /// <summary>
    /// Each instance owns its variable dictionary and last result, while registered functions and
    /// the date location are static and shared by every instance.
    /// </summary>
    public class CalcMain {
        public enum TokenType {
            Value, Date, Id, Operation, Other, Unknown
        }
        public struct Token {
            public TokenType type;
            public string token;
            public Token(TokenType type, string token) {
                this.type = type;
                this.token = token;
            }
            /// <summary>
            /// This reverses ToSerialString. The numeric type comes before the first colon, so
            /// "2:abc" gives Id with the text "abc", and "1:12:30" gives Date with "12:30".
            /// </summary>
            public Token(string serialString) {
                // The limit of 2 keeps any later colons inside the text; a string with no colon
                // makes data[1] throw IndexOutOfRangeException, and a non-numeric prefix makes
                // int.Parse throw FormatException.
                var data = serialString.Split(':', 2);
                this.type = (TokenType)int.Parse(data[0]);
                this.token = data[1];
            }
            public string ToSerialString() {
                return ((int)type).ToString() + ":" + token;
            }
            public override string ToString() {
                return type.ToString() + ":" + token;
            }
        }
        public enum Types {
            Decimal, Date
        }
        /// <summary>
        /// Acts as both the sequence and its own enumerator, because GetEnumerator returns this; a
        /// second foreach over the same object yields nothing unless Reset is called first.
        /// </summary>
        internal class IVariablesEnumerator : IEnumerator<KeyValuePair<string, SCValue>>, IEnumerable<KeyValuePair<string, SCValue>>, IEnumerable {
            IValue[] _variables;
            int _index;
            KeyValuePair<string, SCValue> _current;
            /// <summary>
            /// Takes a snapshot of the dictionary values into an array, so later adds or removals
            /// do not affect an enumeration already created.
            /// </summary>
            public IVariablesEnumerator(Dictionary<string, IValue> variables, bool assignedOnly) {
                if(assignedOnly) {
                    // Assigned-only mode keeps just entries not set by the program, which also
                    // drops action variables because their constructor always marks them
                    // program-set.
                    _variables = variables.Select(v => v.Value)
                            .Where(v => !v.IsSetByProgram).ToArray();
                } else {
                    _variables = variables.Select(v => v.Value).ToArray();
                }
            }
            public KeyValuePair<string, SCValue> Current {
                get {
                    return _current;
                }
            }
            object IEnumerator.Current {
                get {
                    return _current;
                }
            }
            public void Dispose() {
            }
            public IEnumerator<KeyValuePair<string, SCValue>> GetEnumerator() {
                return this;
            }
            IEnumerator IEnumerable.GetEnumerator() {
                return this;
            }
            public bool MoveNext() {
                if(_index < _variables.Length) {
                    var variable = _variables[_index++];
                    // Pairs the stored Value rather than ActualValue, so any action delegate is
                    // not invoked here.
                    _current = new KeyValuePair<string, SCValue>(variable.Id, variable.Value);
                    return true;
                } else {
                    return false;
                }
            }
            public void Reset() {
                _index = 0;
            }
        }
        /// <summary>
        /// Static, so the default function registration in Initialize runs once for all instances
        /// rather than once per constructor call.
        /// </summary>
        protected static bool s_isInitialized;
        protected Parser _parser;
        protected string _error;
        /// <summary>
        /// Kept from the last Calculate call so ResultDateTime and ResultString apply the same
        /// date-span rule later.
        /// </summary>
        protected bool _fromNowWhenDateIsSpan;
        protected Dictionary<string, IValue> _variables = new Dictionary<string, IValue>();
        /// <summary>
        /// Both constants are registered as program-set, so expression assignment cannot overwrite
        /// them and a second AddVariable with the same id throws from Dictionary.Add.
        /// </summary>
        public CalcMain() {
            Initialize();
            AddVariable("PI", 3.1415926535897932384626433833m);
            AddVariable("e", 2.7182818284590452353602874714m);
        }
        public object UserObject {
            get; set;
        }
        public Dictionary<string, IValue> Variables {
            get {
                return _variables;
            }
            // Replacing the dictionary drops PI, e and every other earlier entry; all later
            // lookups and additions use the new one.
            set {
                this._variables = value;
            }
        }
        public bool SpecialMulDivChar {
            get; set;
        }
        public bool EnableAssignVariables {
            get; set;
        }
        public Func<string, object, bool> OnAssigningVariables {
            get; set;
        }
        public Action<string, object> OnAssignedVariables {
            get; set;
        }
        public int AssignedVariableCount {
            get {
                // Counts entries an expression or a caller created with isSetByProgram false,
                // matching the set that AssignedVariables enumerates.
                return _variables.Where(v => !v.Value.IsSetByProgram).Count();
            }
        }
        public IEnumerable<KeyValuePair<string, SCValue>> AssignedVariables {
            get {
                // A fresh enumerator is built on each read, so each access gets its own snapshot
                // and starting position.
                return new IVariablesEnumerator(_variables, true);
            }
        }
        public List<SystemFunctions.Function> Functions {
            get {
                return SystemFunctions.Functions;
            }
        }
        public string Error {
            get {
                return _error;
            }
        }
        public static void AddCallbackFunction(string name, Func<string, SCValue[], SCValue> function) {
            SystemFunctions.AddCallbackFunction(name, function);
        }
        public static void RemoveallCallbackFunctions() {
            SystemFunctions.RemoveallCallbackFunctions();
        }
        public static SDate.LocationType Location {
            get {
                return cssys.SDate.Location;
            }
            set {
                cssys.SDate.Location = value;
            }
        }
        public static string LocationString {
            get {
                return cssys.SDate.LocationString;
            }
            set {
                cssys.SDate.LocationString = value;
            }
        }
        public static void AddFunctions(Type type) {
            SystemFunctions.AddFunctions(type);
        }
        public void AddVariable(string id, int v) {
            // The int is widened to long, so int and long values are stored the same way; like the
            // other overloads here, Add throws ArgumentException if the id already exists.
            _variables.Add(id, new IValue(id, (long)v, true));
        }
        public void AddVariable(string id, long v) {
            _variables.Add(id, new IValue(id, v, true));
        }
        public void AddVariable(string id, double v) {
            _variables.Add(id, new IValue(id, v, true));
        }
        public void AddVariable(string id, SDate v) {
            _variables.Add(id, new IValue(id, v, true));
        }
        public void AddVariable(string id, DateTime v) {
            _variables.Add(id, new IValue(id, new SDate(v), true));
        }
        public void AddVariable(string id, SCValue v, bool isSetByProgram = true) {
            _variables.Add(id, new IValue(id, v, isSetByProgram));
        }
        public void AddVariable(string id, object v) {
            _variables.Add(id, new IValue(id, v, true));
        }
        /// <summary>
        /// With isSetByProgram false the entry is inserted or overwritten, even replacing a
        /// program-set variable; with true it must be new or Add throws.
        /// </summary>
        public void AddVariable(string id, string v, bool isSetByProgram = true) {
            var iValue = new IValue(id, v, isSetByProgram);
            if(isSetByProgram) {
                _variables.Add(id, iValue);
            } else {
                if(_variables.ContainsKey(id)) {
                    _variables[id] = iValue;
                } else {
                    _variables.Add(id, iValue);
                }
            }
        }
        /// <summary>
        /// The value is not stored; the delegate runs with the id each time the variable is looked
        /// up.
        /// </summary>
        public void AddVariable(string id, Func<string, object> action) {
            _variables.Add(id, new IValue(id, action));
        }
        /// <summary>
        /// Removes program-set and assigned entries alike, unlike RemoveVariableByAssigning.
        /// </summary>
        public bool RemoveVariable(string id) {
            if(_variables.ContainsKey(id)) {
                _variables.Remove(id);
                return true;
            } else {
                return false;
            }
        }
        public void RemoveAllVariablesByAssigned() {
            // Keys are copied into an array first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            var removeVariables = _variables.Where(v => !v.Value.IsSetByProgram)
                                            .Select(v => v.Key).ToArray();
            foreach(var name in removeVariables) {
                _variables.Remove(name);
            }
        }
        /// <summary>
        /// Returns null when parsing fails, with Error describing why; otherwise a full date
        /// becomes a DateTime, a partial date becomes a DateTime only when fromNowWhenDateIsSpan is
        /// set, and every other result is returned as Result.Value.
        /// </summary>
        public object Calculate(string expression, bool fromNowWhenDateIsSpan = false) {
            _fromNowWhenDateIsSpan = fromNowWhenDateIsSpan;
            if(Parse(expression)) {
                if(Result.Type == Types.Date) {
                    if(!Result.Date.IsFullDate) {
                        if(fromNowWhenDateIsSpan) {
                            try {
                                // The partial date is added to a default-constructed SDate and
                                // converted; a conversion exception is turned into an error
                                // message and a null return, while Result stays set.
                                return (new SDate() + Result.Date).Date;
                            } catch(Exception) {
                                OutError("A date value convert error.");
                                return null;
                            }
                        } else {
                            return Result.Value;
                        }
                    } else {
                        try {
                            return Result.Date.Date;
                        } catch(Exception) {
                            OutError("A date value convert error.");
                            return null;
                        }
                    }
                } else {
                    return Result.Value;
                }
            } else {
                return null;
            }
        }
        /// <summary>
        /// Only the scanner runs here, so no evaluation or assignment happens; the parser instance
        /// is attached only because the scanner is given one.
        /// </summary>
        public Token[] SeparateToken(string expression) {
            var scanner = new Scanner();
            scanner.Main = this;
            scanner.Parser = new Parser(this);
            scanner.SetSource(expression, 0);
            var list = new List<Token>();
            bool eofWasFound = false;
            while(!eofWasFound) {
                // The default branch ends the loop, so it handles end of input and also any token
                // kind not listed here, which would stop the list early.
                switch((Tokens)scanner.yylex()) {
                case Tokens.VALUE:
                    list.Add(new Token(TokenType.Value, scanner.yylval.str));
                    break;
                case Tokens.DATE:
                    list.Add(new Token(TokenType.Date, scanner.yylval.str));
                    break;
                case Tokens.ID:
                // Both identifier kinds collapse into TokenType.Id, so callers cannot tell them
                // apart from the returned tokens.
                case Tokens.UID:
                    list.Add(new Token(TokenType.Id, scanner.yylval.str));
                    break;
                case Tokens.PL:
                    list.Add(new Token(TokenType.Operation, "+"));
                    break;
                case Tokens.MI:
                    list.Add(new Token(TokenType.Operation, "-"));
                    break;
                case Tokens.MUL:
                    // With SpecialMulDivChar set, multiplication is rendered as a double quote and
                    // division as a single quote instead of the usual symbols.
                    list.Add(new Token(TokenType.Operation, SpecialMulDivChar ? "\"" : "*"));
                    break;
                case Tokens.DIV:
                    list.Add(new Token(TokenType.Operation, SpecialMulDivChar ? "'" : "/"));
                    break;
                case Tokens.MOD:
                    list.Add(new Token(TokenType.Operation, "%"));
                    break;
                case Tokens.BNOT:
                    list.Add(new Token(TokenType.Operation, "~"));
                    break;
                case Tokens.XOR:
                    list.Add(new Token(TokenType.Operation, "^"));
                    break;
                case Tokens.SHL:
                    list.Add(new Token(TokenType.Operation, "<<"));
                    break;
                case Tokens.SHR:
                    list.Add(new Token(TokenType.Operation, ">>"));
                    break;
                case Tokens.AND:
                    list.Add(new Token(TokenType.Operation, "&"));
                    break;
                case Tokens.OR:
                    list.Add(new Token(TokenType.Operation, "|"));
                    break;
                case Tokens.EXP:
                    // Exponentiation is rendered as a backtick, matching the operator text the
                    // scanner produced the token from.
                    list.Add(new Token(TokenType.Operation, "`"));
                    break;
                case Tokens.NOT:
                    list.Add(new Token(TokenType.Operation, "!"));
                    break;
                case Tokens.AL:
                    list.Add(new Token(TokenType.Other, "("));
                    break;
                case Tokens.AR:
                    list.Add(new Token(TokenType.Other, ")"));
                    break;
                case Tokens.COMMA:
                    list.Add(new Token(TokenType.Other, ","));
                    break;
                case Tokens.UD:
                    list.Add(new Token(TokenType.Other, "_"));
                    break;
                case Tokens.AT:
                    list.Add(new Token(TokenType.Other, "@"));
                    break;
                case Tokens.SHARP:
                    list.Add(new Token(TokenType.Other, "#"));
                    break;
                case Tokens.ASSIGN:
                    list.Add(new Token(TokenType.Other, "="));
                    break;
                case Tokens.UNKNOWN:
                    list.Add(new Token(TokenType.Unknown, scanner.yylval.str));
                    break;
                default:
                    eofWasFound = true;
                    break;
                }
            }
            return list.ToArray();
        }
        public SCValue Result {
            get; set;
        }
        /// <summary>
        /// Unlike the other Result accessors it has no null check, so it may be read only after a
        /// successful calculation.
        /// </summary>
        public Types ResultType {
            get {
                return Result.Type;
            }
        }
        public long? ResultLong {
            get {
                if(Result != null) {
                    return Result.Long;
                } else {
                    return null;
                }
            }
        }
        public ulong? ResultULong {
            get {
                if(Result != null) {
                    return Result.ULong;
                } else {
                    return null;
                }
            }
        }
        public double? ResultDouble {
            get {
                if(Result != null) {
                    // Goes through the decimal value and then casts, so the result carries at most
                    // decimal precision and range.
                    return (double)Result.Decimal;
                } else {
                    return null;
                }
            }
        }
        public decimal? ResultDecimal {
            get {
                if(Result != null) {
                    return Result.Decimal;
                } else {
                    return null;
                }
            }
        }
        /// <summary>
        /// Follows the same date rules as Calculate, but a partial date without the span flag, a
        /// non-date result or a conversion failure returns null without recording an error.
        /// </summary>
        public DateTime? ResultDateTime {
            get {
                if(Result != null) {
                    if(Result.Type == Types.Date) {
                        if(!Result.Date.IsFullDate) {
                            if(_fromNowWhenDateIsSpan) {
                                try {
                                    return (new SDate() + Result.Date).Date;
                                } catch(Exception) {
                                    return null;
                                }
                            } else {
                                return null;
                            }
                        } else {
                            try {
                                return Result.Date.Date;
                            } catch(Exception) {
                                return null;
                            }
                        }
                    } else {
                        return null;
                    }
                } else {
                    return null;
                }
            }
        }
        public SDate ResultDate {
            get {
                try {
                    // Any exception from reading the date, such as on a non-date result, is
                    // swallowed and reported as null.
                    return Result != null ? Result.Date : null;
                } catch(Exception) {
                    return null;
                }
            }
        }
        /// <summary>
        /// Reading this property can change Error, because conversion failures call OutError before
        /// returning null.
        /// </summary>
        public string ResultString {
            get {
                if(Result != null) {
                    if(Result.Type == Types.Date) {
                        if(!Result.Date.IsFullDate) {
                            // With the span flag set, a partial date is first added to a
                            // default-constructed SDate, so the text is of the combined date
                            // rather than the span itself.
                            if(_fromNowWhenDateIsSpan) {
                                try {
                                    return (new SDate() + Result.Date).ToString();
                                } catch(Exception) {
                                    OutError("A date value convert error.");
                                    return null;
                                }
                            } else {
                                try {
                                    return Result.String;
                                } catch(Exception) {
                                    OutError("A date value convert error.");
                                    return null;
                                }
                            }
                        } else {
                            try {
                                return Result.String;
                            } catch(Exception) {
                                OutError("A date value convert error.");
                                return null;
                            }
                        }
                    } else {
                        return Result.String;
                    }
                } else {
                    return null;
                }
            }
        }
        /// <summary>
        /// Action variables run their delegate on every lookup, so this can throw
        /// InvalidOperationException when the delegate returns an unsupported type.
        /// </summary>
        internal SCValue GetVariable(string id) {
            if(_variables.ContainsKey(id)) {
                return _variables[id].ActualValue;
            } else {
                return null;
            }
        }
        /// <summary>
        /// Only the latest message is kept; each call overwrites the one before.
        /// </summary>
        internal void OutError(string error) {
            _error = error;
        }
        /// <summary>
        /// Result and the error are cleared first so a value or message from an earlier call cannot
        /// make this run look successful or failed.
        /// </summary>
        protected bool Parse(string expression) {
            Result = null;
            _error = null;
            try {
                _parser = new Parser(this);
                // The expression is wrapped between a leading "@ " and a trailing semicolon and
                // passed as a single line, so the text itself needs neither.
                _parser.Run(new List<string>() {
                    "@ " + expression + ";"
                });
            } catch(ArgumentOutOfRangeException) {
                OutError("A date value convert error.");
            } catch(Exception ex) {
                OutError("A parse exception '" + ex.Message + "' is occurred.");
            }
            // Both conditions matter: a run can set Result and still report an error, and then the
            // calculation counts as failed.
            if(Result == null || _error != null) {
                return false;
            } else {
                return true;
            }
        }
        protected static void Initialize() {
            if(!s_isInitialized) {
                AddFunctions(typeof(DefaultGlobalFunctions));
                s_isInitialized = true;
            }
        }
        public class IValue {
            internal string Id {
                get; private set;
            }
            internal SCValue Value {
                get; private set;
            }
            internal bool IsSetByProgram {
                get; private set;
            }
            internal Func<string, object> Action {
                get; private set;
            }
            internal IValue(string id, object value, bool isSetByProgram) {
                Id = id;
                // An SCValue is stored as is; any other object is wrapped by the SCValue
                // constructor.
                if(value is SCValue) {
                    Value = (SCValue)value;
                } else {
                    Value = new SCValue(value);
                }
                IsSetByProgram = isSetByProgram;
            }
            /// <summary>
            /// Value stays null for these entries, so callers must read ActualValue to get
            /// something usable.
            /// </summary>
            internal IValue(string id, Func<string, object> action) {
                this.Id = id;
                Action = action;
                IsSetByProgram = true;
            }
            internal SCValue ActualValue {
                get {
                    if(Action != null) {
                        // The delegate result goes through the same return-value conversion used
                        // for callback functions; a null conversion, for example an unsupported
                        // type, throws with the type name or "null" in the message.
                        var value = Action(Id);
                        var scValue = SystemFunctions.Function.ConvertReturnValue(value);
                        if(scValue != null) {
                            return scValue;
                        } else {
                            throw new InvalidOperationException($"The '{Id}' variable's action return value type '{value?.GetType().FullName ?? "null"}' is illegal.");
                        }
                    } else {
                        return Value;
                    }
                }
            }
        }
        /// <summary>
        /// An existing program-set entry is refused without invoking either callback; otherwise
        /// OnAssigningVariables may veto with false, and only after it passes is the entry stored
        /// as assigned and OnAssignedVariables notified. For example, assigning to PI returns false
        /// because the constructor marked it program-set, while assigning a new id x runs both
        /// callbacks and adds it.
        /// </summary>
        internal bool AddVariableByAssigning(string id, SCValue value) {
            if(_variables.ContainsKey(id)) {
                if(!_variables[id].IsSetByProgram) {
                    if(OnAssigningVariables != null && !OnAssigningVariables(id, value.Value)) {
                        return false;
                    }
                    // Replacing the entry with a fresh IValue keeps it marked as assigned, so it
                    // stays removable and counted by AssignedVariableCount.
                    _variables[id] = new IValue(id, value, false);
                    OnAssignedVariables?.Invoke(id, value.Value);
                    return true;
                } else {
                    return false;
                }
            } else {
                if(OnAssigningVariables != null && !OnAssigningVariables(id, value.Value)) {
                    return false;
                }
                _variables.Add(id, new IValue(id, value, false));
                OnAssignedVariables?.Invoke(id, value.Value);
                return true;
            }
        }
        /// <summary>
        /// Follows the same rules as assignment, with the callbacks receiving null as the value; an
        /// unknown id returns false without invoking either callback.
        /// </summary>
        internal bool RemoveVariableByAssigning(string id) {
            if(_variables.ContainsKey(id)) {
                if(!_variables[id].IsSetByProgram) {
                    if(OnAssigningVariables != null  && !OnAssigningVariables(id, null)) {
                        return false;
                    }
                    _variables.Remove(id);
                    OnAssignedVariables?.Invoke(id, null);
                    return true;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
    }
}
