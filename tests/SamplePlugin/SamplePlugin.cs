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
