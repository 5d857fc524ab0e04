namespace dorritia
{
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;

	/// <summary>
	///Parser Class
	///</summary>
	[GeneratedCodeAttribute( "Gardens Point Parser Generator", "1.5.2")]
	public partial class Parser : QUT.Gppg.ShiftReduceParser<ValueType, QUT.Gppg.LexLocation>
	{
		private static Dictionary<int, string> aliases;
		
		private Script script;

		public Scanner scanner;
		// TerminalToString converts a terminal to its readable representation
		// Most useful during debugging. The table has to be set by the user
		// (in our case this happens in the constructor of the parser).
		protected override string TerminalToString(int terminal)
		{
			if (aliases != null && aliases.ContainsKey(terminal))
				return aliases[terminal];
			else if (((Tokens)terminal).ToString() != terminal.ToString(CultureInfo.InvariantCulture))
				return ((Tokens)terminal).ToString();
			else
				return CharToString((char)terminal);
		}
		
		public Parser(Script script) : base(null)
		{
			this.script = script;
		}

		public bool Run(List<string> lines)
		{
			scanner = new Scanner();
			scanner.Script = script;
            scanner.Parser = this;
            scanner.SetSource(lines);
            this.Scanner = scanner;

            return Parse();
		}

		public override string FilePath
		{
			get
			{
				return script.CurrentFilePath;
			}
		}
}
}
