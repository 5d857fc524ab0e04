/*
 * Declares the callback contracts a server host implements to learn of HTTP server start and stop,
 * incoming requests, websocket lifecycle events and received data, plus shared defaults for the
 * server address and protocol version.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CsSHttpServer;

/// <summary>
/// SimpleHttpServer calls these members from its listener, websocket receiver and timer threads, so
/// implementations run off the thread that started the server.
/// </summary>
public interface ISimpleHttpServer
{
   void OnHttpServerStarted();
   void OnHttpServerClosed();
   void OnHttpRequested( string url, HttpListenerRequest request, HttpListenerResponse response );

   void OnWebsocketStarted();
   void OnWebsocketClosed( string reason );
   void OnWebsocketError( Exception exception );
   void OnWebsocketReceivedBinary( byte[] bytes );
   void OnWebsocketReceivedText( string text );

   void Ontimer();
}

public interface ISHttpServer
{
   void OnHttpServerStarted();
   void OnHttpServerClosed();
   object? OnHttpAction( string url, HttpListenerRequest request, HttpListenerResponse response, string matchUrl, string[] groups, IDictionary<string, string> parameters );
   void OnHttpError( string errorMessage );

   void OnWebsocketStarted();
   bool OnWebsocketClosed( string reason );
   void OnWebsocketError( Exception exception );
   bool? OnReceivedPacket( APacket packet );
   bool? OnReceivedPacket( Packet packet );
   bool OnReceivedTextPacket( string text );
}

public static class Constants
{
   public const string DefaultServerUrl = "http://localhost:8080/";
   public const short CurrentProtocolVersion = 3;
}
