/*
 * The scanner of dorritia (gplex). Generate Scanner.cs with the gplex of the YaccLexTools.Gplex
 * package (see README.md):
 *   gplex /out:Scanner.cs dorritia.lex
 * then delete the generated BlockReader delegate (BlockReader.cs holds it).
 *
 * Besides the tokens it imports files (import "file" takes the rest of its line; the file is
 * opened through Script.ImportScriptCodeFromFile and read before the rest of this one), resumes
 * the importing file at the end of an imported one (Script.CloseLines), counts the lines into
 * Parser.LineNumber and reports syntax errors through the script's Notifies.
 *
 * Lexemes: comments (// to the end of the line, and from slash-star to star-slash); ## (start of a single expression); #syntax; keywords; an
 * identifier naming a registered system class is TYPE (after a dot every name is ID); numbers
 * (double); "string" with C escapes; $"text {expr} text" interpolated ({{ and }} for braces);
 * p"path"; /regex/imsxn where an operand cannot end (else /); `command`; $(expr) runs a string
 * as a command; $NAME and ${NAME} environment variables; $ (switch value), $0..$n, $& (whole
 * match), $# (group count), $[n]; @[expr] (coprocess to array); %{ key: value } (hash); ::name
 * (global); [*] (rest of an array in a tuple); (type) casts; (a, b) => { } lambdas.
 */
%namespace dorritia
%scannertype Scanner
%visibility public
%tokentype Tokens
%using QUT.Gppg;
%using System.Text.RegularExpressions;

%{
	public Script Script { get; set; }
	public Parser Parser { get; set; }
	/// <summary>The last token returned, for the tokens whose meaning depends on what precedes them.</summary>
	private Tokens _last = Tokens.END;

	private static readonly Dictionary<string, Tokens> s_keywords = new Dictionary<string, Tokens>() {
		{ "bool", Tokens.TBOOL }, { "int", Tokens.TINTEGER }, { "number", Tokens.TNUMBER }, { "string", Tokens.TSTRING },
		{ "path", Tokens.TPATH }, { "regex", Tokens.TREGEX }, { "array", Tokens.TARRAY }, { "hash", Tokens.THASH },
		{ "var", Tokens.TVAR }, { "class", Tokens.TCLASS }, { "static", Tokens.TSTATIC }, { "true", Tokens.TTRUE },
		{ "false", Tokens.TFALSE }, { "this", Tokens.TTHIS }, { "base", Tokens.TBASE }, { "null", Tokens.TNULL },
		{ "function", Tokens.TFUNCTION }, { "property", Tokens.TPROPERTY }, { "getter", Tokens.TGETTER },
		{ "setter", Tokens.TSETTER }, { "for", Tokens.TFOR }, { "foreach", Tokens.TFOREACH }, { "do", Tokens.TDO },
		{ "while", Tokens.TWHILE }, { "loop", Tokens.TLOOP }, { "if", Tokens.TIF }, { "else", Tokens.TELSE },
		{ "break", Tokens.TBREAK }, { "continue", Tokens.TCONTINUE }, { "return", Tokens.TRETURN },
		{ "yield", Tokens.TYIELD }, { "switch", Tokens.TSWITCH }, { "case", Tokens.TCASE },
		{ "default", Tokens.TDEFAULT }, { "new", Tokens.TNEW }, { "constructor", Tokens.TCONSTRUCTOR },
		{ "fordir", Tokens.TFORDIR }, { "fordirs", Tokens.TFORDIRS }, { "in", Tokens.TIN },
		{ "match", Tokens.TMATCH }, { "is", Tokens.ISTYPE },
	};

	/// <summary>Tokens after which an operand has ended, so / divides.</summary>
	private static readonly HashSet<Tokens> s_operandEnds = new HashSet<Tokens>() {
		Tokens.ID, Tokens.TYPE, Tokens.NUMBER, Tokens.STRING, Tokens.FSTRING, Tokens.REGEX, Tokens.PATH,
		Tokens.COMMAND, Tokens.ENVID, Tokens.DVAL, Tokens.DALLVAL, Tokens.DVALCOUNT, Tokens.TDOL, Tokens.TTRUE,
		Tokens.TFALSE, Tokens.TNULL, Tokens.TTHIS, Tokens.AR, Tokens.BR, Tokens.PL2, Tokens.MI2,
	};

	public void SetSource(List<string> lines)
	{
		SetSource((IList<string>)lines);
		Parser.LineNumber = 1;
	}

	/// <summary>Resumes lines at position, the start of a line (as currentPos gave it).</summary>
	public void SetSource(List<string> lines, int position)
	{
		SetSource((IList<string>)lines);
		// Read up to position: the line buffer learns its lines as it reads them.
		while (readPos < position && code != ScanBuff.EndOfFile)
			GetCode();
	}

	/// <summary>The position of the next character to read.</summary>
	public int currentPos()
	{
		return readPos;
	}

	protected override bool yywrap()
	{
		return Script.CloseLines();
	}

	public override void yyerror(string format, params object[] args)
	{
		Script.Notifies.OutError(yylloc, "%s", args.Length > 0 ? string.Format(format, args) : format);
	}

	private LexLocation Location()
	{
		return new LexLocation(Parser.FilePath, Parser.LineNumber, tokCol + 1, Parser.LineNumber, tokCol + 1 + yyleng);
	}

	private int Token(Tokens token)
	{
		return Token(token, new ValueType());
	}

	private int Token(Tokens token, ValueType value)
	{
		yylloc = Location();
		yylval = value;
		_last = token;
		return (int)token;
	}

	/// <summary>Lines counted in text that may hold line ends.</summary>
	private void CountLines(string text)
	{
		foreach (var c in text)
			if (c == '\n') Parser.LineNumber++;
	}

	private static string Unescape(string text)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < text.Length; i++) {
			char c = text[i];
			if (c != '\\' || i + 1 >= text.Length) {
				sb.Append(c);
				continue;
			}
			c = text[++i];
			sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c == '0' ? '\0' : c);
		}
		return sb.ToString();
	}

	/// <summary>The parts of $"...": literal text as it is, expressions after SValue.InterpolationStringSeparator.</summary>
	private static string[] Interpolation(string body)
	{
		var parts = new List<string>();
		var sb = new StringBuilder();
		for (int i = 0; i < body.Length; i++) {
			char c = body[i];
			if ((c == '{' || c == '}') && i + 1 < body.Length && body[i + 1] == c) {
				sb.Append(c);
				i++;
			} else if (c == '{') {
				int end = body.IndexOf('}', i);
				if (sb.Length > 0) parts.Add(Unescape(sb.ToString()));
				sb.Clear();
				parts.Add(SValue.InterpolationStringSeparatorString + body.Substring(i + 1, end - i - 1));
				i = end;
			} else {
				sb.Append(c);
			}
		}
		if (sb.Length > 0 || parts.Count == 0) parts.Add(Unescape(sb.ToString()));
		return parts.ToArray();
	}

	private int Word()
	{
		var text = yytext;
		if (_last != Tokens.DOT) {
			if (s_keywords.TryGetValue(text, out var keyword))
				return Token(keyword);
			if (SystemObjectManager.HasSystemObjectType(text))
				return Token(Tokens.TYPE, new ValueType() { type = new SType(SystemObjectManager.GetSystemObjectType(text)) });
		}
		return Token(Tokens.ID, new ValueType() { str = text });
	}

	/// <summary>A ( before "type )" opens a cast.</summary>
	private int Parenthesis()
	{
		var word = yytext.Trim('(', ')', ' ', '\t');
		var isType = (s_keywords.TryGetValue(word, out var keyword) && keyword >= Tokens.TBOOL && keyword <= Tokens.TVAR)
			|| word == "function" || SystemObjectManager.HasSystemObjectType(word);
		yyless(1);
		return Token(isType ? Tokens.TAL : Tokens.AL);
	}

	private int Regex()
	{
		var text = yytext;
		if (s_operandEnds.Contains(_last)) {
			if (text[1] == '=') {
				yyless(2);
				return Token(Tokens.DIV_EQ);
			}
			yyless(1);
			return Token(Tokens.DIV);
		}
		int end = text.LastIndexOf('/');
		var options = RegexOptions.None;
		foreach (var c in text.Substring(end + 1))
			options |= c == 'i' ? RegexOptions.IgnoreCase : c == 'm' ? RegexOptions.Multiline : c == 's' ? RegexOptions.Singleline
				: c == 'x' ? RegexOptions.IgnorePatternWhitespace : RegexOptions.ExplicitCapture;
		try {
			return Token(Tokens.REGEX, new ValueType() { regex = new Regex(text.Substring(1, end - 1).Replace("\\/", "/"), options) });
		} catch (ArgumentException e) {
			yylloc = Location();
			Script.Notifies.OutError(yylloc, "The regular expression '%s' is illegal: %s", text, e.Message);
			return Token(Tokens.REGEX, new ValueType() { regex = new Regex("") });
		}
	}

	private void Import()
	{
		var text = yytext;
		int start = text.IndexOf('"') + 1;
		var path = text.Substring(start, text.IndexOf('"', start) - start);
		yylloc = Location();
		// The importing file resumes on the next line.
		if (code == '\n')
			GetCode();
		// On success the imported file's lines are this scanner's source from here on.
		if (Script.ImportScriptCodeFromFile(yylloc, path) != 0)
			Parser.LineNumber++;
	}
%}

ID      [A-Za-z_][A-Za-z0-9_]*
WS      [ \t]*
STRCHAR [^\"\\\n]|\\.

%%

[ \t\r]+                                   { }
\n                                         { Parser.LineNumber++; }
"//"[^\n]*                                 { }
"/*"([^*]|\*+[^*/])*\*+"/"                 { CountLines(yytext); }
^{WS}import{WS}\"[^\"\n]*\"[^\n]*          { Import(); }
"##"                                       { return Token(Tokens.SHARP); }
"#syntax"                                  { return Token(Tokens.PSYNTAX); }
{ID}                                       { return Word(); }
[0-9]+(\.[0-9]+)?([eE][-+]?[0-9]+)?        { return Token(Tokens.NUMBER, new ValueType() { fv = double.Parse(yytext, CultureInfo.InvariantCulture) }); }
\"({STRCHAR})*\"                           { return Token(Tokens.STRING, new ValueType() { str = Unescape(yytext.Substring(1, yyleng - 2)) }); }
p\"({STRCHAR})*\"                          { return Token(Tokens.PATH, new ValueType() { path = new SFile(Script, Unescape(yytext.Substring(2, yyleng - 3))) }); }
\$\"({STRCHAR}|\{\{|\}\}|\{[^{}\n]*\})*\"  { return Token(Tokens.FSTRING, new ValueType() { fstr = Interpolation(yytext.Substring(2, yyleng - 3)) }); }
`[^`\n]*`                                  { return Token(Tokens.COMMAND, new ValueType() { str = yytext.Substring(1, yyleng - 2) }); }
\/([^\/\\\n]|\\.)+\/[imsxn]*               { return Regex(); }
\$[0-9]+                                   { return Token(Tokens.DVAL, new ValueType() { iv = int.Parse(yytext.Substring(1)) }); }
\$&                                        { return Token(Tokens.DALLVAL); }
\$#                                        { return Token(Tokens.DVALCOUNT); }
\$\[                                       { return Token(Tokens.DOL_INDEXER); }
\$\(                                       { yyless(1); return Token(Tokens.VCOMMAND); }
\${ID}                                     { return Token(Tokens.ENVID, new ValueType() { str = yytext.Substring(1) }); }
\$\{{ID}\}                                 { return Token(Tokens.ENVID, new ValueType() { str = yytext.Substring(2, yyleng - 3) }); }
\$                                         { return Token(Tokens.TDOL); }
@\[                                        { return Token(Tokens.HBL); }
%\{                                        { return Token(Tokens.NCL); }
\[{WS}\*{WS}\]                             { return Token(Tokens.TWILDARRAY); }
\({WS}{ID}{WS}\)                           { return Parenthesis(); }
\({WS}((\.\.\.)?{ID}{WS}(,{WS}(\.\.\.)?{ID}{WS})*)?\){WS}=>   { yyless(1); return Token(Tokens.RAL); }
\){WS}=>                                   { return Token(Tokens.ARROW); }
"..."                                      { return Token(Tokens.DOT3); }
"::"                                       { return Token(Tokens.DCL); }
"."                                        { return Token(Tokens.DOT); }
","                                        { return Token(Tokens.COMMA); }
":"                                        { return Token(Tokens.COLON); }
";"                                        { return Token(Tokens.END); }
"??"                                       { return Token(Tokens.QUESTION2); }
"?"                                        { return Token(Tokens.QUESTION); }
"++"                                       { return Token(Tokens.PL2); }
"--"                                       { return Token(Tokens.MI2); }
"+="                                       { return Token(Tokens.PL_EQ); }
"-="                                       { return Token(Tokens.MI_EQ); }
"*="                                       { return Token(Tokens.MUL_EQ); }
"/="                                       { return Token(Tokens.DIV_EQ); }
"%="                                       { return Token(Tokens.MOD_EQ); }
"^="                                       { return Token(Tokens.XOR_EQ); }
"|="                                       { return Token(Tokens.OR_EQ); }
"&="                                       { return Token(Tokens.AND_EQ); }
"<<="                                      { return Token(Tokens.SHL_EQ); }
">>="                                      { return Token(Tokens.SHR_EQ); }
"&&"                                       { return Token(Tokens.CAND); }
"||"                                       { return Token(Tokens.COR); }
"=="                                       { return Token(Tokens.EQ); }
"!="                                       { return Token(Tokens.NE); }
">="                                       { return Token(Tokens.GE); }
"<="                                       { return Token(Tokens.LE); }
"<<"                                       { return Token(Tokens.SHL); }
">>"                                       { return Token(Tokens.SHR); }
">"                                        { return Token(Tokens.GT); }
"<"                                        { return Token(Tokens.LT); }
"="                                        { return Token(Tokens.ASSIGN); }
"+"                                        { return Token(Tokens.PL); }
"-"                                        { return Token(Tokens.MI); }
"*"                                        { return Token(Tokens.MUL); }
"/"                                        { return Token(Tokens.DIV); }
"%"                                        { return Token(Tokens.MOD); }
"^"                                        { return Token(Tokens.XOR); }
"&"                                        { return Token(Tokens.AND); }
"|"                                        { return Token(Tokens.OR); }
"!"                                        { return Token(Tokens.NOT); }
"~"                                        { return Token(Tokens.BNOT); }
"("                                        { return Token(Tokens.AL); }
")"                                        { return Token(Tokens.AR); }
"["                                        { return Token(Tokens.BL); }
"]"                                        { return Token(Tokens.BR); }
"{"                                        { return Token(Tokens.CL); }
"}"                                        { return Token(Tokens.CR); }
.                                          { yylloc = Location(); Script.Notifies.OutError(yylloc, "The character '%s' is illegal.", yytext); }

%%
