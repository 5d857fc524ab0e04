/*
 * Runs SimpleHttpServer and SHttpServer on a free loopback port and talks to them with HttpClient,
 * a raw TCP client and ClientWebSocket. Each listener records what its callbacks receive, and the
 * tests compare that and the replies. TestColumn is a Packet type with typed fields, sent as an
 * APacket and received back as a TestColumn.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using CsSCPOH;
using CsSHttpServer;
using cssys;
using Xunit;

/// <summary>
/// Public fields are the packet's values; children nests further columns.
/// </summary>
public class TestColumn : Packet
{
	public int icon;
	public string text;
	public TestColumn[] children;
}

public class HttpServerTests
{
	/// <summary>
	/// Port 0 lets the system pick a free port, which is read back and released for the server to
	/// use.
	/// </summary>
	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	class FileListener : ISimpleHttpServer
	{
		public SimpleHttpServer Server;
		public void OnHttpServerStarted() { }
		public void OnHttpServerClosed() { }
		public void OnHttpRequested(string url, HttpListenerRequest request, HttpListenerResponse response)
			=> Server.SendTextResponse(response, "you asked " + url, "text/plain");
		public void OnWebsocketStarted() { }
		public void OnWebsocketClosed(string reason) { }
		public void OnWebsocketError(Exception exception) { }
		public void OnWebsocketReceivedBinary(byte[] bytes) { }
		public List<string> Texts = new();
		/// <summary>
		/// Texts is locked because the server adds to it on its own thread while the test polls it.
		/// </summary>
		public void OnWebsocketReceivedText(string text) { lock (Texts) Texts.Add(text); }
		public void Ontimer() { }
	}

	[Fact]
	public async Task SimpleServerAnswersThroughItsListener()
	{
		var port = FreePort();
		var server = new SimpleHttpServer($"http://127.0.0.1:{port}/");
		server.SimpleListener = new FileListener { Server = server };
		server.Start();
		// Start returns before the listener thread listens.
		SpinWait.SpinUntil(() => server.IsConnected, 10000);
		try
		{
			using var http = new HttpClient();
			// The url given to the listener is the path alone, without the query.
			Assert.Equal("you asked /a/b.txt", await http.GetStringAsync($"http://127.0.0.1:{port}/a/b.txt?x=1"));

			// A failed WebSocket handshake (no key) leaves the server answering.
			using (var raw = new TcpClient("127.0.0.1", port))
			{
				// The handshake has no Sec-WebSocket-Key.
				var handshake = "GET / HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: Upgrade\r\nUpgrade: websocket\r\nSec-WebSocket-Version: 13\r\n\r\n";
				raw.GetStream().Write(System.Text.Encoding.ASCII.GetBytes(handshake));
				raw.Close();
			}
			Assert.Equal("you asked /c", await http.GetStringAsync($"http://127.0.0.1:{port}/c"));

			// A second client replaces the first, which is closed; a text longer than the buffer arrives whole.
			using var first = new ClientWebSocket();
			await first.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
			// The receive is started before the second client connects, so the close frame sent to
			// the first is awaited.
			var firstClosed = first.ReceiveAsync(new byte[16], new CancellationTokenSource(10000).Token);
			using var second = new ClientWebSocket();
			await second.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
			Assert.Equal(WebSocketMessageType.Close, (await firstClosed).MessageType);
			await first.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
			// 5000 repeats of three characters give 15000 characters, 45000 UTF-8 bytes.
			var text = string.Concat(Enumerable.Repeat("あいう", 5000));
			await second.SendAsync(System.Text.Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
			await second.SendAsync(System.Text.Encoding.UTF8.GetBytes("end"), WebSocketMessageType.Text, true, CancellationToken.None);
			var listener = (FileListener)server.SimpleListener;
			// Waits up to ten seconds for both texts before comparing their order.
			Assert.True(SpinWait.SpinUntil(() => { lock (listener.Texts) return listener.Texts.Count >= 2; }, 10000));
			Assert.Equal(new[] { text, "end" }, listener.Texts);
		}
		finally { server.Close(); }
	}

	class PacketListener : ISHttpServer
	{
		public SHttpServer Server;
		public List<object> Received = new();
		public string LastMatchUrl;
		public void OnHttpServerStarted() { }
		public void OnHttpServerClosed() { }
		public object OnHttpAction(string url, HttpListenerRequest request, HttpListenerResponse response, string matchUrl, string[] groups, IDictionary<string, string> parameters)
		{
			LastMatchUrl = matchUrl;
			// A null return leaves the request to the server; start.html is answered with the
			// res/index.html resource.
			return matchUrl == "/start.html" ? SPath.FromPath("res/index.html") : null;
		}
		public void OnHttpError(string errorMessage) { }
		public void OnWebsocketStarted() { }
		public bool OnWebsocketClosed(string reason) => true;
		public void OnWebsocketError(Exception exception) { }
		public bool? OnReceivedPacket(APacket packet)
		{
			lock (Received) Received.Add(packet);
			// The reply is built from the request, so it keeps its name and id, and carries the
			// text back as echo.
			var reply = new APacket(packet);
			reply.SetObject("echo", packet.GetString("text"));
			Server.SendPacket(reply);
			return true;
		}
		public bool? OnReceivedPacket(Packet packet)
		{
			lock (Received) Received.Add(packet);
			// The reply has no children, so that field arrives as null.
			Server.SendPacket(new TestColumn { icon = 9, text = "reply" });
			return true;
		}
		/// <summary>
		/// Returns false for every text packet.
		/// </summary>
		public bool OnReceivedTextPacket(string text) => false;
	}

	static byte[] Serialize(APacket packet)
	{
		var manager = new SCPOHSerializeManager();
		manager.SerializeOpen();
		manager.WritePacket(packet);
		return manager.Close();
	}

	static async Task<APacket> Receive(ClientWebSocket socket)
	{
		var buffer = new byte[65536];
		// One receive of up to 64 KiB, so a reply must come in a single frame.
		var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(10000).Token);
		var manager = new SCPOHSerializeManager();
		manager.DeserializeOpen(buffer[..result.Count]);
		return manager.ReadPacket();
	}

	[Fact]
	public async Task ServesResourcesAndExchangesPackets()
	{
		var port = FreePort();
		var server = new SHttpServer("/res/insert.html", "/res/", $"http://127.0.0.1:{port}/");
		var listener = new PacketListener { Server = server };
		// Registers the protocol classes so a TestColumn packet reaches the typed
		// OnReceivedPacket.
		SHttpServer.AddAllProtocolClasses(listener);
		server.IndexPagePath = "/res/start.html";
		server.ResourceType = typeof(HttpServerTests);
		server.SetDirectorySettingsFromResource("resources/http_settings.txt");
		server.Listener = listener;
		server.Start();
		// Start returns before the listener thread listens.
		SpinWait.SpinUntil(() => server.IsConnected, 10000);
		try
		{
			using var http = new HttpClient();
			// The root request is sent to IndexPagePath, which the listener sees as /start.html,
			// without the /res prefix.
			var page = await http.GetStringAsync($"http://127.0.0.1:{port}/");
			Assert.Equal("/start.html", listener.LastMatchUrl);
			Assert.Equal("<html><body>inserted\n at /res/</body></html>\n", page);
			// A missing resource under /res/ gives 404.
			Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync($"http://127.0.0.1:{port}/res/none.js")).StatusCode);

			using var socket = new ClientWebSocket();
			await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
			var request = new APacket("Hello", 5);
			request.SetObject("text", "hi");
			await socket.SendAsync(Serialize(request), WebSocketMessageType.Binary, true, CancellationToken.None);
			var reply = await Receive(socket);
			Assert.Equal(("Hello", (short)5, "hi"), (reply.Name, reply.PacketId, reply.GetString("echo")));

			var typed = new TestColumn { icon = 1, text = "top", children = new[] { new TestColumn { icon = 2, text = "child" } } };
			await socket.SendAsync(Serialize(typed.ToAPacket()), WebSocketMessageType.Binary, true, CancellationToken.None);
			var typedReply = await Receive(socket);
			Assert.Equal(("TestColumn", 9, "reply"), (typedReply.Name, typedReply.GetInt("icon"), typedReply.GetString("text")));
			Assert.Equal(PValue.VType.Null, typedReply["children"].Type);
			// Index 1 because the Hello APacket came first.
			var received = Assert.IsType<TestColumn>(listener.Received[1]);
			Assert.Equal(("top", "child", 2), (received.text, received.children[0].text, received.children[0].icon));
		}
		finally { server.Close(); }
	}
}
