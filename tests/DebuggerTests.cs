/*
 * Runs scopy2 as a child process with --debugger and plays the debugger page over a WebSocket,
 * exchanging SCPOH packets. Debug writes the script and its breakpoint and watch settings, starts
 * the process, and waits until the page is served. It sends Start and ReadyTextEditor, then waits
 * for the first Pause. Each test's callback then steps or runs with Command packets, inspecting
 * the packets the page collected, until CloseDebugger; Debug then sends End and checks the exit
 * code and stdout.
 */
using System.Diagnostics;
using System.Net.WebSockets;
using CsSCPOH;
using dorritia;
using Xunit;

/// <summary>scopy2's debugger, driven through its real server the way the page drives it.</summary>
public class DebuggerTests
{
	class Page : IDisposable
	{
		/// <summary>
		/// One client connection; every packet sent and received goes through it.
		/// </summary>
		readonly ClientWebSocket _socket = new();
		/// <summary>
		/// Packet id for Send, raised by one per packet.
		/// </summary>
		short _id;
		/// <summary>
		/// Every packet read by WaitFor, in order, including those before the awaited one; tests
		/// reset it to look at one step only.
		/// </summary>
		public List<APacket> Received = new();

		public Page(int port) => _socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), Timeout(10)).Wait();

		/// <summary>
		/// Each call makes a token that cancels after the given seconds, bounding one socket
		/// operation.
		/// </summary>
		static CancellationToken Timeout(int seconds) => new CancellationTokenSource(TimeSpan.FromSeconds(seconds)).Token;

		public void Send(string name, params (string Key, object Value)[] fields)
		{
			var packet = new APacket(name, _id++);
			foreach (var (key, value) in fields)
				packet.SetObject(key, value);
			var writer = new SCPOHSerializeManager();
			// Sends go uncompressed, while the reader side accepts what the server sends through
			// DeserializeOpen.
			writer.SerializeOpenNoCompress();
			writer.WritePacket(packet);
			_socket.SendAsync(writer.Close(), WebSocketMessageType.Binary, true, Timeout(10)).Wait();
		}

		/// <summary>Packets up to the first one named name.</summary>
		public APacket WaitFor(string name)
		{
			for (; ; )
			{
				var buffer = new MemoryStream();
				WebSocketReceiveResult result;
				do
				{
					// A message larger than one 64 KiB chunk arrives over several receives and is
					// gathered until EndOfMessage.
					var chunk = new byte[65536];
					result = _socket.ReceiveAsync(chunk, Timeout(20)).Result;
					buffer.Write(chunk, 0, result.Count);
				} while (!result.EndOfMessage);
				// On a close frame the close is answered before failing, so the wait reports which
				// packet never came.
				if (result.MessageType == WebSocketMessageType.Close)
				{
					_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", Timeout(10)).Wait();
					throw new InvalidOperationException($"closed while waiting for {name}");
				}
				var reader = new SCPOHSerializeManager();
				reader.DeserializeOpen(buffer.ToArray());
				var packet = reader.ReadPacket();
				Received.Add(packet);
				if (packet.Name == name)
					return packet;
			}
		}

		/// <summary>The rows of a table packet as "name=value" texts, children included.</summary>
		public static List<string> Rows(APacket table)
		{
			var rows = new List<string>();
			void Walk(PVArray items)
			{
				// A null items array counts as empty, which ends the recursion at leaves.
				foreach (var item in items ?? new PVArray())
				{
					// Column 0 holds the name and column 1, if present, the value; children hold a
					// nested items array or a null value.
					var columns = item.Hash.GetArray("columns");
					rows.Add(columns.GetHash(0).GetString("text") + "=" + (columns.Count > 1 ? columns.GetHash(1).GetString("text") : ""));
					Walk(item.Hash["children"].Type == PValue.VType.Null ? null : item.Hash.GetHash("children").GetArray("items"));
				}
			}
			Walk(table.GetArray("items"));
			return rows;
		}

		public void Dispose()
		{
			// Closing is only attempted while open, since the server may already have closed.
			if (_socket.State == WebSocketState.Open)
				_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", Timeout(10)).Wait();
			_socket.Dispose();
		}
	}

	/// <summary>
	/// Runs main.txt in scopy2 with the debugger, one breakpoint and the watches: once its page is
	/// served, connects, waits for the first pause and hands the page to paused, which must lead
	/// the script to its end. Then ends the session, checks for exit code 0 and returns stdout.
	/// </summary>
	static async Task<string> Debug(string script, int breakLine, string[] watches, Action<Page> paused, string program = null)
	{
		var dir = Directory.CreateTempSubdirectory("scopy2-debug-").FullName;
		var main = Path.Combine(dir, "main.txt");
		File.WriteAllText(main, script);
		// Breakpoints and watches come from scb_settings.bin beside the script.
		var settings = new DebugSettingsManager(main);
		// One breakpoint line and an empty second list.
		settings.SetMarks(main, new List<int> { breakLine }, new List<int>());
		settings.WatchExpressions.AddRange(watches);
		settings.SaveSettings();

		var port = HttpServerTests.FreePort();
		// The working folder is the temp folder, so the relative main.txt and its settings file
		// are found there.
		var info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (var arg in new[] { Path.Combine(program ?? ScriptTests.ProgramDir, "scopy2.dll"), "--debugger", $"127.0.0.1:{port}", "main.txt" })
			info.ArgumentList.Add(arg);
		using var process = Process.Start(info);
		try
		{
			using var http = new HttpClient();
			string index = null;
			// Polls up to 100 times, 100 ms apart, about ten seconds, until the server answers.
			for (var i = 0; index == null && i < 100; i++)
			{
				try { index = await http.GetStringAsync($"http://127.0.0.1:{port}/"); }
				catch (HttpRequestException) { await Task.Delay(100); }
			}
			Assert.Contains("<script src=\"/res/debugger.js\">", index);
			Assert.Contains("id=\"source\"", index);

			using var page = new Page(port);
			page.Send("Start");
			page.Send("ReadyTextEditor");
			page.WaitFor("Pause");
			paused(page);
			page.Send("End");
			// After End the process must exit within 20 seconds with code 0.
			Assert.True(process.WaitForExit(20000));
			Assert.Equal(0, process.ExitCode);
			return process.StandardOutput.ReadToEnd();
		}
		finally
		{
			// Only reached running on failure; the whole process tree is killed.
			if (!process.HasExited)
				process.Kill(true);
		}
	}

	[Fact]
	public async Task BreakpointStepWatchAndRunToTheEnd()
	{
		var stdout = await Debug("var x = 1;\nx = x + 1;\nprint(\"x is \" + x);\nvar y = x * 10;\nprint(\"done\");\n", 2, new[] { "x * 2" }, page =>
		{
			var stopped = page.Received;
			Assert.Equal(2, stopped.Last(p => p.Name == "SetFileBreakHit").GetInt("line"));
			Assert.Contains("x=1", Page.Rows(stopped.Last(p => p.Name == "VariableViewSetItems")));
			Assert.Contains("x * 2=2", Page.Rows(stopped.Last(p => p.Name == "WatchViewSetItems")));
			Assert.Contains("x = x + 1;", stopped.Last(p => p.Name == "SetFileText").GetString("text"));

			page.Received = new();
			page.Send("Command", ("id", "Stepover"), ("checked", false));
			page.WaitFor("Pause");
			Assert.Equal(3, page.Received.Last(p => p.Name == "SetFileBreakHit").GetInt("line"));
			Assert.Contains("x * 2=4", Page.Rows(page.Received.Last(p => p.Name == "WatchViewSetItems")));

			page.Received = new();
			// RunStop with checked true runs to the end, which sends CloseDebugger.
			page.Send("Command", ("id", "RunStop"), ("checked", true));
			page.WaitFor("CloseDebugger");
			// Each print reaches the page as an Output packet ending in a newline, while stdout
			// gets the bare texts.
			Assert.Equal(new[] { "x is 2\n", "done\n" }, page.Received.Where(p => p.Name == "Output").Select(p => p.GetString("text")));
		});
		Assert.Equal("x is 2done", stdout);
	}

	[Fact]
	public async Task PauseWithRepeatedVariableNames()
	{
		var stdout = await Debug("var h = %{};\nh[1] = \"num\";\nh[\"1\"] = \"str\";\nloop (i : 2) {\n\tloop (i : 2) {\n\t\tprint($\"{i}\\n\");\n\t}\n}\nprint(\"end\\n\");\n", 6, new[] { "h" }, page =>
		{
			var rows = Page.Rows(page.Received.Last(p => p.Name == "VariableViewSetItems"));
			// Both nested loop variables named i are listed, each 0 at the first pause, and the
			// keys 1 and "1" give separate rows with HTML-escaped strings.
			Assert.Equal(2, rows.Count(r => r == "i=0"));
			Assert.Contains("1=&quot;num&quot;", rows);
			Assert.Contains("1=&quot;str&quot;", Page.Rows(page.Received.Last(p => p.Name == "WatchViewSetItems")));
			for (var pauses = 1; pauses < 4; pauses++)
			{
				page.Send("Command", ("id", "RunStop"), ("checked", true));
				page.WaitFor("Pause");
			}
			page.Send("Command", ("id", "RunStop"), ("checked", true));
			page.WaitFor("CloseDebugger");
		});
		Assert.EndsWith("end\n", stdout);
	}

	[Fact]
	public async Task BreakpointInAScriptFunctionCalledBackByAPlugin()
	{
		// The first hit inside the plugin's call is skipped; the second pauses, and a step from
		// there runs the line before pausing again.
		var stdout = await Debug("function f() {\n\tloop (i : 2) {\n\t\tprint($\"{i}\");\n\t}\n\tprint(\"after\");\n}\ncallBack(f);\n", 3, new string[0], page =>
		{
			Assert.Equal(3, page.Received.Last(p => p.Name == "SetFileBreakHit").GetInt("line"));
			// The pause shows i=1, so 0 has already been printed; the step prints 1.
			Assert.Contains("i=1", Page.Rows(page.Received.Last(p => p.Name == "VariableViewSetItems")));
			page.Received = new();
			page.Send("Command", ("id", "Stepover"), ("checked", false));
			page.WaitFor("Pause");
			Assert.Equal(new[] { "1\n" }, page.Received.Where(p => p.Name == "Output").Select(p => p.GetString("text")));
			page.Send("Command", ("id", "RunStop"), ("checked", true));
			page.WaitFor("CloseDebugger");
		}, ScriptTests.ProgramWithPlugin());
		Assert.Equal("01after", stdout);
	}
}
