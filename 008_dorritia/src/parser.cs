namespace dorritia
{
  using System;
  using System.Collections.Generic;
  using System.CodeDom.Compiler;

  [GeneratedCode("Gardens Point Parser Generator", "1.5.2")]
  public partial class Parser: QUT.Gppg.ShiftReduceParser<ValueType, QUT.Gppg.LexLocation>
  {
  private static Dictionary<int, string> aliases;
  private static QUT.Gppg.Rule[] rules = new QUT.Gppg.Rule[31];
  private static QUT.Gppg.State[] states = new QUT.Gppg.State[51];
  private static string[] nonTerms = new string[] {"$accept", "script", "code"
        , "primarycode"};
  private Script script;
  public Scanner scanner;
  }
}
