/*
 * Runs a step debugger for script execution, with a BridgeServer serving the debugger page. The
 * interpreter calls Polling as it runs, passing the change in call depth. Polling uses the current
 * DebugOperation and the breakpoint set to decide whether to stop. A stop runs PauseLoop:
 * OnDebugStopped pushes the call stack, variables, watch results, source text and marks to the
 * page, then the interpreter's thread waits until OnCommand, called from the server side, changes
 * the operation. Breakpoints come from DebugSettingsManager and are kept only where the script has
 * code at that file and line. While the debugger is active, the script's notify, warning and error
 * output is echoed to the page and recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CsSCPOH;
using CsSHttpServer;
using cssys;

namespace dorritia {
	public class Debugger:IBridgeServer {

		/// <summary>
		/// Stored in a watch variable when its expression gives no result; AddDebugVariable shows
		/// it as "[Error]". The embedded NUL characters keep an ordinary script string from
		/// matching it by accident.
		/// </summary>
		protected const string DebugErrorString = "\0∵§Error§∴\0";

		protected Script			_script;
		protected Interpreter		_interpreter;
		protected DebugDelegate		_debugDelegate;

		/// <summary>
		/// Call depth, built by summing the levelUpDown values passed to Polling.
		/// </summary>
		protected int _level;
		/// <summary>
		/// Set once a step has reached its target depth (StepOver: at or above the starting depth;
		/// StepOut: above it). While it is false, a depth change resets _stepCount.
		/// </summary>
		protected bool _stepEnd;
		/// <summary>
		/// True when the latest poll left a level; it turns a Stepout command into Run.
		/// </summary>
		protected bool _noStepOut;
		protected bool _isInSystemFunction;
		/// <summary>
		/// Set together with _isInSystemFunction, so the first breakpoint met inside a system
		/// function is skipped.
		/// </summary>
		protected bool _skipBreakPoint;
		protected BridgeServer _bridge;
		protected DebugSettingsManager _debugSettingsManager;

		protected HashSet<Breakpoint> _breakPoints = new HashSet<Breakpoint>();

		protected DebugOperation	_operation = DebugOperation.Run;
		/// <summary>
		/// Depth at which a StepOver or StepOut began, or -1 when no step is in progress.
		/// </summary>
		protected int				_breakLevel = -1;
		/// <summary>
		/// Number of polls that must pass before a step may pause; -1 when unset.
		/// </summary>
		protected int				_stepCount = -1;
		/// <summary>
		/// Set by OnWebsocketStarted; OnDebugStopped waits for it before drawing anything on the
		/// page.
		/// </summary>
		protected bool				_websocketStarted = false;

		protected List<string>			_output = new List<string>();
		protected List<DebugVariable>	_variables = new List<DebugVariable>();
		protected List<DebugVariable>	_globalVariables = new List<DebugVariable>();
		protected List<DebugStack> _callstacks = new List<DebugStack>();

		/* <summary>
		 * <para>コンストラクタ</para>
		 * </summary>
		 */
		public Debugger(Script script,Interpreter interpreter,string ipAddressAndPort) {
			this._script = script;
			this._interpreter = interpreter;
			_debugSettingsManager = new DebugSettingsManager(_script.MainSourceFilePath);
			// Settings load before the SetBreakPoints call at the end of the constructor, so saved
			// breakpoints apply from the first poll. A missing file just leaves no breakpoints.
			_debugSettingsManager.LoadSettings();
			_bridge = new BridgeServer("resources/http_settings.txt",ipAddressAndPort);
			_bridge.Debugger = this;

			// These registrations are undone in CloseDebugger.
			script.OutputDelegateManager.AddNotifyDelegate(DebugConsoleWrite);
			script.OutputDelegateManager.AddWarningDelegate(DebugConsoleWrite);
			script.OutputDelegateManager.AddErrorDelegate(DebugConsoleErrorWrite);

			SetBreakPoints();
		}

		public delegate void DebugDelegate(SyntaxBase syntax,Interpreter interpreter,SStack[] stacks);
		internal DebugDelegate Delegate {
			get { return this._debugDelegate; }
			set { this._debugDelegate = value; }
		}

		internal DebugOperation Operation {
			set { this._operation = value; }
			get { return this._operation; }
		}

		internal bool IsInSystemFunction{
			get{
				return _isInSystemFunction;
			}
			set{
				this._isInSystemFunction = value;
				// Setting both flags means a breakpoint hit right after entering a system function
				// is skipped once, not paused on.
				this._skipBreakPoint = value;
			}
		}

		/* <summary>
		 * <para>Scriptオブジェクトを取得する</para>
		 * </summary>
		 */
		internal Script Script{
			get{
				return _script;
			}
		}

		/* <summary>
		 * <para>デバッグ設定を管理するオブジェクトを取得する</para>
		 * </summary>
		 */
		internal DebugSettingsManager DebugSettingsManager{
			get{
				return _debugSettingsManager;
			}
		}

		/* <summary>
		 * <para>デバッグコンソール出力を結合したテキストを取得する</para>
		 * </summary>
		 */
		internal string[] AllOutput {
			get{
				return _output.ToArray();
			}
		}

		/* <summary>
		 * <para>デバッガを開始する</para>
		 * <para>Startは、PauseLoopから提供される(-debugオプション無しでも有効)</para>
		 * </summary>
		 */
		internal void Start(){
			_bridge.IsDebuggerEnabled = true;
			_bridge.Listener = this;
			_bridge.Start();
		}

		/* <summary>
		 * <para>Webデバッガーを起動したかどうか</para>
		 * <para>Webページを生成せず他のデータを送信するとエラーが起こるためそれを避けるために利用する</para>
		 * </summary>
		 */
		internal bool IsWebPageReady{
			get{
				return _bridge.IsReadyPage;
			}
		}

		/* <summary>
		 * <para>デバッガを終了する</para>
		 * </summary>
		 */
		internal void End(){
			_bridge.End();
		}

		/* <summary>
		 * <para>デバッガからのコードストップなどを解除する</para>
		 * <para>ブリッジサーバを終了したくない場合には、falseを指定する</para>
		 * <para>Debuggerは継続して動作する可能性がある。</para>
		 * <para>「停止」ボタンを押しても、Webページから一時的には消えるものの、デバッグコンソールからメッセージなどは出力されるためユーザが望まないメッセージが表示されてしまう</para>
		 * <para>そのため、プログレスバーを表示するようにして、ユーザが推測しやすくする</para>
		 * </summary>
		 */
		internal void CloseDebugger(bool closeBridge = true){
			// Removes exactly the three delegates the constructor added, so script output stops
			// going to the page.
			_script.OutputDelegateManager.RemoveNotifyDelegate(DebugConsoleWrite);
			_script.OutputDelegateManager.RemoveWarningDelegate(DebugConsoleWrite);
			_script.OutputDelegateManager.RemoveErrorDelegate(DebugConsoleErrorWrite);

			if(closeBridge) {
				_bridge.CloseDebugger();
			}
			// The null-conditional call means having no handler is allowed.
			_interpreter.OnDebuggerClosed?.Invoke();
		}

		/* <summary>
		 * <para>スクリプトが終了するまで戻ってこないメソッド</para>
		 * <para>途中で戻ってきた場合はエラーが起こっているなどの可能性がある</para>
		 * </summary>
		 */
		internal void WaitDebuggerEnd(){
			_bridge.WaitForEnd();
		}

		/* <summary>
		 * <para>ファイルビューにファイルツリーをセットする</para>
		 * </summary>
		 */
		internal void SetFileView(){
			_bridge.SetFileViewItems(_script.SourceFiles,null);
		}

		/* <summary>
		 * <para>ブレークポイントを再設定する(ファイル及び行番号を指定する)</para>
		 * </summary>
		 */
		internal void SetBreakPoints(){
			// Rebuilt from scratch each time. A stored breakpoint is dropped when the script has
			// no code at that file and line.
			List<Breakpoint> bps = _debugSettingsManager.GetAllBreakPoints();
			_breakPoints.Clear();
			foreach(Breakpoint bp in bps){
				// A breakpoint is hit when a Breakpoint built from the current syntax compares
				// equal to one kept here.
				if(_script.HasCodeAddFileLine(bp.File,bp.Line)) 
				{	
					_breakPoints.Add(bp);
				}	
			}
		}


		/* <summary>
		 * <para>ウォッチビューをセットする</para>
		 * </summary>
		 */
		internal void SetWatchView(){
			_bridge.SetWatchViewItems(GetWatchEvaluate(),string.Empty,null);
		}

		// デバッガー用スレッドから実行
		internal void Polling(SyntaxBase syntax,int levelUpDown,bool isCoprocessing=false) {
			// Once the bridge has ended, Polling returns before any bookkeeping, so _level stops
			// tracking depth.
			if(_bridge.IsEnd) { return; }
			if(levelUpDown < 0) {
				_noStepOut = true;
			}
			else {
				_noStepOut = false;
			}

			// A breakpoint met in a system function is handled here alone: the first is skipped,
			// the next pauses once, and the step chosen there starts at the next poll.
			bool systemFunctionBreak = _isInSystemFunction && _operation != DebugOperation.StepIn && _breakPoints.Contains(new Breakpoint(syntax));
			bool systemFunctionPaused = false;
			if(systemFunctionBreak){
				if(!_skipBreakPoint){
					_operation = DebugOperation.Pause;
					PauseLoop(syntax);
					_isInSystemFunction=false;
					systemFunctionPaused = true;
				}else{
					_skipBreakPoint = false;
				}
			}

			if(_operation == DebugOperation.StepIn){
				_isInSystemFunction=false;
			}

			// The first poll after a StepOver or StepOut command records the depth it started
			// from. Any other operation clears all step state.
			switch(_operation) {
				case DebugOperation.StepOver:
					if(_breakLevel<0) {
						_breakLevel=_level;
						_stepEnd = false;
					}
					break;
				case DebugOperation.StepOut:
					if(_breakLevel<0) {
						_breakLevel=_level;
						_stepEnd = false;
					}
					break;
				default:
					_stepCount = -1;
					_breakLevel = -1;
					_stepEnd = false;
					break;
			}
			_level += levelUpDown;
			// While a step has not reached its target depth, each depth change sets how many polls
			// must pass: 2 normally, 1 for coprocessing entries and for coprocessing exits when
			// not stepping over or out.
			if(_stepEnd == false) {
				if(levelUpDown > 0) {
					//コルーチンで正しく機能するために条件分けされたが現在1に戻しても動き一見問題がないように思える
					_stepCount = isCoprocessing ? 1 : 2;
				}else if(levelUpDown < 0) {
					_stepCount = (isCoprocessing && _operation != DebugOperation.StepOver && _operation != DebugOperation.StepOut) ? 1 : 2;
				}
			}

			// The level bookkeeping above has already run, so depth stays correct even though this
			// poll paused on a system-function breakpoint.
			if(systemFunctionPaused){
				return;
			}

			// Breakpoints are checked before stepping, so a breakpoint pauses even in the middle
			// of a StepOver or StepOut.
			if(!systemFunctionBreak && _breakPoints.Contains(new Breakpoint(syntax))){
				_operation = DebugOperation.Pause;
				PauseLoop(syntax);
				return;
			}

			switch(_operation) {
				// Example: paused at depth 3 with StepOver. A same-depth poll leaves _stepCount at
				// -1, sets _stepEnd, counts to -2 and pauses. If the poll enters a call (+1),
				// _stepCount becomes 2 and the inner polls count it down without pausing. On the
				// return to depth 3 it resets to 2, then 1, so the pause comes on the next poll at
				// depth 3.
				case DebugOperation.StepOver:
					if(_level <= _breakLevel) {
						_stepEnd = true;
					}
					_stepCount--;
					if(_stepCount <= 0 && _stepEnd){
						_breakLevel = -1;
						_stepCount = -1;
						_operation = DebugOperation.Pause;
						PauseLoop(syntax);
						return;
					}
					break;
				// StepIn ignores depth. From -1 it pauses on the next poll. After entering a call,
				// _stepCount is 2, so it pauses on the poll after the entry poll.
				case DebugOperation.StepIn:
					_stepCount--;
					if(_stepCount <= 0){ 
						_stepCount = -1;
						_operation = DebugOperation.Pause;
						PauseLoop(syntax);
						return;
					}
					break;
				case DebugOperation.StepOut:
					// Strictly less than the starting depth, so StepOut pauses only after the
					// current function has been left.
					if(_level < _breakLevel) {
						_stepEnd = true;
					}
					_stepCount--;
					if(_stepCount <= 0 && _stepEnd){
						_breakLevel = -1;
						_stepCount = -1;
						_operation = DebugOperation.Pause;
						PauseLoop(syntax);
						return;
					}
					break;
				case DebugOperation.Pause:
					PauseLoop(syntax);
					break;
				case DebugOperation.Stop:
					//Interruptのため
					PauseLoop(syntax);
					break;
				case DebugOperation.Run:
					break;
				default:
					break;
			}
		}

		/* <summary>
		 * <para>Webページにデバッガ用の初期設定を行う</para>
		 * </summary>
		 */
		internal void SetupPage(){
			// An empty page icon from the interpreter falls back to the bundled default.
			string icon = string.IsNullOrEmpty(_interpreter.DebuggerPageIcon) ? "img/icon32.png" : _interpreter.DebuggerPageIcon;
			_bridge.SetupPage(_interpreter.DebuggerTitle,icon);
		}

		// デバッガースレッドから実行
		internal void PauseLoop(SyntaxBase syntax){
			// Views are updated and the delegate is notified before blocking. The loop then polls
			// every 1 ms until OnCommand changes _operation or the bridge ends.
			OnDebugStopped(syntax,null);
			if(_debugDelegate != null){
				SStack[] callStacks = _interpreter.GetCallStacks();
				_debugDelegate(syntax,_interpreter,callStacks);
			}
			while(true) {
				if(_operation != DebugOperation.Pause || _bridge.IsEnd) {
					break;
				}
				Thread.Sleep(1);
			}

			if(_operation == DebugOperation.Stop) {
				//強制停止
				throw new DebuggerException(syntax,DebuggerException.DebuggerBreakId);
			}
		}

		// デバッガースレッドから実行
		internal void ExceptionLoop(SyntaxBase syntax,DebuggerException e){
			// Same wait as PauseLoop, but the page also gets an error mark. This loop does not
			// throw when Stop is chosen.
			OnDebugStopped(syntax,e);
			_bridge.SetFileErrorMark(e.Message);
			if(_debugDelegate != null){
				SStack[] callStacks = _interpreter.GetCallStacks();
				_debugDelegate(syntax,_interpreter,callStacks);
			}
			while(true) {
				if(_operation != DebugOperation.Pause || _bridge.IsEnd) {
					break;
				}
				Thread.Sleep(1);
			}
		}

		// デバッガースレッドから実行
		internal void SelectCallStack(int index){
			// The index refers to _callstacks as built at the last stop; index 0 is where
			// execution stopped, shown as the break hit, and deeper entries only move the cursor.
			DebugStack stack = _callstacks[index];
			_bridge.SetVariableViewItems(GetDebugVariablesFromStack(stack.Stack),string.Empty,null);

			string path = stack.File;
			// The leading separator is stripped because Path.Combine returns the second argument
			// alone when it is rooted, which would drop SourceRoot.
			if(path.StartsWith("/") || path.StartsWith("\\")){
				path = path.Substring(1);
			}
			_bridge.SendFileText(System.IO.Path.Combine(_script.SourceRoot,path));
			_bridge.SetMarks();

			if(index==0){
				_bridge.SetFileBreakHit(stack.Line);
			}else{
				_bridge.SetFileCursor(stack.Line);
			}
		}

		// デバッガースレッドから実行
		internal void UpdateMarks(string sourceFilePath,List<int> breakpoints,List<int> bookmarks){
			// The marks are saved to disk first, then the breakpoint set is rebuilt, so the edit
			// applies from the next poll.
			_debugSettingsManager.SetMarks(sourceFilePath,breakpoints,bookmarks);
			_debugSettingsManager.SaveSettings();
			SetBreakPoints();
		}


		protected List<DebugVariable> GetWatchEvaluate() {
			// Evaluation of the watch expressions is bracketed by TemporaryDebugOff and
			// RestoreTemporaryDebugOff; the restore must run before returning.
			_interpreter.TemporaryDebugOff();
			List<SVariable> vars = new List<SVariable>();

			foreach(string exp in _debugSettingsManager.WatchExpressions) {
				SValue result = _interpreter.GetExpressionResult(exp);
				if(result!=null){
					var v = new SVariable(_interpreter.Script,exp,result);
					vars.Add(v);
				}else{
					// An expression with no result is stored as the error string, which
					// AddDebugVariable shows as "[Error]".
					vars.Add(new SVariable(_script,exp,DebugErrorString));
				}
			}

			_interpreter.RestoreTemporaryDebugOff();
			return AddDebugVariables(vars);
		}

		// デバッガースレッドから実行
		protected void OnDebugStopped(SyntaxBase syntax,DebuggerException e){
			SStack[] sStacks = _interpreter.GetCallStacks();
			_callstacks = new List<DebugStack>();
			var index=0;
			HashSet<SStack> visited=new HashSet<SStack>();

			//保持しておく理由は、通常は止まることが無いリソースビューを停止された場所のままを表示するため
			SStack lastCall=null;
			foreach(var sStack in sStacks){
				// The top stack is pointed at the stopping syntax so it reports that position.
				// RestoreCallLocation at the end undoes this.
				if(index==0){
					lastCall=sStack;
					lastCall.SetCallLocation(syntax);
				}

				// Stacks with no file, a negative line, or already seen are left out, so each
				// stack appears at most once.
				if(string.IsNullOrEmpty(sStack.FilePath)==false
				&& sStack.LineNo>=0
				&& visited.Contains(sStack)==false
				) {
					// The file is stored relative to SourceRoot by cutting off its length; for
					// example, root "/proj" and file "/proj/lib/a.s" give "/lib/a.s".
					_callstacks.Add(new DebugStack(Path.GetFullPath(sStack.FilePath).ToSlash().Substring(_script.SourceRoot.Length),sStack.LineNo,sStack));
					visited.Add(sStack);
				}
				index++;
			}

			//WebSocketクライアントが接続する前にマーカーの描写などをするとエラー
			while(true){
				lock(this){
					if(_websocketStarted){
						break;
					}
				}
				Thread.Sleep(1);
			}

			// This expects at least one stack to have passed the filter above.
			DebugStack mainStack = _callstacks[0];
			_bridge.SetVariableViewItems(GetDebugVariablesFromStack(mainStack.Stack),string.Empty,null);
			SetWatchView();
			_bridge.SetCallStacksViewSetItems(_callstacks);

			string path = mainStack.File;
			if(path.StartsWith("/") || path.StartsWith("\\")){
				path = path.Substring(1);
			}
			_bridge.SendFileText(System.IO.Path.Combine(_script.SourceRoot,path));
			_bridge.SetMarks();
			_bridge.SetFileBreakHit(mainStack.Line);
			_bridge.SetPause();
			lastCall.RestoreCallLocation();
		}

		protected List<DebugVariable> GetDebugVariablesFromStack(SStack targetStack) {
			if(targetStack != _interpreter.GlobalStack) {
				// The current stack's variables are gathered recursively. When the selected stack
				// is the global one, Local stays empty, so globals appear only under Global.
				_variables = AddDebugVariables(targetStack.GetAllVariables(isRecursive:true));
			}
			else {
				_variables = new List<DebugVariable>();
			}
			_globalVariables = AddDebugVariables(_interpreter.GlobalStack.GetAllVariables(isRecursive:false));
			// The result is always two root nodes, Local and Global, each holding the converted
			// variables as children.
			return new List<DebugVariable>(){
					new DebugVariable("Local",			"",string.Empty,_variables)
				,	new DebugVariable("Global",			"",string.Empty,_globalVariables)
			};
		}

		// デバッガースレッドから実行
		protected List<DebugVariable> AddDebugVariables(List<SVariable> vars) {
			List<DebugVariable> rvars = new List<DebugVariable>();
			foreach(var variable in vars) {
				AddDebugVariable(rvars,variable.Name,variable);
			}
			return rvars;
		}

		protected void AddDebugVariable(List<DebugVariable> rvars,string id,SValue v) {
			// A missing value or missing inner value becomes a row whose text is "null".
			if(v == null || v.Value == null) {
				rvars.Add(new DebugVariable(id,"","null"));
				return;
			}
			switch(v.Type.Type) {
				case STypes.Null:
				case STypes.Bool:
				case STypes.Number:
				case STypes.Function:
				case STypes.SystemObject:
				case STypes.SystemFunction:
					rvars.Add(new DebugVariable(id,v.Type.ToString(),v.StringValue));
					break;
				case STypes.String: {
					if(v.String == DebugErrorString) {
						rvars.Add(new DebugVariable(id,string.Empty,"[Error]"));
						return;
					}
					//STypes.Regex,STypes.Path
					goto case STypes.Regex;
				}
				case STypes.Regex:
				case STypes.Path: {
					// Strings, regexes and paths are shown in quotes: abc appears as "abc".
					rvars.Add(new DebugVariable(id,v.Type.ToString(),"\""+v.StringValue+"\""));
					break;
				}
				case STypes.Array: {
					if(v.Array != null) {
						DebugVariable array = new DebugVariable(id,v.Type.ToString(),string.Empty);
						rvars.Add(array);
						// The node is added before its children are filled, and the children are
						// converted recursively through AddDebugVariable.
						AddDebugArrayVariables(array,v.Array);
					}
					else {
						rvars.Add(new DebugVariable(id,v.Type.ToString(),v.StringValue));
					}
					break;
				}
				case STypes.Hash: {
					if(v.Hash != null) {
						DebugVariable hash = new DebugVariable(id,v.Type.ToString(),string.Empty);
						rvars.Add(hash);
						AddDebugHashVariables(hash,v.Hash);
					}
					else {
						rvars.Add(new DebugVariable(id,v.Type.ToString(),v.StringValue));
					}
					break;
				}
				// Integer, RuntimeEvaluate and any unlisted type add no row, so such values do not
				// appear in the view.
				case STypes.Integer:
				case STypes.RuntimeEvaluate:
				default:
					break;
			}
		}

		protected void AddDebugArrayVariables(DebugVariable array,List<SValue> vars) {
			List<DebugVariable> rvars = array.Children;

			int index=0;
			foreach(var item in vars){
				// Array elements are named by their position: "0", "1" and so on.
				AddDebugVariable(rvars,index.ToString(),item);
				index++;
			}
		}

		protected void AddDebugHashVariables(DebugVariable hash,Dictionary<SValue,SValue>  vars) {
			List<DebugVariable> rvars = hash.Children;

			foreach(var item in vars) {
				// Hash entries are named by the ToString of their key.
				AddDebugVariable(rvars,item.Key.ToString(),item.Value);
			}
		}

		public void OnHttpServerStarted(){
		}

		public void OnHttpServerClosed(){
		}

		// スレッドで呼ばれる
		public void OnCommand(string command){
			switch(command){
				case "Run":
					//停止解除ボタン
					_operation = DebugOperation.Run;
					_bridge.SetDebugRun(true);
				break;
				case "Stop":
					//デバッグ終了ボタン
					_operation = DebugOperation.Stop;
					_bridge.SetDebugRun(false);
				break;
				case "Stepover":
					//次の命令ボタン
					_operation = DebugOperation.StepOver;
					_bridge.SetDebugRun(true);
				break;
				case "Stepin":
					//入り込むボタン
					_operation = DebugOperation.StepIn;
					_bridge.SetDebugRun(true);
				break;
				case "Stepout":
					//出るボタン
					_operation = _noStepOut ? DebugOperation.Run : DebugOperation.StepOut;
					_bridge.SetDebugRun(true);
				break;
				case "Pause":
					// Pause does not call SetDebugRun; the page state changes when the next poll
					// stops in PauseLoop.
					_operation = DebugOperation.Pause;
				break;
			}
		}

		/* <summary>
		 * <para>Webページが読み込まれWebソケットの準備ができると、HTTPサーバから呼ばれるメソッド</para>
		 * </summary>
		 */
		public void OnWebsocketStarted(){
			_websocketStarted = true;
		}

		public void OnWebsocketClosed(){
		}

		/* <summary>
		 * <para>デバッガ起動中にスクリプト内における処理で標準出力する</para>
		 * </summary>
		 */
		protected void DebugConsoleWrite(string text){
			// Each line is sent with a newline appended and recorded with an "n:" prefix (errors
			// get "e:"), so AllOutput keeps the stream each line came from.
			_bridge.SendOutput(text + "\n",false);
			_output.Add("n:" + text);
		}

		protected void DebugConsoleErrorWrite(string text) {
			_bridge.SendOutput(text + "\n",true);
			_output.Add("e:" + text);
		}
	}
}
