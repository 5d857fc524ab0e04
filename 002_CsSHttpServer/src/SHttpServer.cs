using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using cssys;

namespace CsSHttpServer;

/// <summary>
/// SimpleHttpServer that serves pages from the embedded resources of ResourceType's assembly and
/// talks in 004's packets over its WebSocket.
///
/// The directory settings (SetDirectorySettingsFromResource) are a text resource, one mapping a
/// line: a regular expression over the URL path and the resource folder it maps to, separated by
/// white space; lines starting with # are comments. Group 1 of the expression is the path inside
/// the folder (the matchUrl handed to ISHttpServer.OnHttpAction), e.g. "^/res(/.*)$ res" serves
/// /res/a.js from the resource res/a.js. "/" is served as IndexPagePath.
/// </summary>
public class SHttpServer : SimpleHttpServer, ISimpleHttpServer
{
   private static readonly Dictionary<string, IProtocolBase> s_protocols = new();
   private readonly List<(Regex url, string folder)> _directories = new();
   private readonly object _sendLock = new();

   public SHttpServer( string insertFilePath, string baseDir, string? rootUrl = null, bool anyRemote = false )
      : base( rootUrl, anyRemote )
   {
      InsertFilePath = insertFilePath;
      BaseDir = baseDir;
      SimpleListener = this;
   }

   public ISHttpServer? Listener      { get; set; }
   public string?       IndexPagePath { get; set; }
   public Type?         ResourceType  { get; set; }

   /// <summary>
   /// Registers, by name, every Packet class of owner's assembly, so that received packets of that
   /// name arrive as that class.
   /// </summary>
   public static void AddAllProtocolClasses( object owner )
   {
      foreach( var type in owner.GetType().Assembly.GetTypes() ) {
         if( type.IsSubclassOf( typeof( Packet ) ) && !type.IsAbstract && type.GetConstructor( Type.EmptyTypes ) != null ) {
            var protocol = (Packet)Activator.CreateInstance( type )!;
            lock( s_protocols ) { s_protocols[protocol.Name] = protocol; }
         }
      }
   }

   public void SetDirectorySettingsFromResource( string resourcePath )
   {
      var text = Resource.ReadTextResource( resourcePath, "UTF-8", ResourceType! )
         ?? throw new ArgumentException( "The resource '" + resourcePath + "' is not found." );
      foreach( var line in text.Split( '\n' ) ) {
         var items = line.Trim().Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
         if( items.Length == 2 && !items[0].StartsWith( '#' ) ) {
            _directories.Add( (new Regex( items[0] ), items[1].TrimEnd( '/' )) );
         }
      }
   }

   /// <summary>
   /// The resource path that a URL path maps to, with the match and the path inside the folder
   /// (group 1, else the whole URL path); null when none does.
   /// </summary>
   private string? MapUrl( string url, out Match? match, out string matchUrl )
   {
      foreach( var (regex, folder) in _directories ) {
         match = regex.Match( url );
         if( match.Success ) {
            matchUrl = match.Groups.Count > 1 ? match.Groups[1].Value : url;
            return folder + matchUrl;
         }
      }
      match = null;
      matchUrl = url;
      return null;
   }

   public void SendPacket( APacket packet )
   {
      var manager = new SCPOHSerializeManager();
      manager.SerializeOpenNoCompress();
      manager.WritePacket( packet );
      var bytes = manager.Close();
      // A WebSocket takes one send at a time.
      lock( _sendLock ) {
         try {
            SendBytesAsync( bytes ).Wait();
         }
         catch( AggregateException ex ) {
            Listener?.OnWebsocketError( ex.InnerException ?? ex );
         }
      }
   }

   public void SendPacket( Packet packet )
   {
      SendPacket( packet.ToAPacket() );
   }

   /* From "ISimpleHttpServer" */
   public void OnHttpServerStarted()
   {
      Listener?.OnHttpServerStarted();
   }
   public void OnHttpServerClosed()
   {
      Listener?.OnHttpServerClosed();
   }
   public void OnHttpRequested( string url, HttpListenerRequest request, HttpListenerResponse response )
   {
      var path = url == "/" && IndexPagePath != null ? IndexPagePath : url;
      var resourcePath = MapUrl( path, out var match, out var matchUrl );
      if( match != null ) {
         var groups = match.Groups.Cast<Group>().Select( g => g.Value ).ToArray();
         var parameters = request.QueryString.AllKeys.Where( k => k != null ).ToDictionary( k => k!, k => request.QueryString[k]! );
         // The listener answers the request itself, or names the resource to serve (an SPath),
         // or leaves it to the directory settings (null).
         var result = Listener?.OnHttpAction( url, request, response, matchUrl, groups, parameters );
         if( result is SPath file ) {
            resourcePath = file.Path;
         } else if( result != null ) {
            return;
         }
      }
      var error = resourcePath == null ? "The url '" + url + "' is not found." : SendResourceResponse( response, resourcePath );
      if( error != null ) {
         response.StatusCode = 404;
         SendTextResponse( response, error, "text/plain" );
         Listener?.OnHttpError( error );
      }
   }
   public void OnWebsocketStarted()
   {
      Listener?.OnWebsocketStarted();
   }
   /// <summary>A listener that answers true has ended the session: the server closes.</summary>
   public void OnWebsocketClosed( string reason )
   {
      if( Listener?.OnWebsocketClosed( reason ) == true ) {
         Close();
      }
   }
   public void OnWebsocketError( Exception exception )
   {
      Listener?.OnWebsocketError( exception );
   }
   /// <summary>
   /// One message holds one packet. The listener answers true (handled), false (not handled) or
   /// null (the page has ended the session: the server closes).
   /// </summary>
   public void OnWebsocketReceivedBinary( byte[] bytes )
   {
      var manager = new SCPOHSerializeManager();
      manager.DeserializeOpen( bytes );
      var packet = manager.ReadPacket();
      if( packet == null ) {
         Listener?.OnWebsocketError( new InvalidDataException( "A broken packet is received." ) );
         return;
      }
      IProtocolBase? protocol;
      lock( s_protocols ) { s_protocols.TryGetValue( packet.Name, out protocol ); }
      bool? handled;
      if( protocol?.NewObject() is Packet typed ) {
         typed.SetFields( packet.Fields.Hash );
         handled = Listener?.OnReceivedPacket( typed );
      } else {
         handled = Listener?.OnReceivedPacket( packet );
      }
      if( handled == null ) {
         Close();
      }
   }
   public void OnWebsocketReceivedText( string text )
   {
      Listener?.OnReceivedTextPacket( text );
   }
   public void Ontimer()
   {
   }

   /// <summary>
   /// Sends an embedded resource; html and htm get the insert file at &lt;!--%0--&gt; and BaseDir
   /// at &lt;!--%1--&gt;. Returns null on success, otherwise the error message.
   /// </summary>
   private string? SendResourceResponse( HttpListenerResponse response, string resourcePath )
   {
      var bytes = Resource.ReadBinaryResource( resourcePath, ResourceType! );
      if( bytes == null ) {
         return "The resource '" + resourcePath + "' is not found.";
      }
      var ext = resourcePath.GetFileExtension();
      if( InsertFilePath != null && ( ext == "html" || ext == "htm" ) ) {
         var insertPath = MapUrl( InsertFilePath, out _, out _ );
         var inserted = insertPath == null ? null : Resource.ReadTextResource( insertPath, "UTF-8", ResourceType! );
         if( inserted == null ) {
            return "The insert file '" + InsertFilePath + "' is not found.";
         }
         var content = Encoding.UTF8.GetString( bytes ).TrimStart( '\uFEFF' ).Replace( "<!--%0-->", inserted ).Replace( "<!--%1-->", BaseDir );
         SendTextResponse( response, content, GetMimeType( resourcePath ) );
         return null;
      }
      response.ContentType = GetMimeType( resourcePath );
      SendBytesResponse( response, bytes );
      return null;
   }
}
