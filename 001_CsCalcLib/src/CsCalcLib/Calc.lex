/*
 * The calculator's scanner (gplex). Generate Calc.Scanner.cs with the gplex of the
 * YaccLexTools.Gplex package (see README.md):
 *   gplex /out:Calc.Scanner.cs Calc.lex
 * then delete the generated BlockReader delegate (Lexer.cs holds it).
 *
 * Dates: @ or # with a day or month/day, a year/month/day, a day or date followed by _ and a
 * time, and a time H:M[:S] (@ before it makes an offset). With CalcMain.SpecialMulDivChar set,
 * " is * and ' is /, so month/day is a date too; otherwise it is a division.
 */
%namespace CsCalcLib
%scannertype Scanner
%visibility internal
%tokentype Tokens

%{
	public CalcMain Main { get; set; }
	public Parser Parser { get; set; }

	public override void yyerror(string format, params object[] args)
	{
		Main.OutError(string.Format(format, args));
	}

	private int Token(Tokens token)
	{
		yylval = new ValueType() { str = yytext };
		return (int)token;
	}

	private int Number(string text)
	{
		yylval = new ValueType() { str = text, v = new SCValue(decimal.Parse(text, System.Globalization.CultureInfo.InvariantCulture)) };
		return (int)Tokens.VALUE;
	}

	private int Name()
	{
		var isKnown = Main.Variables.ContainsKey(yytext) || SystemFunctions.Functions.Any(f => f.Name == yytext.ToLower());
		return Token(isKnown ? Tokens.ID : Tokens.UID);
	}
%}

D       [0-9]+
N       [0-9]+(\.[0-9]+)?|\.[0-9]+
T       {D}:{D}(:{D})?

%%

[ \t\r\n]+                          { }
[@#]{D}(\/{D})?(_{T})?              { return Token(Tokens.DATE); }
{D}\/{D}\/{D}(_{T})?                { return Token(Tokens.DATE); }
{D}(\/{D})?_{T}                     { return Token(Tokens.DATE); }
@?{T}                               { return Token(Tokens.DATE); }
{D}\/{D}                            { if (Main.SpecialMulDivChar) return Token(Tokens.DATE);
                                      yyless(yytext.IndexOf('/')); return Number(yytext); }
{N}                                 { return Number(yytext); }
\"[^\"\n]*\"                        { if (!Main.SpecialMulDivChar) { yylval = new ValueType() { str = yytext.Substring(1, yyleng - 2) }; return (int)Tokens.STRING; }
                                      yyless(1); return Token(Tokens.MUL); }
\"                                  { return Token(Main.SpecialMulDivChar ? Tokens.MUL : Tokens.UNKNOWN); }
'                                   { return Token(Main.SpecialMulDivChar ? Tokens.DIV : Tokens.UNKNOWN); }
[A-Za-z][A-Za-z0-9_]*               { return Name(); }
@                                   { return Token(Tokens.AT); }
#                                   { return Token(Tokens.SHARP); }
=                                   { return Token(Tokens.ASSIGN); }
;                                   { return Token(Tokens.END); }
\+                                  { return Token(Tokens.PL); }
-                                   { return Token(Tokens.MI); }
\*                                  { return Token(Tokens.MUL); }
\/                                  { return Token(Tokens.DIV); }
%                                   { return Token(Tokens.MOD); }
~                                   { return Token(Tokens.BNOT); }
\^                                  { return Token(Tokens.XOR); }
"<<"                                { return Token(Tokens.SHL); }
">>"                                { return Token(Tokens.SHR); }
&                                   { return Token(Tokens.AND); }
\|                                  { return Token(Tokens.OR); }
\(                                  { return Token(Tokens.AL); }
\)                                  { return Token(Tokens.AR); }
\[                                  { return Token(Tokens.BL); }
\]                                  { return Token(Tokens.BR); }
_                                   { return Token(Tokens.UD); }
`                                   { return Token(Tokens.EXP); }
!                                   { return Token(Tokens.NOT); }
,                                   { return Token(Tokens.COMMA); }
.                                   { return Token(Tokens.UNKNOWN); }

%%
