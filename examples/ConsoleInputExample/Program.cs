// Asks in a terminal for a text, a yes/no, a choice, a number typed as an expression, a date and a
// file path, and prints the answers. Tab, the arrow keys and Enter complete; Escape skips.
using System;
using System.IO;
using System.Linq;
using System.Text;
using SConsoleInput;

var input = new SConsoleInput.SConsoleInput(new FolderManager());
var answers = new (string, SInputData)[]
{
	("text", new SInputData("Your name?")),
	("yes/no", new SInputData(SInputData.InputType.YesNo, "Continue? $$", SInputData.YesNo.ToArray())),
	("choice", new SInputData(SInputData.InputType.Selection, "Colour? $$", "red", "*green", "blue")),
	("number", new SInputData(SInputData.InputType.Number, "A number (an expression such as 1+2*3)?")),
	("date", new SInputData(SInputData.InputType.Date, "A date (such as 2024/1/5 or @3 for three days from now)?")),
	("file", new SInputData("A file here? $$") { Type = SInputData.InputType.File, BaseDirectory = "." }),
}.Select(q => (q.Item1, input.GetInput(q.Item2))).ToList();

Console.WriteLine();
foreach (var (name, answer) in answers)
	Console.WriteLine($"{name}: {answer}");

/// <summary>Lists the folders and files of the working folder for path prompts.</summary>
class FolderManager : ISConsoleInputManager
{
	public string GetFullPath(string path) => Path.GetFullPath(path);

	public SStringItems GetFileList(string path, bool isDirectoryOnly, string[] fileExtensions)
	{
		var dir = path.Length == 0 ? "." : path;
		if (!Directory.Exists(dir))
			return new SStringItems(new string[0]);
		var dirs = Directory.GetDirectories(dir).Select(d => Path.GetFileName(d) + SConsoleInput.SConsoleInput.SeparatorChar + "d");
		var files = isDirectoryOnly ? Enumerable.Empty<string>() : Directory.GetFiles(dir)
			.Where(f => fileExtensions == null || fileExtensions.Any(e => f.EndsWith("." + e, StringComparison.OrdinalIgnoreCase)))
			.Select(f => Path.GetFileName(f) + SConsoleInput.SConsoleInput.SeparatorChar + "f");
		return new SStringItems(dirs.Concat(files).OrderBy(n => n).ToArray());
	}

	public StringBuilder GetNewPathStringBuilder(StringBuilder sb, SStringItems stringItems, int index)
	{
		var text = sb.ToString();
		var cut = text.LastIndexOfAny(new[] { '/', '\\' }) + 1;
		return new StringBuilder(text.Substring(0, cut) + stringItems.Items[index]);
	}

	public string SetTemporaryCurrentDirectory(string path)
	{
		var before = Directory.GetCurrentDirectory();
		if (path != null)
			Directory.SetCurrentDirectory(path);
		return before;
	}

	public void RestoreTemporaryCurrentDirectory(string path) => Directory.SetCurrentDirectory(path);

	public void OnForcedStopped() { }
}
