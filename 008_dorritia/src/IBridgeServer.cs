/*
 * Declares callbacks for HTTP server start and close, websocket start and close, and incoming
 * command strings.
 */
namespace dorritia {
    public interface IBridgeServer {
        void OnHttpServerStarted();
        void OnHttpServerClosed();
        void OnCommand(string command);
        void OnWebsocketStarted();
        void OnWebsocketClosed();
    }
}
