namespace CsCalcLibTest;

/// <summary>
/// The built-in functions: CalcMain.Initialize registers every public static method of this class.
/// It has none; hosts add their functions with CalcMain.AddFunctions and AddCallbackFunction.
/// </summary>
public static class DefaultGlobalFunctions
{
}
