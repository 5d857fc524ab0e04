/*
 * Runs an HttpListener on its own thread, handing ordinary requests to SimpleListener with the
 * host and query cut from the URL, and upgrading websocket requests into one tracked socket read
 * on a separate receiver thread. Received websocket messages are reassembled and delivered as
 * binary or UTF-8 text, and a ten-second timer forwards ticks to the listener. The shared
 * SyncObject counts running listener and receiver threads, so Close and socket replacement wait on
 * it to learn when those threads have ended. Helper methods write text, bytes, files or streams to
 * an HTTP response and then close it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using cssys;

namespace CsSHttpServer;

public class SimpleHttpServer
{
   /// <summary>
   /// Each listener or receiver thread increments this on entry and decrements it on exit, so a
   /// count of 2 means the listener plus one websocket receiver.
   /// </summary>
   private readonly SyncObject _syncObject = new(0);
   private HttpListener? _httpListener = null;
   private WebSocket? _webSocket = null;

   private string _rootUrl;
   private string? _websocketUrl;

   private readonly SMime _mime = SMime.Instance;
   private readonly Regex _hostRegex = new(@"http://(([0-9\.]+)|(localhost))(:([0-9]+))?/");

   /// <summary>
   /// True only while the listener thread is running; read and written under lock(this).
   /// </summary>
   private bool? _isConnected = false;
   private string? _closedReason = null;

   private System.Timers.Timer? _timer = null;

   /// <summary>
   /// Size of each receive buffer, 0x2800 = 10240 bytes; longer messages span several reads.
   /// </summary>
   public int PacketSize { get; set; } = 0x2800;

   public SimpleHttpServer( string? rootUrl = null, bool anyRemote = false )
   {
      // _rootUrl keeps the given text, and only the listener prefix gets the trailing slash
      // HttpListener requires.
      rootUrl = _rootUrl = rootUrl ?? Constants.DefaultServerUrl;
      if( !rootUrl.EndsWith( '/' ) ) {
         rootUrl += '/';
      }
      if( anyRemote ) {
         var match = _hostRegex.Match( rootUrl );
         if( match.Success ){
            if( match.Groups[5].Value.Length > 0 ) {
               rootUrl = @"http://+:" + match.Groups[5].Value + '/';
            } else {
               rootUrl = @"http://+:80/";
            }
         }
      }

      _httpListener = new();
      _httpListener.Prefixes.Clear();
      _httpListener.Prefixes.Add( rootUrl );
      _websocketUrl = _rootUrl.Replace( "http", "ws" );
   }

   public SyncObject         Locked            => _syncObject;
   public ISimpleHttpServer? SimpleListener    { get; set; }
   public string             RootUrl           => _rootUrl.Replace( "+", "localhost" );
   public string?            WebsocketUrl      => _websocketUrl;
   public string?            InsertFilePath    { get; set; }
   public string?            BaseDir           { get; set; }

   public bool               IsConnected {
      get { lock( this ) { return _isConnected == true; } }
   }
   public bool               IsWebSocketConnected => _webSocket != null && _webSocket.State == WebSocketState.Open;

   /// <summary>
   /// The listener thread runs until the listener is closed; the timer fires every 10000 ms on a
   /// pool thread.
   /// </summary>
   public virtual void Start()
   {
      var thread = new Thread( HttpListenerThread );
      thread.Start();
      _timer = new Timer( 10000 );
      _timer.Elapsed += OnTimer;
      _timer.Start();
   }
   /// <summary>
   /// Returns at once: a threading timer polls every 100 ms and, once the listener thread is
   /// running, closes any open websocket, closes the listener, waits for the counted threads to end
   /// and stops polling. _timer must have been set by Start.
   /// </summary>
   public virtual void Close()
   {
      System.Threading.Timer? stop = null;
      stop = new System.Threading.Timer( ( state ) =>
      {
         if( IsConnected ) {
            _timer!.Stop();
            if( _webSocket != null && _webSocket.State == WebSocketState.Open ) {
               CloseWebsocket( WebSocketCloseStatus.NormalClosure, "[keep]" );
               // Waits while the count is 2, that is, until the receiver thread has exited.
               _syncObject.WaitLockIfEquals( 2 );
            }
            // Closing the listener makes the blocking GetContext throw, so the listener thread
            // leaves its loop and decrements the count this wait depends on.
            _httpListener!.Close();
            _syncObject.WaitLockIfNotEquals( 0 );
            stop!.Change( Timeout.Infinite, Timeout.Infinite );
         }
      }, null, 100, 100 );
   }

   /// <summary>
   /// Returns false without sending when no socket is open; the whole array goes out as one final
   /// binary message.
   /// </summary>
   public async Task<bool> SendBytesAsync( byte[] bytes )
   {
      if( _webSocket != null && _webSocket.State == WebSocketState.Open ) {
         var sendBuffer = new ArraySegment<byte>( bytes );
         await _webSocket.SendAsync( sendBuffer, WebSocketMessageType.Binary, true, CancellationToken.None );
         return true;
      }
      return false;
   }
   public async Task<bool> SendTextAsync( string text )
   {
      if( _webSocket != null && _webSocket.State == WebSocketState.Open ) {
         var sendBuffer = new ArraySegment<byte>( Encoding.UTF8.GetBytes( text ) );
         await _webSocket.SendAsync( sendBuffer, WebSocketMessageType.Text, true, CancellationToken.None );
         return true;
      }
      return false;
   }

   /// <summary>
   /// Closes the response, so it can be used once per request; a response that is already closed is
   /// ignored.
   /// </summary>
   public void SendTextResponse( HttpListenerResponse response, string html, string? contentType = null )
   {
      try {
         response.ContentType = contentType == null ? "text/html" : contentType;
         var buffer = Encoding.UTF8.GetBytes( html );
         response.OutputStream.Write( buffer, 0, buffer.Length );
         response.OutputStream.Flush();
         response.Close();
      }
      catch( ObjectDisposedException ) {
      }
   }
   public void SendBytesResponse( HttpListenerResponse response, byte[] bytes )
   {
      try {
         response.OutputStream.Write( bytes, 0, bytes.Length );
         response.OutputStream.Flush();
         response.Close();
      }
      catch( ObjectDisposedException ) {
      }
   }
   /// <summary>
   /// Returns null on success, otherwise an error message. With InsertFilePath set, an html or htm
   /// file has "&lt;!--%0--&gt;" replaced by the insert file's text and "&lt;!--%1--&gt;" by
   /// BaseDir, where a null BaseDir removes the marker. Other files are streamed straight from
   /// disk.
   /// </summary>
   public string? SendFileResponse( HttpListenerResponse response, string path )
   {
      string ext = path.GetFileExtension();
      if( InsertFilePath != null ) {
         if( ext == "html" || ext == "htm" ) {
            var content = SFiles.ReadTextFile( path );
            if( content == null ) {
               return "The file '" + path + "' is not found.";
            }
            var inserted = SFiles.ReadTextFile( InsertFilePath );
            if( inserted == null ) {
               return "The insert file '" + InsertFilePath + "' is not found.";
            }
            content = content.Replace( "<!--%0-->", inserted ).Replace( "<!--%1-->", BaseDir );
            Stream stream = new MemoryStream( Encoding.UTF8.GetBytes( content ));
            if( !SendStreamResponse( response, stream ) ) {
               return "The file '" + path + "' reading is failure.";
            }
            return null;
         }
      }
      // FileNotFoundException and DirectoryNotFoundException derive from IOException, so a missing
      // file is reported here.
      try {
         Stream stream = new FileStream( path, FileMode.Open, FileAccess.Read );
         if( !SendStreamResponse( response, stream ) ) {
            return "The file '" + path + "' reading is failure.";
         }
         return null;
      }
      catch( IOException ) {
         return "The file '" + path + "' is not found.";
      }
   }
   /// <summary>
   /// Copies in 4096-byte chunks until Read returns 0, then flushes and closes both the response
   /// and the stream; an IO or disposed-object failure returns false.
   /// </summary>
   public bool SendStreamResponse( HttpListenerResponse response, Stream stream )
   {
      try {
         var buffer = new byte[4096];
         for( ; ; ){
            var count = stream.Read( buffer, 0, buffer.Length );
            if( count <= 0 ) break;
            response.OutputStream.Write( buffer, 0, count );
         }
         response.OutputStream.Flush();
         response.Close();
         stream.Close();
         return true;
      }
      catch( IOException ) {
         return false;
      }
      catch( ObjectDisposedException ) {
         return false;
      }
   }

   public string GetMimeType( string path )
   {
      return _mime.GetMimeFromFile( path );
   }

   protected void HttpListenerThread()
   {
      try {
         // Counted before the listener starts, so Close's wait for zero cannot pass while this
         // thread is still setting up.
         _syncObject.IncrementLock();
         _httpListener!.Start();
         lock( this ) { _isConnected = true; }
         SimpleListener?.OnHttpServerStarted();
         for( ; ; ) {
            HttpListenerContext context = _httpListener.GetContext();
            var request = context.Request;
            if( request == null ) {
               break;
            }
            if( request.IsWebSocketRequest == false ) {
               var url = request.Url!.AbsoluteUri;
               var m = _hostRegex.Match( url );
               if( m.Success && m.Index == 0 ) {
                  url = url[(m.Length-1)..];
               }
               var i = url.IndexOf( '?' );
               if( i >= 0 ) {
                  url = url[..i];   // cut the parameters part from the url
               }
               var response = context.Response;
               SimpleListener?.OnHttpRequested( url, request, response );
            }else{
               // Blocks this thread until the handshake completes; a failed handshake answers 400 (bad
               // request) to this request alone. A newer connection replaces the tracked socket: the
               // older one is closed and its receiver has ended before the newer one is tracked.
               WebSocketContext httpContext;
               try {
                  httpContext = context.AcceptWebSocketAsync( null ).Result;
               }
               catch( AggregateException ) {
                  context.Response.StatusCode = 400;
                  context.Response.Close();
                  continue;
               }
               if( IsWebSocketConnected ) {
                  CloseWebsocket( WebSocketCloseStatus.NormalClosure, "[keep]" );
                  _syncObject.WaitLockIfEquals( 2 );
               }
               _webSocket = httpContext.WebSocket;
               SimpleListener?.OnWebsocketStarted();
               var thread = new Thread( WebsocketReceiverThread );
               thread.Start();
            }
         }
         // Each of the three exits resets the connected flag, notifies the listener and decrements
         // the count, which lets Close finish.
         lock( this ) { _isConnected = false; }
         SimpleListener?.OnHttpServerClosed();
         _syncObject.DecrementLock();
      }
      catch( HttpListenerException ) {
         lock( this ) { _isConnected = false; }
         SimpleListener?.OnHttpServerClosed();
         _syncObject.DecrementLock();
      }
      catch( ObjectDisposedException ){
         lock( this ) { _isConnected = false; }
         SimpleListener?.OnHttpServerClosed();
         _syncObject.DecrementLock();
      }
   }
   protected void WebsocketReceiverThread()
   {
      _syncObject.IncrementLock();
      // Reported when the loop ends without CloseWebsocket having set another reason.
      _closedReason = "Closed by system";
      var message = new List<byte>();
      // The field is read on each pass, and the loop ends once the socket leaves Open, e.g. after
      // a close frame has been answered.
      while( _webSocket!.State == WebSocketState.Open ) {
         try{
            var receiveBuffer = new ArraySegment<byte>( new byte[PacketSize] );
            var receiveResult = _webSocket.ReceiveAsync( receiveBuffer, CancellationToken.None ).Result;
            // Only the first Count bytes of the buffer hold the received data. A message longer
            // than the buffer is gathered over its reads until its end.
            message.AddRange( receiveBuffer.Take( receiveResult.Count ) );
            if( !receiveResult.EndOfMessage ) {
               continue;
            }
            var bytes = message.ToArray();
            message.Clear();
            switch( receiveResult.MessageType ) {
               case WebSocketMessageType.Binary: {
                  SimpleListener?.OnWebsocketReceivedBinary( bytes );
                  break;
               }
               case WebSocketMessageType.Text: {
                  var text = Encoding.UTF8.GetString( bytes );
                  SimpleListener?.OnWebsocketReceivedText( text );
                  break; }
               // Answers the client's close frame with its own status, or NormalClosure when none
               // was given, and its description or a default text.
               case WebSocketMessageType.Close: {
                  CloseWebsocket(
                     receiveResult.CloseStatus ?? WebSocketCloseStatus.NormalClosure,
                     receiveResult.CloseStatusDescription.Length > 0? receiveResult.CloseStatusDescription : "Closed by client normaly" );
                  break;
               }
            }
         }
         catch( AggregateException ) {
            CloseWebsocket( WebSocketCloseStatus.InternalServerError, "Close with inernal server error" );
            break;
         }
         catch( Exception ex ) {
            SimpleListener?.OnWebsocketError( ex );
            CloseWebsocket( WebSocketCloseStatus.InternalServerError, "Close with inernal server error" );
            break;
         }
      }
      // The reason is the last one CloseWebsocket recorded, e.g. "[keep]" when Close or a newer
      // connection replaced this socket.
      SimpleListener?.OnWebsocketClosed( _closedReason! );
      _syncObject.DecrementLock();
   }
   protected void OnTimer( object? sender, ElapsedEventArgs e )
   {
      SimpleListener?.Ontimer();
   }
   /// <summary>
   /// Records the reason before closing so the receiver thread reports it. Blocks until the close
   /// completes, and a failed close is ignored.
   /// </summary>
   protected void CloseWebsocket( WebSocketCloseStatus webSocketCloseStatus, string reason )
   {
      try {
         _closedReason = reason;
         _webSocket!.CloseAsync( webSocketCloseStatus, reason, CancellationToken.None ).Wait();
      }
      catch( AggregateException ) {
      }
   }
}
