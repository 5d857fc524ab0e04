/*
 * Supplies a plugin whose ClassTypes and MethodTypes expose Greeter as a script class and
 * SampleFunctions' static methods as script functions, loaded by ScriptTests.Plugins.
 */
using System;
using dorritia;

public class Greeter
{
	public Greeter(string name) { Name = name; }
	public string Name { get; set; }
	public string Greet() => "hello " + Name;
}

public static class SampleFunctions
{
	public static string shout(string text) => text.ToUpper() + "!";
	/// <summary>
	/// The first parameter is cast to Script to reach its interpreter, and the function is called
	/// with no arguments.
	/// </summary>
	public static SValue callBack(object _script, SValue function) => function.CallFunction(((Script)_script).Interpreter, new SValue[0], null);
}

public class SamplePlugin : IPlugin
{
	public string Name => "sample";
	public string Version => "1.0";
	public string Author => "tests";
	public string Description => "a class and a function for scripts";
	public Type[] ClassTypes => new[] { typeof(Greeter) };
	public Type[] MethodTypes => new[] { typeof(SampleFunctions) };
}
