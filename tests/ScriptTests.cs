/*
 * Tests the language end to end by launching the built scopy2.dll under dotnet as a child process.
 * Each test writes main.txt and any helper files into a new temporary directory and runs the
 * program with that directory as its working directory. It then compares the exit code, standard
 * output and standard error with exact text. Expect covers the common case of empty stderr and
 * exit code 0. Tests that need extra files, options or a plugin-bearing program copy call Run or
 * RunProgram directly.
 */
using System.Diagnostics;
using Xunit;

/// <summary>Each job of the language, run from scopy2 on a script of its own.</summary>
public class ScriptTests
{
	/// <summary>
	/// Reuses the name of the test output's parent directory, so the program path mirrors the
	/// test's own build layout.
	/// </summary>
	public static readonly string ProgramDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../008_dorritia/src/scopy2/bin",
		new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0"));

	public static (int Code, string Out, string Err) Run(string dir, string script, params string[] args)
	{
		File.WriteAllText(Path.Combine(dir, "main.txt"), script);
		// main.txt always comes first and extra args follow it. FilesAndPaths expects ARGS to hold
		// only those extras, so "x", "y" give count 2.
		return RunProgram(ProgramDir, dir, args.Prepend("main.txt").ToArray());
	}

	public static (int Code, string Out, string Err) RunProgram(string programDir, string dir, params string[] args)
	{
		var info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
		info.ArgumentList.Add(Path.Combine(programDir, "scopy2.dll"));
		foreach (var arg in args)
			info.ArgumentList.Add(arg);
		using var process = Process.Start(info);
		// Both streams are drained asynchronously before waiting, so a child that fills one pipe
		// cannot stall while the test waits for exit.
		var output = process.StandardOutput.ReadToEndAsync();
		var error = process.StandardError.ReadToEndAsync();
		// After 60 seconds the whole process tree is killed and the test fails instead of hanging.
		if (!process.WaitForExit(60000))
		{
			process.Kill(true);
			Assert.Fail("scopy2 did not exit");
		}
		return (process.ExitCode, output.Result, error.Result);
	}

	static string Dir() => Directory.CreateTempSubdirectory("scopy2-").FullName;

	static void Expect(string script, string output, params string[] args)
	{
		// stderr is asserted first, so a script error shows up before any stdout mismatch.
		var (code, stdout, stderr) = Run(Dir(), script, args);
		Assert.Equal("", stderr);
		Assert.Equal(output, stdout);
		Assert.Equal(0, code);
	}

	[Fact]
	public void Output()
	{
		var (code, stdout, stderr) = Run(Dir(), """
			print("a\n");
			printf("%d-%s-%05.2f|%-3s|%x\n", 42, "s", 3.14159, "ab", 255);
			print(sprintf("[%3d]", 7) + "\n");
			error("e1\n");
			errorf("%s %d\n", "e2", 2);
			""");
		// "%05.2f" of 3.14159 gives "03.14", "%-3s" pads "ab" to "ab ", and "%x" of 255 gives
		// "ff". error and errorf write only to stderr.
		Assert.Equal((0, "a\n42-s-03.14|ab |ff\n[  7]\n", "e1\ne2 2\n"), (code, stdout, stderr));
	}

	[Fact]
	public void ValuesAndOperators()
	{
		// Traced, i goes 7, 10, 9, 18, 6, 1, 4, 2, 10, 8, 9. Then j = i++ gives j 9 and i 10, and
		// --i returns i to 9. The skipped array never calls hit, because every right side is
		// short-circuited, so m.n stays 0. Arrays compare by content, and %d prints true as 1.
		Expect("""
			var b = true; var n = 2.5; var s = "x\ty"; var i = (int)"7";
			var p = p"/a/b/c.txt"; var r = /b+/i; var v = null;
			printf("%d %s %s %s %s\n", b, n * 2, s, i + 1, p.name);
			i += 3; i -= 1; i *= 2; i /= 3; i %= 5; i <<= 2; i >>= 1; i |= 8; i &= 12; i ^= 1;
			var j = i++;
			--i;
			printf("%d %d %d %d %d %d %d\n", i, j, 7 % 4, 6 & 3, 6 | 3, 6 ^ 3, ~6);
			printf("%d %d %s %s %s\n", 1 << 4, 256 >> 2, 1 < 2 && 2 <= 2, 3 > 4 || 3 >= 3, !(1 == 1) || 1 != 1);
			printf("%s %s %s %s\n", 5 is number, "s" is string, (string)12 + "x", -n);
			printf("%s %s %s\n", i > 2 ? "big" : "small", v ?? "default", "aBBc" in r);
			var node = %{ next: %{ next: null } }; var steps = 0;
			while (node != null) { node = node.next; steps++; }
			printf("%s %s %s %s %d\n", [1] == null, %{ a: 1 } != null, [1, 2] == [1, 2], [1] != [2], steps);
			var m = %{ x: 6, n: 0 }; function hit(o) { o.n = o.n + 1; return true; }
			var skipped = [false && hit(m), true || hit(m), true ? 1 : hit(m), 1 ?? hit(m), v != null && v.count > 0];
			printf("%d %d %d\n", m.n, ~m.x, m.x);
			""", "1 5 x\ty 8 c.txt\n9 9 3 2 7 5 -7\n16 64 true true false\n1 1 12x -2.5\nbig default true\nfalse true true true 2\n0 -7 6\n");
	}

	[Fact]
	public void Functions()
	{
		// add(1) uses the default and gives 11, and sum's rest collects 2, 3, 4, giving 10. down
		// prints "<" on entry and "n>" after recursing, giving "<<<0>1>2>". call(sum) passes a
		// function as a value: 1+2+3 = 6.
		Expect("""
			function add(a, b = 10) { return a + b; }
			function sum(first, ...rest) { var total = first; foreach (r in rest) { total += r; } return total; }
			function fact(n) { if (n <= 1) { return 1; } return n * fact(n - 1); }
			function nothing() { return; }
			var twice = function (x) { return x * 2; };
			var plus = (x, y) => { return x + y; };
			printf("%d %d %d %d %d %d\n", add(1), add(1, 2), sum(1, 2, 3, 4), fact(5), twice(4), plus(2, 3));
			nothing();
			function fib(n) { if (n < 2) { return n; } return fib(n - 1) + fib(n - 2); }
			function down(n) { print("<"); if (n > 0) { down(n - 1); } printf("%d>", n); }
			printf("%d ", fib(10)); down(2); print("\n");
			function call(fn) { return fn(1, 2, 3); }
			printf("%d\n", call(sum));
			""", "11 3 10 120 8 5\n55 <<<0>1>2>\n6\n");
	}

	[Fact]
	public void ControlFlow()
	{
		// The while loop prints w1, skips 2 with continue and breaks at 4 before printing. loop (c
		// : 2) gives 0 and 1, while loop (c : 2, 2) starts at 2 for two passes. Both "two" and
		// "three" match /^t/, so default never prints.
		Expect("""
			var k = 0;
			while (k < 4) { k++; if (k == 2) { continue; } else if (k == 4) { break; } printf("w%d ", k); }
			do { k--; } while (k > 0);
			for (var m = 0; m < 3; m++) { printf("f%d ", m); }
			loop (c : 2) { printf("l%d ", c); }
			loop (c : 2, 2) { printf("L%d ", c); }
			foreach (e in [1, 2, 3]) { printf("e%d ", e); }
			foreach (kv in %{ a: 1 }) { printf("%s=%d ", kv.key, kv.value); }
			function gen() { yield 1; yield 2; }
			foreach (g in gen()) { printf("g%d ", g); }
			foreach (x in ["one", "two", "three"]) {
				switch (x) {
				case "one":
					print("case ");
					break;
				match $ in /^t/:
					print("match ");
					break;
				default:
					print("default ");
				}
			}
			print("\n");
			""", "w1 w3 f0 f1 f2 l0 l1 L2 L3 e1 e2 e3 a=1 g1 g2 case match match \n");
	}

	[Fact]
	public void ArraysAndHashes()
	{
		// a.count is still 4 and h.count still 3 after building b and h2, so + makes a new
		// collection and leaves its operands unchanged.
		Expect("""
			var a = [1, 2, 3,];
			a.add(4);
			a[0] = 10;
			var b = a + [5, 6];
			var h = %{ x: 1, "y": 2 };
			h["z"] = 3;
			var h2 = h + %{ w: 4 };
			var e = %{};
			printf("%d %d %d %d %d %d %d %d\n", a[0], a.count, b.count, b[5], h["z"], h.count, h2.count, e.count);
			printf("%s %s\n", 2 in a, 9 in a);
			""", "10 4 6 6 3 3 4 0\ntrue false\n");
	}

	[Fact]
	public void Classes()
	{
		// "rex!" and a count of 1 show that Animal's constructor runs once before Dog's appends
		// "!". Pup has no constructor yet still yields "p!". Shape: bare w reads the field, so
		// twice gives 2*3*2 = 12. Square's override is used by the inherited twice: 2*2*10*2 = 80.
		// local's parameter and local variable shadow the fields: 1+5 = 6.
		Expect("""
			class Animal {
				static count = 0;
				name = "x";
				constructor(n) { this.name = n; Animal.count = Animal.count + 1; }
				function speak() { return this.name + " speaks"; }
				static function kind() { return "animal"; }
				property upper {
					getter { return this.name.toUpper(); }
					setter { this.name = value; }
				}
			}
			class Dog : Animal {
				constructor(n) { this.name = this.name + "!"; }
				function speak() { return base.speak() + " woof"; }
			}
			var d = new Dog("rex");
			print(d.speak() + "\n");
			print(d.upper + "\n");
			d.upper = "max";
			printf("%s %d %s\n", d.name, Animal.count, Animal.kind());
			class Pup : Dog { }
			printf("%s %d\n", new Pup("p").name, Animal.count);
			class Node { v = 0; next = null; constructor(a, n) { this.v = a; this.next = n; } function sum() { var s = 0; if (this.next != null) { s = this.next.sum(); } return s + this.v; } }
			printf("%d\n", new Node(1, new Node(10, null)).sum());
			class Shape {
				w = 2;
				v = 0;
				constructor(v) { this.v = v; }
				function area() { return w * 3; }
				function twice() { return area() * 2; }
				function local(w) { var v = 5; return w + v; }
				static function half(w) { return w / 2; }
			}
			class Square : Shape { function area() { return this.w * this.w * 10; } }
			printf("%d %d %d %d %d\n", new Shape(3).v, new Shape(0).twice(), new Square(0).twice(), new Shape(0).local(1), Shape.half(8));
			""", "rex! speaks woof\nREX!\nmax 1 animal\np! 2\n11\n3 12 80 6 4\n");
	}

	[Fact]
	public void StringsRegexAndTuples()
	{
		// Here $# is 3, and $0 and $& are both the whole match. in searches, while match must
		// cover the whole string, so "abcd" fails. rest[*] takes 30 and 40, and two[2] takes two
		// elements, leaving last 9. middle[*] between head and tail takes 2, 3, 4.
		Expect("""
			var name = "world";
			print($"hello {name}, {1 + 2} {{x}}\n");
			if ("abc123def" in /([a-z]+)([0-9]+)/) { printf("%s|%s|%s|%d|%s|%s\n", $0, $1, $2, $#, $&, $[2]); }
			printf("%s %s\n", "abc" match /a.c/, "abcd" match /a.c/);
			var [p, q, rest[*]] = [10, 20, 30, 40];
			var [*, second, [*]] = [1, 2, 3, 4];
			var [two[2], last] = [7, 8, 9];
			printf("%d %d %d %d %d %d\n", p, q, rest.count, second, two.count, last);
			var [head, middle[*], tail] = [1, 2, 3, 4, 5];
			printf("%d %d %d\n", head, middle.count, tail);
			""", "hello world, 3 {x}\nabc123|abc|123|3|abc123|123\ntrue false\n10 20 2 2 2 9\n1 3 5\n");
	}

	[Fact]
	public void Coprocess()
	{
		// @[...] gathers every yield into an array. last() gives [1, 2], so a generator's return
		// value becomes the final element. upTo stops at return, giving 2 and 3 elements. Breaking
		// out of fibs prints only 55, and nested generators on instances give 00 to 12.
		Expect("""
			function numbers(n) { loop (i : n) { yield i * 10; } }
			foreach (v in numbers(3)) { printf("%d ", v); }
			var all = @[numbers(4)];
			printf("%d %d\n", all.count, all[3]);
			function fib(n) { if (n < 2) { return n; } return fib(n - 1) + fib(n - 2); }
			function fibs() { yield fib(10); yield fib(6); }
			foreach (v in fibs()) { printf("%d ", v); break; }
			var left = numbers(5);
			function tree(n) { if (n > 0) { foreach (c in tree(n - 1)) { yield c; } } yield n; }
			var two = numbers(2); var three = numbers(3);
			printf("%d %d %d ", @[tree(2)][2], @[two].count, @[three].count);
			function last() { yield 1; return 2; }
			function upTo(n) { foreach (i in [0, 1, 2, 3]) { if (i == n) { return; } yield i; } }
			printf("%d %d %d %d ", @[last()][1], @[last()].count, @[upTo(2)].count, @[upTo(3)].count);
			class T { n = 0; constructor(count) { n = count; } function items() { var i = 0; while (i < this.n) { yield i; i++; } } }
			foreach (x in new T(2).items()) { foreach (y in new T(3).items()) { printf("%d%d ", x, y); } }
			print("end\n");
			""", "0 10 20 4 30\n55 2 2 3 2 2 2 3 00 01 02 10 11 12 end\n");
	}

	[Fact]
	public void ImportAndReadScript()
	{
		// far.txt is found only through the "-I lib" option. child.txt's print of "big" reaches
		// the parent's stdout before "true 6" (2*3). A runtime error in failing.txt goes to stderr
		// under its own path, while readScript returns false and the parent keeps running.
		var dir = Dir();
		Directory.CreateDirectory(Path.Combine(dir, "lib"));
		File.WriteAllText(Path.Combine(dir, "near.txt"), "function half(x) { return x / 2; }\n");
		File.WriteAllText(Path.Combine(dir, "lib", "far.txt"), "var far = \"far\";\n");
		File.WriteAllText(Path.Combine(dir, "child.txt"), "var result = input * 3;\nswitch (result) {\nmatch $ > 5:\n\tprint(\"big\\n\");\n}\n");
		File.WriteAllText(Path.Combine(dir, "broken.txt"), "var x = ;\n");
		File.WriteAllText(Path.Combine(dir, "failing.txt"), "var x = [1];\nvar y = x[3];\n");
		File.WriteAllText(Path.Combine(dir, "main.txt"), """
			import "near.txt"
			import "far.txt"
			printf("%d %s\n", half(10), far);
			var r = readScript("child.txt", %{ input: 2 });
			printf("%s %d\n", r["success"], r["vars"]["result"]);
			printf("%s %d\n", readScript("broken.txt", %{})["success"], readScript("broken.txt", %{})["errors"].count);
			printf("%s\n", readScript("failing.txt", %{})["success"]);
			print("still running\n");
			""");
		// Called directly because the option must come before main.txt.
		var (code, stdout, stderr) = RunProgram(ProgramDir, dir, "-I", "lib", "main.txt");
		Assert.Equal((0, "5 far\nbig\ntrue 6\nfalse 2\nfalse\nstill running\n"), (code, stdout));
		Assert.Contains("failing.txt'(2:", stderr);
	}

	[Fact]
	public void Fordir()
	{
		var dir = Dir();
		Directory.CreateDirectory(Path.Combine(dir, "files", "sub"));
		foreach (var file in new[] { "files/a.txt", "files/b.txt", "files/sub/c.txt" })
			File.WriteAllText(Path.Combine(dir, file), file);
		var (code, stdout, _) = Run(dir, """
			var names = [];
			fordir (f : p"files", false) { names.add(f.name); }
			var all = [];
			fordirs (f : p"files") { all.add(f.name); }
			var seen = 0;
			fordir (f : p"files", false) { seen++; break; }
			printf("%d %s %s %s %d %s %d\n", names.count, "a.txt" in names, "sub" in names, "c.txt" in names, all.count, "c.txt" in all, seen);
			""");
		// fordir with false lists only the top level, including sub but not c.txt, while fordirs
		// reaches c.txt. break ends the loop after one entry.
		Assert.Equal((0, "3 true true false 5 true 1\n"), (code, stdout));
	}

	[Fact]
	public void CommandsAndEnvironment()
	{
		var (code, stdout, _) = Run(Dir(), """
			var out = `echo hello`;
			printf("[%s]\n", out.trim());
			`exit 3`;
			$GREETING = "hi";
			print(`echo ${GREETING} there`);
			setEnvironmentVariable("OTHER", "zz");
			printf("%s %s %s\n", $OTHER, ${GREETING}, $HOME != null);
			var line = "echo run from a string";
			print($(line));
			""");
		// Exit 0 overall shows `exit 3` does not stop the script. A variable assigned through
		// $GREETING is seen by the child shell's ${GREETING}, and $(line) runs a command built at
		// run time.
		Assert.Equal((0, "[hello]\nhi there\nzz hi true\nrun from a string\n"), (code, stdout));
	}

	[Fact]
	public void DotNetInterop()
	{
		// Script code calls .NET members by lower-case names such as append, length and year.
		Expect("""
			var sb = new StringBuilder("ab");
			sb.append("cd");
			var d = new DateTime(2024, 1, 5);
			printf("%s %d %s %s\n", sb.toString(), sb.length, Math.max(3, 7), Math.PI > 3);
			printf("%d %s %s %s\n", d.year, d.dayOfWeek, DayOfWeek.Monday, Path.getFileName("/a/b/c.txt"));
			printf("%s %s %s\n", d.dayOfWeek == DayOfWeek.Friday, d.dayOfWeek != DayOfWeek.Friday, rand() != rand());
			""", "abcd 4 7 true\n2024 Friday Monday c.txt\ntrue false true\n");
	}

	[Fact]
	public void FilesAndPaths()
	{
		var dir = Dir();
		Directory.CreateDirectory(Path.Combine(dir, "sub"));
		var (code, stdout, _) = Run(dir, """
			writeText("out.txt", ["one", "two"]);
			var back = readText("out.txt");
			var start = currentDir();
			changeCurrentDir("sub");
			printf("%d %s %s\n", back.count, back[1], currentDir() == start + "/sub");
			printf("%s %s %s %s\n", getDirectory("/a/b/c.txt"), getFileExtension("/a/b/c.txt"), getFileName("/a/b/c.txt"), getFileNameWithoutExtension("/a/b/c.txt"));
			printf("%s %s\n", lastModified(start + "/out.txt") in /^\d{4}\/\d\d\/\d\d /, rand() >= 0);
			printf("%d %s\n", ARGS.count, ARGS[1]);
			""", "x", "y");
		// writeText writes the array as two lines, which readText reads back. lastModified's text
		// is expected to start with a slash-separated year, month and day.
		Assert.Equal((0, "2 two true\n/a/b txt c.txt c\ntrue true\n2 y\n"), (code, stdout));
	}

	/// <summary>A copy of the program with SamplePlugin beside it.</summary>
	public static string ProgramWithPlugin()
	{
		// Copies the whole program before adding SamplePlugin.dll, so plugin loading is tested
		// without changing the shared program directory.
		var program = Dir();
		foreach (var file in Directory.GetFiles(ProgramDir))
			File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
		var plugin = Path.Combine(ProgramDir, "../../../../../../tests/SamplePlugin/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0/SamplePlugin.dll");
		File.Copy(plugin, Path.Combine(program, "SamplePlugin.dll"));
		return program;
	}

	[Fact]
	public void Plugins()
	{
		var program = ProgramWithPlugin();
		var dir = Dir();
		File.WriteAllText(Path.Combine(dir, "main.txt"), "var g = new Greeter(\"bob\");\nvar h = new Greeter(\"bob\");\nprint(g.greet() + \" \" + shout(\"hey\") + \"\\n\");\nprintf(\"%s %s\\n\", g == g, g == h);\n");
		// g == g is true but g == h is false although both wrap "bob", unlike arrays, which
		// compare by content.
		Assert.Equal((0, "hello bob HEY!\ntrue false\n", ""), RunProgram(program, dir, "main.txt"));
	}

	[Fact]
	public void ErrorsAndSyntaxVersion()
	{
		var dir = Dir();
		// A syntax error exits with 1 and no output. A runtime error keeps the output printed
		// before it, and negating null at 3:9 gives the exact message. Under v16, ::g reaches the
		// global, but a bare g += 1 inside a function is an unbound local error.
		var (code, stdout, stderr) = Run(dir, "var a = 1;\nvar b = a +;\n");
		Assert.Equal((1, ""), (code, stdout));
		Assert.Contains("main.txt'(2:12) : Error : Syntax error", stderr);
		(code, stdout, stderr) = Run(dir, "print(\"before\\n\");\nvar a = [1];\nvar b = a[5];\n");
		Assert.Equal((1, "before\n"), (code, stdout));
		Assert.Contains("main.txt'(3:", stderr);
		(code, _, stderr) = Run(dir, "var a = [1];\nvar h = a[0] == 1 ? null : 1;\nvar z = -h;\n");
		Assert.Equal((1, "'" + Path.Combine(dir, "main.txt") + "'(3:9) : Invalid operator '-' at an expression type 'Null'.\n"), (code, stderr));
		(code, _, stderr) = Run(dir, "#syntax v17\nvar a = 1;\n");
		Assert.Equal(1, code);
		Assert.Contains("main.txt'(1:1) : Error : The syntax version number '17' is illegal.", stderr);
		Expect("#syntax v16\nvar g = 1;\nfunction f() { ::g = ::g + 1; return ::g; }\nprintf(\"%d\\n\", f());\n", "2\n");
		(code, _, stderr) = Run(dir, "#syntax v16\nvar g = 1;\nfunction f() { g += 1; }\n");
		Assert.Equal(1, code);
		Assert.Contains("Unbound local error in operator '+='.", stderr);
	}
}
