// Serves the files of FOLDER on http://127.0.0.1:PORT/ through SimpleHttpServer and echoes every
// WebSocket text message back. Enter ends it.
using System;
using System.IO;
using System.Net;
using CsSHttpServer;

if (args.Length != 2)
{
	Console.Error.WriteLine("usage: HttpServerExample FOLDER PORT");
	return 2;
}
// The loopback address means only this machine can reach the server; the URL needs its trailing
// slash.
var server = new SimpleHttpServer($"http://127.0.0.1:{args[1]}/");
server.SimpleListener = new FolderListener(server, Path.GetFullPath(args[0]));
server.Start();
Console.WriteLine($"serving {args[0]} on {server.RootUrl}; press Enter to stop");
Console.ReadLine();
server.Close();
return 0;

class FolderListener(SimpleHttpServer server, string folder) : ISimpleHttpServer
{
	public void OnHttpServerStarted() => Console.WriteLine("started");
	public void OnHttpServerClosed() => Console.WriteLine("closed");
	public void OnHttpRequested(string url, HttpListenerRequest request, HttpListenerResponse response)
	{
		// The unescaped request path gets a leading dot, so /a%20b.txt becomes FOLDER/a b.txt.
		// GetFullPath resolves any .. before the check below.
		var path = Path.GetFullPath(Path.Combine(folder, "." + Uri.UnescapeDataString(url)));
		// A folder, including the root /, is answered with its index.html.
		if (Directory.Exists(path))
			path = Path.Combine(path, "index.html");
		response.ContentType = server.GetMimeType(path);
		// Only a path inside FOLDER is sent. A null from SendFileResponse means success; any other
		// text becomes a 404 body, including the message for a path outside.
		var error = path.StartsWith(Path.TrimEndingDirectorySeparator(folder) + Path.DirectorySeparatorChar) ? server.SendFileResponse(response, path) : "outside the folder";
		if (error != null)
		{
			response.StatusCode = 404;
			server.SendTextResponse(response, error, "text/plain");
		}
		Console.WriteLine($"GET {url} {(error ?? "200")}");
	}
	public void OnWebsocketStarted() => Console.WriteLine("websocket open");
	public void OnWebsocketClosed(string reason) => Console.WriteLine($"websocket closed: {reason}");
	public void OnWebsocketError(Exception exception) => Console.WriteLine(exception.Message);
	public void OnWebsocketReceivedBinary(byte[] bytes) { }
	/// <summary>
	/// Each text is echoed back, and Wait holds the callback until the send completes.
	/// </summary>
	public void OnWebsocketReceivedText(string text) => server.SendTextAsync(text).Wait();
	public void Ontimer() { }
}
