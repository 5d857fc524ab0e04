/*
 * Connects the debugger to a browser page through an embedded HTTP server. The Set* and Send*
 * methods turn debugger state into named packets and send them through the server, while
 * OnReceivedPacket dispatches the page's packets to the Debugger and the Listener. The page
 * reports its readiness in steps, and SendFileText waits until the "ReadyTextEditor" packet sets
 * _readyTextEditor. File-tree row ids index _files, which SetFileViewItems rebuilds and
 * SendFileText reads. The variable and watch views compare each refresh against the previous one
 * to flag rows that changed, and closing the server increments EndLock, which WaitForEnd waits on
 * and IsEnd checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CsSCPOH;
using CsSHttpServer;
using cssys;
using System.Net;
using System.Web;

namespace dorritia
{
    public class BridgeServer : ISHttpServer
    {
        /// <summary>
        /// HTTP server object.
        /// </summary>
        private SHttpServer _httpServer;
        /// <summary>
        /// Object lock at completion of server.
        /// </summary>
        public SyncObject EndLock { get; set; } = new( 0 );
        /// <summary>
        /// File data.
        /// </summary>
        private List<SPath> _files = new();
        /// <summary>
        /// Text editor readiness flag.
        /// </summary>
        private bool _readyTextEditor;
        /// <summary>
        /// Page readiness flag.
        /// </summary>
        private bool _readyPage;
        /// <summary>
        /// Next packet ID.
        /// </summary>
        private short _packetNextId = short.MaxValue;
        /// <summary>
        /// Variable Dictionary.
        /// </summary>
        private Dictionary<string, string> _variables;
        /// <summary>
        /// Previous variable Dictionary.
        /// </summary>
        private Dictionary<string, string> _lastVariables = new();
        /// <summary>
        /// Watch Dictionary.
        /// </summary>
        private Dictionary<string, string> _watches;
        /// <summary>
        /// Previous watch Dictionary.
        /// </summary>
        private Dictionary<string, string> _lastWatches = new();
        /// <summary>
        /// The next ID in the variable table.
        /// </summary>
        protected int _nextId;
        /// <summary>
        /// Invalid user ID in the watch table.
        /// </summary>
        protected int InvalidWatchUserId = short.MaxValue;
        /// <summary>
        /// The last source file path at the break.
        /// </summary>
        private string _breakHitSource;
        /// <summary>
        /// The last breakpoint at the break.
        /// </summary>
        private int _breakHitLine = -1;
        public BridgeServer( string settingsResourcePath, string ipAddressAndPort )
        {
            SHttpServer.AddAllProtocolClasses( this );
            this._httpServer = new SHttpServer( "/res/insert_main.html",
                    "/res/",
                    ipAddressAndPort == null ? null : "http://" + ipAddressAndPort + "/",
                    ipAddressAndPort != null && !ipAddressAndPort.StartsWith( "127." ) && !ipAddressAndPort.StartsWith( "localhost" ) );
            this._httpServer.IndexPagePath = "/res/index.html";
            this._httpServer.ResourceType = typeof( BridgeServer );
            this._httpServer.PacketSize = 1024 * 1024;                          // 1MB.
            this._httpServer.SetDirectorySettingsFromResource( settingsResourcePath );

            // From here on, the server reports its events to this instance through the
            // ISHttpServer callbacks below.
            this._httpServer.Listener = this;
        }

        /// <summary>
        /// Get HTTP server.
        /// </summary>
        public SHttpServer Server { get { return this._httpServer; } }
        /// <summary>
        /// Debugger.
        /// </summary>
        public Debugger? Debugger { get; set; }
        /// <summary>
        /// Whether communication is finished or not.
        /// </summary>
        public bool IsEnd { get { return this.EndLock.LockCount != 0; } }
        /// <summary>
        /// Event listener.
        /// </summary>
        public IBridgeServer? Listener { get; set; }
        /// <summary>
        /// Debugger enable.
        /// </summary>
        public bool IsDebuggerEnabled { get; set; }
        /// <summary>
        /// Source file being executed.
        /// </summary>
        public string? CurrentSourceFilePath { get; set; }
        /// <summary>
        /// Page readiness flag.
        /// </summary>
        public bool IsReadyPage { get { return _readyPage; } }

        /// <summary>
        /// Start.
        /// </summary>
        public void Start()
        {
            // Starts the server, then asks the system to open its root URL. Any exception from
            // opening the URL is swallowed, so a failed open leaves the server running.
            this._httpServer.Start();

            try {
                SProc.OpenUrl( this._httpServer.RootUrl );
            } catch {
            }
        }
        /// <summary>
        /// Wait for completion.
        /// </summary>
        public void WaitForEnd()
        {
            this.EndLock.WaitLockIfEquals( 0 );
        }
        /// <summary>
        /// Server termination.
        /// </summary>
        public void End()
        {
            this._httpServer.Close();
        }
        /// <summary>
        /// Close debugger.
        /// </summary>
        public void CloseDebugger()
        {
            // Every outgoing packet takes the next id from _packetNextId, which starts at
            // short.MaxValue. In the default unchecked context, the first increment wraps it to
            // short.MinValue, and ids keep counting up from there.
            var packet = new APacket( "CloseDebugger", this._packetNextId++ );
            this._httpServer.SendPacket( packet );
        }
        /// <summary>
        /// Whether the program being debugged is running or not.
        /// </summary>
        /// <param name="isRun"> It is running. </param>
        public void SetDebugRun( bool isRun )
        {
            var packet = new APacket( isRun ? "Run" : "Stop", this._packetNextId++ );
            this._httpServer.SendPacket( packet );
        }
        /// <summary>
        /// Set pause.
        /// </summary>
        public void SetPause()
        {
            var packet = new APacket( "Pause", this._packetNextId++ );
            this._httpServer.SendPacket( packet );
        }
        /// <summary>
        /// Instruct to make breakpoints and bookmarks.
        /// </summary>
        public void SetMarks()
        {
            // Needs Debugger to be set. The marks belong to CurrentSourceFilePath, the file last
            // sent to the editor, and nothing is sent when GetMarks gives null.
            var marks = this.Debugger.DebugSettingsManager.GetMarks( this.CurrentSourceFilePath );
            if (marks != null) {
                var packet = new APacket( "SetMarks", this._packetNextId++ );
                packet.SetObject( "breakpoints", marks.breakPoints.ToArray() );
                packet.SetObject( "bookmarks", marks.bookMarks.ToArray() );
                this._httpServer.SendPacket( packet );
            }
        }
        /// <summary>
        /// Set file view items.
        /// </summary>
        /// <param name="sourceFiles"> File data to set. </param>
        /// <param name="parent"> Parent node packet. </param>
        public void SetFileViewItems( List<Script.SourceFile> sourceFiles, PTableItem parent = null )
        {
            // Only the top-level call (parent null) names the packet, clears _files and finally
            // sends. Nested calls build their own PTableItems and attach them to the parent row's
            // children.
            var tableItems = new PTableItems();
            if (parent == null) {
                tableItems.PacketName = "FileViewSetItems";
                this._files.Clear();
            }

            foreach (var file in sourceFiles) {
                var tableItem = new PTableItem( file.id );
                tableItems.AddItem( tableItem );

                // Only entries with a non-negative id are recorded. SendFileText looks files up as
                // _files[id], so that lookup relies on these ids matching the order in which files
                // are added during this depth-first walk.
                if (0 <= file.id)
                    this._files.Add( SPath.FromPath( file.path ) );

                // The leading column flag is 1 for entries that have children and 0 for leaves,
                // the same convention the variable and watch views use.
                tableItem.AddColumn( file.children != null ? 1 : 0, file.name );

                if (file.children != null)
                    this.SetFileViewItems( file.children, tableItem );
            }

            if (parent != null)
                parent.children = tableItems;
            else
                this._httpServer.SendPacket( tableItems );

        }
        /// <summary>
        /// Set variable viewer.
        /// </summary>
        /// <param name="variables"> Variables to set. </param>
        /// <param name="idName"> Variable name of parent. </param>
        public void SetVariableViewItems( List<DebugVariable> variables, string idName = "", PTableItem parent = null )
        {
            // A top-level call starts a new value map and restarts row ids at 0. _nextId is shared
            // by the whole recursion, so ids run depth-first across one refresh: x with children y
            // and z, then w, gives x=0, y=1, z=2, w=3.
            if (parent == null) {
                this._variables = new Dictionary<string, string>();
                this._nextId = 0;
            }

            var tableItems = new PTableItems();
            if (parent == null)
                tableItems.PacketName = "VariableViewSetItems";

            foreach (var variable in variables) {
                var tableItem = new PTableItem( this._nextId++ );
                tableItems.AddItem( tableItem );

                var key = variable.Name;
                // The value is HTML-encoded before display. A row with children shows an empty
                // value, and a null value (HtmlEncode returns null for null) shows the text
                // "null".
                var htmlValue = HttpUtility.HtmlEncode(variable.Value);
                var value = variable.Children.Count > 0 ? "" : htmlValue == null ? "null" : htmlValue;
                tableItem.AddColumn( variable.Children.Count > 0 ? 1 : 0, key );
                tableItem.AddColumn( value );
                tableItem.AddColumn( variable.Type );
                // Keys hold the whole parent path, e.g. child "y" of top-level "x" is ":x:y". A
                // repeated name under one parent keeps the last such row's value.
                var valueKey = idName + ":" + key;
                this._variables[valueKey] = value;

                // A row is flagged as updated when its key was absent in the previous refresh or
                // its value text changed, for example ":x" going from "1" to "2". Unchanged rows
                // keep update unset.
                if (this._lastVariables.ContainsKey( valueKey )) {
                    if (this._lastVariables[valueKey] != value)
                        tableItem.update = true;
                } else {
                    tableItem.update = true;
                }

                // Children are built with valueKey as their parent path and attached under this
                // row.
                if (0 < variable.Children.Count)
                    this.SetVariableViewItems( variable.Children, valueKey, tableItem );
            }

            if (parent != null)
                parent.children = tableItems;
            else {
                // The previous map is replaced only after the whole tree is built, so every nested
                // call compares against the prior refresh, not the one in progress.
                this._lastVariables = this._variables;
                this._httpServer.SendPacket( tableItems );
            }
        }
        /// <summary>
        /// Set watch viewer.
        /// </summary>
        /// <param name="variables"> Variables to set. </param>
        /// <param name="idName"> Variable name of parent. </param>
        public void SetWatchViewItems( List<DebugVariable> variables, string idName = "", PTableItem parent = null )
        {
            // Works like SetVariableViewItems but keeps its own previous-value map. It also resets
            // the shared _nextId, so a watch refresh restarts row numbering from 0.
            if (parent == null) {
                this._watches = new Dictionary<string, string>();
                this._nextId = 0;
            }

            var tableItems = new PTableItems();
            if (parent == null)
                tableItems.PacketName = "WatchViewSetItems";

            foreach (var variable in variables) {
                // Only top-level rows get sequential ids, which UpdateWatch and RemoveWatch use as
                // indexes into WatchExpressions. Nested rows get InvalidWatchUserId
                // (short.MaxValue), which those handlers ignore. For example, two watches get ids
                // 0 and 1, and a member row under the first gets 32767.
                var tableItem = new PTableItem( this._nextId < 0 ? -1 : parent == null ? this._nextId++ : this.InvalidWatchUserId );
                tableItems.AddItem( tableItem );

                var key = variable.Name;
                var htmlValue = HttpUtility.HtmlEncode(variable.Value);
                var value = variable.Children.Count > 0 ? "" : htmlValue == null ? "null" : htmlValue;
                tableItem.AddColumn( variable.Children.Count > 0 ? 1 : 0, key );
                tableItem.AddColumn( value );
                tableItem.AddColumn( variable.Type );
                var valueKey = idName + ":" + key;
                this._watches[valueKey] = value;

                // Changed or new watch values are flagged by the same rule as in the variable
                // view.
                if (this._lastWatches.ContainsKey( valueKey )) {
                    if (this._lastWatches[valueKey] != value)
                        tableItem.update = true;
                } else {
                    tableItem.update = true;
                }

                if (0 < variable.Children.Count)
                    this.SetWatchViewItems( variable.Children, valueKey, tableItem );
            }

            if (parent != null)
                parent.children = tableItems;
            else {
                // Swapped only after the full tree is built, as in the variable view.
                this._lastWatches = this._watches;
                this._httpServer.SendPacket( tableItems );
            }
        }
        /// <summary>
        /// Set up a call stack.
        /// </summary>
        /// <param name="callStacks"> Call stack to show </param>
        public void SetCallStacksViewSetItems( List<DebugStack> callStacks )
        {
            var tableItems = new PTableItems();
            tableItems.PacketName = "CallStacksViewSetItems";

            // Row ids are positions in callStacks; SelectCallStackView hands the chosen id back
            // to Debugger.SelectCallStack.
            int nextId = 0;
            foreach (var callStack in callStacks) {
                var tableItem = new PTableItem( nextId++ );
                tableItems.AddItem( tableItem );
                // Each row shows DebugStack.ToString, for example "a.cs(12)" for a frame or
                // "a.cs(Global)" for a negative line.
                tableItem.AddColumn( 0, callStack.ToString() );
            }

            this._httpServer.SendPacket( tableItems );
        }
        /// <summary>
        /// To display the file.
        /// </summary>
        /// <param name="id"> File ID. </param>
        /// <param name="packet"> Request packet. </param>
        private void SendFileText( int id, APacket packet )
        {
            // Polls every millisecond on the calling thread until the page has sent
            // "ReadyTextEditor". If that packet never arrives, this never returns.
            while( !this._readyTextEditor )
                Thread.Sleep( 1 );

            // The id comes from the page's file-view row and must index _files; an out-of-range id
            // throws ArgumentOutOfRangeException.
            var file = this._files[id];
            // Nothing is sent when the file is already displayed, so selecting the current file
            // again does not reload it.
            if (this.CurrentSourceFilePath == file.SlashedFullPath)
                return;

            var text = SFiles.ReadTextFile(file.FullPath);
            if (text == null)
                throw new ArgumentException( "The text file '" + file.FullPath + "' is not found." );

            // Recorded before sending, because SetMarks, SetFileBreakHit and the UpdateMarks
            // handler all key off this path.
            this.CurrentSourceFilePath = file.FullPath.ToSlash();

            // Instructions to display a file.
            var sendPacket = packet == null ? new APacket( "SetFileText", this._packetNextId++ ) : new APacket( packet );
            sendPacket.SetObject( "fileId", id );
            sendPacket.SetObject( "text", text );
            this._httpServer.SendPacket( sendPacket );
        }
        /// <summary>
        /// To display the file.
        /// </summary>
        /// <param name="path"> File path. </param>
        public void SendFileText( string path )
        {
            // Uses the same waiting and skip rules as the id-based overload, but the file comes
            // from a path and the packet is always a new "SetFileText" one.
            while( !this._readyTextEditor )
                Thread.Sleep( 1 );

            var file = SPath.FromPath(path);
            if (this.CurrentSourceFilePath == file.SlashedFullPath)
                return;

            var text = SFiles.ReadTextFile(file.FullPath);
            if (text == null)
                throw new InvalidOperationException("The text file '" + file.FullPath + "' is not found.");

            this.CurrentSourceFilePath = file.SlashedFullPath;
            // IndexOf gives -1 when the file is not among the file-view entries, and that -1 is
            // sent as fileId.
            int id = this._files.IndexOf(file);

            // Instructions to display a file.
            var sendPacket = new APacket( "SetFileText", this._packetNextId++ );
            sendPacket.SetObject( "fileId", id );
            sendPacket.SetObject( "text", text );
            this._httpServer.SendPacket( sendPacket );
        }
        /// <summary>
        /// Change the display of the break element.
        /// </summary>
        /// <param name="lineNo"> Break line number. </param>
        public void SetFileBreakHit( int lineNo = -1 )
        {
            // With a non-negative line, the break location is recorded against the file now
            // displayed. With the default -1, it only re-sends the stored location, as
            // SelectFileView does after switching files.
            if (0 <= lineNo) {
                this._breakHitSource = this.CurrentSourceFilePath;
                this._breakHitLine = lineNo;
            }

            if (this.CurrentSourceFilePath == this._breakHitSource && 0 < this._breakHitLine) {
                var packet = new APacket( "SetFileBreakHit", this._packetNextId++ );
                packet.SetObject( "line", this._breakHitLine );
                this._httpServer.SendPacket( packet );
            }
        }
        /// <summary>
        /// Set error mark.
        /// </summary>
        /// <param name="errorMessage"> Error message. </param>
        public void SetFileErrorMark( string errorMessage )
        {
            // Uses the last recorded break location, so the error mark lands on the line where
            // execution stopped and is skipped while another file is displayed.
            if (this.CurrentSourceFilePath == this._breakHitSource && 0 < this._breakHitLine) {
                var packet = new APacket( "SetFileErrorMark", this._packetNextId++ );
                packet.SetObject( "line", this._breakHitLine );
                packet.SetObject( "message", errorMessage );
                this._httpServer.SendPacket( packet );
            }
        }
        /// <summary>
        /// Display cursor.
        /// </summary>
        /// <param name="lineNo"></param>
        public void SetFileCursor( int lineNo )
        {
            var packet = new APacket( "SetFileCursor", this._packetNextId++ );
            packet.SetObject( "line", lineNo );
            this._httpServer.SendPacket( packet );
        }
        /// <summary>
        /// Display execution results.
        /// </summary>
        /// <param name="text"> Text of execution result. </param>
        /// <param name="isError"> There was an error. </param>
        public void SendOutput( string text, bool isError )
        {
            var packet = new APacket( "Output", this._packetNextId++ );
            // Carriage returns are dropped, so "a\r\nb" is sent as "a\nb".
            packet.SetObject( "text", text.Replace("\r", "") );
            packet.SetObject( "error", isError );
            this._httpServer.SendPacket( packet );
        }
        /// <summary>
        /// Display execution results.
        /// </summary>
        /// <param name="lines"> Line of text of execution result. </param>
        public void SendAllOutput( string[] lines )
        {
            var packet = new APacket( "Outputs", this._packetNextId++ );
            packet.SetObject( "lines", lines );
            this._httpServer.SendPacket( packet );
        }
        internal void SetupPage( string title, string pageIcon )
        {
            var packet = new APacket( "SetupPage", this._packetNextId );
            packet.SetObject( "title", title );
            packet.SetObject( "pageIcon", pageIcon );
            this._httpServer.SendPacket( packet );
        }

        /* From "ISHttpServer" */
        public void OnHttpServerStarted()
        {
            this.Listener?.OnHttpServerStarted();
        }
        public void OnHttpServerClosed()
        {
            this.Listener?.OnHttpServerClosed();
            // Incrementing EndLock makes IsEnd true and is the change WaitForEnd waits for.
            this.EndLock.IncrementLock();
        }
        public object OnHttpAction( string url, HttpListenerRequest request,
            HttpListenerResponse response, string matchUrl,
            string[] groups, IDictionary<string,string> parameters )
        {
            // Only "/index.html" is answered here: the debugger page, or the unenabled page when
            // debugging is disabled. Every other URL gets null.
            if (matchUrl == "/index.html") {
                if (this.IsDebuggerEnabled)
                    return SPath.FromPath("res/index.html");
                else
                    return SPath.FromPath("res/unenabled.html");
            }

            return null;
        }
        public void OnHttpError( string errorMessage )
        {
        }
        public bool? OnReceivedPacket( APacket packet )
        {
            // Returns true for handled packets, null for "End" after closing the debugger, and
            // false for unknown names. The watch cases break out of the switch and so also return
            // false.
            switch (packet.Name) {
                case "Start":       // End of script read and create html file.
                    // The page is set up and sent the file tree before _readyPage is set.
                    this.Debugger.SetupPage();
                    this.Debugger.SetFileView();
                    this._readyPage = true;
                    return true;
                case "Start2":      // Initial view.
                    // Sets the page up again and replays the whole output history instead of
                    // sending the file tree.
                    this.Debugger.SetupPage();
                    this.SendAllOutput( this.Debugger.AllOutput );
                    return true;
                case "ReadyTextEditor":
                    this._readyTextEditor = true;
                    return true;
                case "End":
                    this.Debugger.CloseDebugger(false);
                    return null;
                case "SelectFileView":
                    // userId is the row id that SetFileViewItems assigned, read as a short.
                    int fileId = packet.GetShort("userId");
                    this.SendFileText( fileId, packet );
                    this._packetNextId++;
                    // SendFileText has already updated CurrentSourceFilePath, so the marks and
                    // break highlight sent next belong to the newly shown file.
                    this.SetMarks();
                    this.SetFileBreakHit();
                    return true;
                case "SelectCallStackView":
                    int callStackId = packet.GetShort( "userId" );
                    this.Debugger.SelectCallStack( callStackId );
                    return true;
                case "UpdateMarks": {
                        // Both lists apply to CurrentSourceFilePath, the file last sent to the
                        // editor.
                        var breakPoints = packet.GetInts( "breakpoints" ).ToList();
                        var bookMarks = packet.GetInts( "bookmarks" ).ToList();
                        this.Debugger.UpdateMarks( this.CurrentSourceFilePath, breakPoints, bookMarks );
                        return true;
                    }
                case "AddWatch":
                    // Each watch change edits WatchExpressions, refreshes the watch view, then
                    // saves the settings.
                    this.Debugger.DebugSettingsManager.WatchExpressions.Add( packet.GetString("expression") );
                    this.Debugger.SetWatchView();
                    this.Debugger.DebugSettingsManager.SaveSettings();
                    break;
                case "UpdateWatch": {
                        int id = packet.GetShort("userId");
                        // Nested watch rows carry InvalidWatchUserId, so edits on them are
                        // ignored.
                        if (id < this.InvalidWatchUserId) {
                            this.Debugger.DebugSettingsManager.WatchExpressions[ id ] = packet.GetString("expression");
                            this.Debugger.SetWatchView();
                            this.Debugger.DebugSettingsManager.SaveSettings();
                        }
                    }
                    break;
                case "RemoveWatch":
                    if (packet.GetShort("userId") < this.InvalidWatchUserId) {
                        this.Debugger.DebugSettingsManager.WatchExpressions.RemoveAt(packet.GetShort("userId"));
                        this.Debugger.SetWatchView();
                        this.Debugger.DebugSettingsManager.SaveSettings();
                    }
                    break;
                case "Command": {
                        var command = packet.GetString( "id" );
                        // The result of GetBoolean is read with .Value, so a packet whose
                        // "checked" value comes back null throws InvalidOperationException.
                        var checkedCom = packet.GetBoolean( "checked" ).Value;
                        switch (command) {
                            case "RunStop":
                                // RunStop is forwarded as "Run" or "Stop" according to its checked
                                // state. "Pause" also sends a Pause packet to the page first, and
                                // other commands pass through unchanged.
                                command = checkedCom ? "Run" : "Stop";
                                break;
                            case "Pause":
                                this.SetPause();
                                break;
                        }
                        this.Listener?.OnCommand( command );
                        return true;
                    }
            }
            return false;
        }
        /// <summary>
        /// Packets of this kind, and text packets, are declined with false.
        /// </summary>
        public bool? OnReceivedPacket( Packet packet )
        {
            return false;
        }
        public bool OnReceivedTextPacket( string text )
        {
            return false;
        }
        public void OnWebsocketStarted()
        {
            this.Listener?.OnWebsocketStarted();
        }
        public bool OnWebsocketClosed( string reason )
        {
            this.Listener?.OnWebsocketClosed();
            // A close reason of "[keep]" leaves the debugger open and returns false. Any other
            // reason closes it with true and returns true.
            if (reason != "[keep]") {
                this.Debugger.CloseDebugger(true);
                return true;
            }

            return false;
        }
        public void OnWebsocketError( Exception exception )
        {
        }
    }
}
