/*
 * Runs dorritia's parser in-process without executing anything. Each test writes script text into
 * a fresh temporary directory, loads the main file into a Script through Parse, and checks the
 * returned error count and the script's notifies. The grammar cases expect no notifies and no
 * errors. The error cases find one error by its original message and check that its formatted
 * message starts with the quoted file path and line. System object types are registered once
 * before any Script is built.
 */
using dorritia;
using Xunit;

/// <summary>dorritia's parser: every construct of the grammar, and syntax errors where they stand.</summary>
public class ParseTests
{
	/// <summary>
	/// Lazy runs the registration at most once, however many tests read Value, and its default mode
	/// stays thread-safe if test classes run concurrently.
	/// </summary>
	static readonly Lazy<bool> s_systemClasses = new(() => { SystemObjectManager.SetSystemObjectTypes(); return true; });

	static Script Parse(string dir, string main, out int errors)
	{
		_ = s_systemClasses.Value;
		var script = new Script(new string[0]);
		// A nonzero load result fails the test here, so later assertions only ever see parse
		// outcomes. Parse's return value becomes the caller's error count.
		Assert.Equal(0, script.SetScriptCodeFromFile(Path.Combine(dir, main)));
		errors = script.Parse();
		return script;
	}

	static string Write(string dir, string name, string text)
	{
		File.WriteAllText(Path.Combine(dir, name), text);
		// Returns only the bare name, so the call can be passed straight in as Parse's main
		// argument.
		return name;
	}

	[Theory]
	[InlineData("""
		// every statement and expression form (syntax version 15)
		/* a block
		   comment */
		import "lib.txt"
		var b = true; var n = 1.5e1; var s = "q\"\t"; var p = p"/tmp/x"; var r = /a(b)/i; var e = $HOME; var f = $"x{n}y{{}}";
		var a = [1, 2,]; var h = %{ k: 1, "s": 2 }; var h0 = %{}; var u = null;
		function named(x, y = 2) { return; }
		function rest(x, ...z) { return x; }
		var lambda = function (x) { return x; };
		var arrow = (x, ...y) => { return x; };
		var [t1, t2[2], *, t3[*]] = [1, 2, 3, 4, 5, 6];
		var [*, t4, [*]] = [1, 2, 3];
		n = -n + 1 * 2 / 3 % 4 - 5 << 1 >> 1 & 7 | 8 ^ 9;
		n += 1; n -= 1; n *= 1; n /= 1; n %= 9; n &= 1; n |= 1; n ^= 1; n <<= 1; n >>= 1; n++; n--; ++n; --n;
		b = !b && b || ~n < 1 && n <= 1 && n > 1 && n >= 1 && n == 1 && n != 1 && n is number && 1 in a && s match r;
		s = b ? s : (string)n;
		s = u ?? s;
		n = a[0] + h["k"] + a.count + Math.PI + Math.max(1, 2) + named(1) + lambda(1) + arrow(1) + half(4);
		var sb = new StringBuilder("x");
		sb.append(s);
		var cmd = `echo x`; var cmd2 = $("echo " + s);
		var all = @[gen()];
		if (b) { n = 0; } else if (n > 1) n = 1; else { n = 2; }
		while (false) break;
		do { continue; } while (false);
		loop (i : 2) { n = 0; } loop (i : 1, 2) { n = 0; }
		for (var i = 0; i < 1; i++) { n = 0; } for (;;) { break; }
		foreach (x in a) { n = 0; }
		fordir (x : p"/tmp", false) { n = 0; } fordirs (x : p"/tmp") { n = 0; }
		switch (n) {
		case 1:
			break;
		match $ > 1 && $0 != null && $1 != null && $& != null && $# > 0 && $[1] != null:
			break;
		default:
		}
		function gen() { yield 1; return 2; }
		class Base {
			x = 1;
			static count = 0;
			constructor(a) { this.x = a; }
			function get() { return this.x; }
			static function make() { return new Base(1); }
			property twice { getter { return this.x * 2; } setter { this.x = value / 2; } }
		}
		class Derived : Base {
			function get() { return base.get() + 1; }
		}
		var d = new Derived(2);
		n = d.get() + d.twice + Base.count + Base.make().get();
		;
		""")]
	[InlineData("""
		#syntax v16
		var g = 1;
		function f() { ::g = ::g + 1; return ::g; }
		""")]
	public void EveryConstructParses(string text)
	{
		// lib.txt is written next to main.txt, where the first case's import names it, and each
		// run gets its own directory.
		var dir = Directory.CreateTempSubdirectory().FullName;
		Write(dir, "lib.txt", "function half(x) { return x / 2; }\n");
		var script = Parse(dir, Write(dir, "main.txt", text), out var errors);
		// Comparing the messages to an empty array, rather than a count, makes a failure show
		// every notify text.
		Assert.Equal(new string[0], script.Notifies.AllNotifies.Select(n => n.Message));
		Assert.Equal(0, errors);
	}

	[Fact]
	public void SingleExpressionParses()
	{
		_ = s_systemClasses.Value;
		var script = new Script(new string[0]);
		script.SetScriptCode("1 + 2 * 3");
		Assert.Equal(0, script.Parse());
	}

	[Theory]
	[InlineData("var a = 1;\nvar b = a +;\n", 2, "Statement syntax error.")]
	[InlineData("var a = 1;\n\nvar b = [1, +];\n", 3, "Array syntax error.")]
	[InlineData("class C {\n  x = 1;\n  y = ;\n}\n", 3, "Class syntax error.")]
	[InlineData("var h = %{ a: 1, b };\n", 1, "Hash syntax error.")]
	[InlineData("#syntax x16\n", 1, "The pragma '#syntax' format is illegal.")]
	[InlineData("var g = ::x;\n", 1, "The syntax error in this version.")]
	[InlineData("var a = 1;\nimport \"missing.txt\"\n", 2, "Can not open import file")]
	public void SyntaxErrorsNameFileAndLine(string text, int line, string message)
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		var script = Parse(dir, Write(dir, "main.txt", text), out var errors);
		Assert.True(errors > 0);
		// StartsWith lets the import case match a message that continues past the expected text.
		var error = script.Notifies.ErrorList.First(n => n.OriginalMessage.StartsWith(message));
		// The formatted message reads 'path'(line:column...; cutting at the first ':' leaves, for
		// example, "'/tmp/d/main.txt'(2", which is compared with the expected path and line.
		Assert.Equal($"'{Path.Combine(dir, "main.txt")}'({line}", error.Message.Substring(0, error.Message.IndexOf(':')));
	}

	[Fact]
	public void ARedefinedClassNameIsOneError()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		var script = Parse(dir, Write(dir, "main.txt", "var A = 1;\nvar B = 2;\nclass A {\n  x = 1;\n}\nclass B : A {\n  y = 1;\n}\n"), out var errors);
		// Exactly two errors are expected, in order, one per class name already used by a
		// variable, with nothing extra for B naming A as its base.
		Assert.Equal(new[] { "Id 'A' has been defined.", "Id 'B' has been defined." }, script.Notifies.ErrorList.Select(n => n.OriginalMessage));
	}

	[Fact]
	public void ErrorsInAnImportedFileNameThatFile()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		Write(dir, "lib.txt", "var ok = 1;\nvar bad = ok +;\n");
		var script = Parse(dir, Write(dir, "main.txt", "var a = 1;\nimport \"lib.txt\"\nvar b = a -;\n"), out var errors);
		var messages = script.Notifies.ErrorList.Where(n => n.OriginalMessage == "Statement syntax error.").Select(n => n.Message).ToArray();
		Assert.Contains(messages, m => m.StartsWith($"'{Path.Combine(dir, "lib.txt")}'(2:"));
		Assert.Contains(messages, m => m.StartsWith($"'{Path.Combine(dir, "main.txt")}'(3:"));
	}
}
