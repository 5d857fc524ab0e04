/*
 * The calculator's grammar (gppg). CalcMain frames an expression as "@ " + expression + ";".
 * Generate Calc.Parser.cs with the gppg of the YaccLexTools.Gppg package (see README.md):
 *   gppg /gplex /no-lines /out:Calc.Parser.cs Calc.y
 * then delete the generated Tokens enum (Lexer.cs holds it). The tokens are declared in Lexer.cs's
 * order, so their numbers stay the same.
 */
%namespace CsCalcLib
%parsertype Parser
%visibility public
%YYSTYPE ValueType
%tokentype Tokens

%token VALUE DATE ID UID STRING AT SHARP ASSIGN END UNKNOWN PL MI MUL DIV MOD BNOT XOR SHL SHR AND OR
%token AL AR BL BR UD EXP NOT COMMA HV_BNOT HV_MI HV_PL HV_NPN HV_FUNC HV_POST_PERCENT HV_POST_FUNC

%left OR
%left XOR
%left AND
%left SHL SHR
%left PL MI
%left MUL DIV MOD
%right EXP
%right HV_BNOT HV_MI HV_PL HV_NPN
%left HV_POST_PERCENT

%%

statement
	: AT expr END                 { main.Result = $2.v; }
	| AT name ASSIGN expr END     { Assign($2.str, $4.v); }
	| AT name ASSIGN END          { Remove($2.str); }
	;

expr
	: VALUE                       { $$.v = $1.v; }
	| DATE                        { $$.v = new SCValue($1.str); }
	| STRING                      { $$.v = new SCValue($1.str); }
	| name                        { $$.v = Variable($1.str); }
	| name AL args AR             { $$.v = Call($1.str, $3.args); }
	| AL expr AR                  { $$.v = $2.v; }
	| BL expr BR                  { $$.v = $2.v; }
	| expr PL expr                { $$.v = Check($1.v + $3.v, "+"); }
	| expr MI expr                { $$.v = Check($1.v - $3.v, "-"); }
	| expr MUL expr               { $$.v = Check($1.v * $3.v, "*"); }
	| expr DIV expr               { $$.v = Check($1.v / $3.v, "/"); }
	| expr MOD expr               { $$.v = Check($1.v % $3.v, "%"); }
	| expr AND expr               { $$.v = new SCValue($1.v.Long & $3.v.Long); }
	| expr OR expr                { $$.v = new SCValue($1.v.Long | $3.v.Long); }
	| expr XOR expr               { $$.v = new SCValue($1.v.Long ^ $3.v.Long); }
	| expr SHL expr               { $$.v = new SCValue($1.v.Long << (int)$3.v.Long); }
	| expr SHR expr               { $$.v = new SCValue($1.v.Long >> (int)$3.v.Long); }
	| expr EXP expr               { $$.v = Power($1.v, $3.v); }
	| MI expr %prec HV_MI         { $$.v = Check(new SCValue(0m) - $2.v, "-"); }
	| PL expr %prec HV_PL         { $$.v = $2.v; }
	| BNOT expr %prec HV_BNOT     { $$.v = new SCValue(~$2.v.Long); }
	| NOT expr %prec HV_NPN       { $$.v = new SCValue($2.v.Decimal == 0 ? 1L : 0L); }
	| expr MOD %prec HV_POST_PERCENT { $$.v = new SCValue($1.v.Decimal / 100); }
	;

name
	: ID                          { $$.str = $1.str; }
	| UID                         { $$.str = $1.str; }
	;

args
	:                             { $$.args = new List<SCValue>(); }
	| arglist                     { $$.args = $1.args; }
	;

arglist
	: expr                        { $$.args = new List<SCValue>() { $1.v }; }
	| arglist COMMA expr          { $$.args = $1.args; $$.args.Add($3.v); }
	;

%%

	private CalcMain main;

	public Parser(CalcMain main) : base(null)
	{
		this.main = main;
	}

	public bool Run(List<string> lines)
	{
		var scanner = new Scanner();
		scanner.Main = main;
		scanner.Parser = this;
		scanner.SetSource(lines);
		this.Scanner = scanner;
		return Parse();
	}

	/// <summary>Reports an error and stops the parse.</summary>
	private void Fail(string message)
	{
		main.OutError(message);
		YYAbort();
	}

	private SCValue Check(SCValue result, string operation)
	{
		if (result == null)
			Fail($"The operator '{operation}' can not be used for a date value.");
		return result;
	}

	private SCValue Variable(string id)
	{
		var value = main.GetVariable(id);
		if (value == null)
			Fail($"The variable '{id}' is not defined.");
		return value;
	}

	private SCValue Call(string name, List<SCValue> args)
	{
		var function = SystemFunctions.GetFunction(name, args.Count);
		if (function == null)
			Fail($"The function '{name}' with {args.Count} arguments is not defined.");
		var result = function.Call(main, args.ToArray());
		if (result == null)
			Fail(main.Error ?? $"The function '{name}' returned no value.");
		return result;
	}

	/// <summary>Whole exponents multiply exactly in decimal; others go through double.</summary>
	private static SCValue Power(SCValue x, SCValue y)
	{
		decimal b = x.Decimal, e = y.Decimal;
		if (e != decimal.Truncate(e) || Math.Abs(e) > 1000)
			return new SCValue(Math.Pow((double)b, (double)e));
		decimal result = 1;
		for (var i = 0; i < Math.Abs(e); i++)
			result *= b;
		return new SCValue(e < 0 ? 1 / result : result);
	}

	private void Assign(string id, SCValue value)
	{
		if (!main.EnableAssignVariables)
			Fail("Assigning variables is not enabled.");
		else if (!main.AddVariableByAssigning(id, value))
			Fail($"The variable '{id}' can not be assigned.");
		else
			main.Result = value;
	}

	private void Remove(string id)
	{
		var value = main.GetVariable(id);
		if (!main.EnableAssignVariables)
			Fail("Assigning variables is not enabled.");
		else if (value == null || !main.RemoveVariableByAssigning(id))
			Fail($"The variable '{id}' can not be removed.");
		else
			main.Result = value;
	}
