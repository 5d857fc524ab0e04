using System;
using System.Collections;
using System.Collections.Generic;

namespace SEnvironmentVariables
{
	/// <summary>
	/// An in-memory table of environment variables over the environment of this process: a name
	/// not in the table reads as the process's variable. Child processes get the table on top of
	/// the process environment.
	/// </summary>
	public class SEnvironmentVariables
	{
		/// <summary>fromProcess: start with the variables of this process; otherwise empty.</summary>
		public SEnvironmentVariables(bool fromProcess)
		{
			if (fromProcess) {
				foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
					Variables[(string)entry.Key] = (string)entry.Value;
			}
		}

		public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

		/// <summary>The value in the table, else the process's; null for an unknown name.</summary>
		public string this[string name]
		{
			get { return Variables.TryGetValue(name, out var value) ? value : Environment.GetEnvironmentVariable(name); }
		}

		/// <summary>Sets a variable; a null value removes it.</summary>
		public void Set(string name, string value)
		{
			if (value == null)
				Variables.Remove(name);
			else
				Variables[name] = value;
		}
	}
}
