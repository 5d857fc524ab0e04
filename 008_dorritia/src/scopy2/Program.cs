using System;
using dorritia;

namespace scopy2
{
	class Program
	{
		/// <summary>
		/// Entry point: scopy2 [--debugger IP:PORT] [-I DIR]... SCRIPT [ARGS...] runs SCRIPT with
		/// ARGS as its ARGS, its output on stdout and its errors on stderr; imports are looked for
		/// beside the importing file, then in each DIR. The exit code is 0, or 1 when the script
		/// does not parse or its run fails. With --debugger the run waits for the debugger page
		/// served on IP:PORT.
		/// </summary>
		static int Main(string[] args)
		{
			string debugger = null;
			var importDirs = new System.Collections.Generic.List<string>();
			for (; args.Length > 1 && (args[0] == "--debugger" || args[0] == "-I"); args = args[2..])
			{
				if (args[0] == "-I")
					importDirs.Add(System.IO.Path.GetFullPath(args[1]));
				else
					debugger = args[1];
			}
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: scopy2 [--debugger IP:PORT] SCRIPT [ARGS...]");
				return 2;
			}
			SystemObjectManager.SetSystemObjectTypes();
			var pluginError = PluginManager.Manager.LoadPlugins(PluginManager.Manager.BaseDir);
			if (pluginError != null)
			{
				Console.Error.WriteLine(pluginError);
			}
			var script = new Script(args[1..]);
			script.OutputDelegateManager.AddNotifyDelegate(Console.Write);
			script.OutputDelegateManager.AddErrorDelegate(Console.Error.Write);
			importDirs.ForEach(script.AddImportSearchDir);
			var failed = script.SetScriptCodeFromFile(args[0]) != 0 || script.Parse() != 0;
			if (!failed)
			{
				failed = !new Interpreter(script, debugger != null, debugger).Run();
			}
			foreach (var notify in script.Notifies.AllNotifies)
			{
				Console.Error.WriteLine(notify.Message);
			}
			return failed ? 1 : 0;
		}
	}
}
