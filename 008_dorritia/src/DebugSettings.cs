/*
 * Keeps breakpoint and bookmark line lists for each source file, plus watch expressions, and
 * persists them to one binary file. That file sits beside the main source file, or in the
 * temporary directory when there is none. DebugSettingsManager keys Mark objects by
 * slash-normalized path. SetMarks creates or updates them, GetAllBreakPoints flattens them into
 * Breakpoint values, and SaveSettings and LoadSettings write and read everything in a fixed order.
 * That order must match Mark.Save and Mark.Load exactly.
 */
using cssys;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace dorritia {
	/* <summary>
	 * <para>スクリプトファイル専用に機能拡張されたブックマークやブレークポイントを管理するクラス</para>
	 * </summary>
	 */
	public class Mark {
		public string			fullPath;
		/// <summary>
		/// Derived from fullPath on each read, so it follows later changes to fullPath.
		/// </summary>
		public string			fileName { get{ return Path.GetFileName(fullPath); } }
		public List<int>		breakPoints = new List<int>();
		public List<int>		bookMarks = new List<int>();
		/* <summary>
		 * <para>デシリアライズ用</para>
		 * </summary>
		 */
		public Mark(){
			this.fullPath = null;
		}

		public Mark(string fullPath){
			this.fullPath = fullPath;
		}

		/// <summary>
		/// Layout: path string, breakpoint count, the breakpoint lines, bookmark count, the
		/// bookmark lines. Load must read the same sequence.
		/// </summary>
		public void Save(ByteBuffer buf){
			buf.PutString(fullPath);
			buf.PutInt(breakPoints.Count);
			foreach(int bp in breakPoints){
				buf.PutInt(bp);
			}
			buf.PutInt(bookMarks.Count);
			foreach(int bk in bookMarks){
				buf.PutInt(bk);
			}
		}

		/// <summary>
		/// The lists are cleared first, so Load replaces the contents rather than appending.
		/// Reading stops in the wrong place if the buffer was not written by Save.
		/// </summary>
		public void Load(ByteBuffer buf){
			fullPath = buf.GetString();

			breakPoints.Clear();
			int num = buf.GetInt();
			for(int i=0;i<num;i++){	breakPoints.Add(buf.GetInt());	}

			bookMarks.Clear();
			num = buf.GetInt();
			for(int i=0;i<num;i++){	bookMarks.Add(buf.GetInt());	}
		}
	}

	public class DebugSettingsManager{
		public const string SettingFileName = "scb_settings.bin";
		protected string						_dataFilePath;
		protected Dictionary<string,Mark>		_marks = new Dictionary<string,Mark>();//キー:フルパス
		protected List<string>					_watchExpressions = new List<string>();

		/* <summary>
		 * <para>コンストラクタ</para>
		 * </summary>
		 */
		public DebugSettingsManager(string mainSourceFilePath){
			// A null main source path selects the temporary directory, so settings for an unsaved
			// script still have a file.
			string directory = (mainSourceFilePath!=null) ? Path.GetDirectoryName(mainSourceFilePath) : StringUtil.GetTemporaryDir();
			this._dataFilePath = Path.Combine(directory,SettingFileName).ToSlash();
		}

		/* <summary>
		 * <para>デバッグ用に設定されたウォッチ</para>
		 * </summary>
		 */
		public List<string> WatchExpressions{
			get{
				return _watchExpressions;
			}
		}

		/* <summary>
		 * <para>ブレークポイントとブックマークを設定する</para>
		 * </summary>
		 */
		public void SetMarks(string path,List<int> breakpoints,List<int> bookmarks){
			// Normalizing the key lets a path written with either separator reach the same Mark in
			// SetMarks and GetMarks.
			path = path.ToSlash();
			Mark mark=null;
			if(_marks.ContainsKey(path)==true){
				mark = _marks[path];
			}else{
				mark = new Mark(path);
				_marks.Add(path,mark);
			}
			// The caller's list objects are stored, not copied, so later changes the caller makes
			// to them show in this Mark.
			mark.breakPoints = breakpoints;
			mark.bookMarks = bookmarks;
		}

		/* <summary>
		 * <para>ブックマークを設定する</para>
		 * </summary>
		 */
		public void SetMarks(string path,List<int> bookmarks){
			// This overload leaves breakpoints alone; a Mark created here starts with an empty
			// breakpoint list.
			path = path.ToSlash();
			Mark mark=null;
			if(_marks.ContainsKey(path)==true){
				mark = _marks[path];
			}else{
				mark = new Mark(path);
				_marks.Add(path,mark);
			}
			mark.bookMarks = bookmarks;
		}

		// Markを取得するのみ
		public Mark GetMarks(string path){
			path = path.ToSlash();
			if(_marks.ContainsKey(path)==true){
				return _marks[path];
			}
			return null;
		}

		/// <summary>
		/// Produces one Breakpoint per stored line of every file, and an empty list when nothing is
		/// stored.
		/// </summary>
		public List<Breakpoint> GetAllBreakPoints(){
			List<Breakpoint> results = new List<Breakpoint>();
			foreach(KeyValuePair<string,Mark> markPair in _marks){
				Mark mark = markPair.Value;
				foreach(int line in mark.breakPoints){
					results.Add(new Breakpoint(mark.fullPath,line));
				}
			}
			return results;
		}

		/* <summary>
		 * <para>デバッグ設定を読み込む</para>
		 * </summary>
		 */
		public bool LoadSettings(){
			byte[] data;
			data = SFiles.ReadBinaryFile(_dataFilePath);
			// When the file cannot be read, the current marks and watch expressions are left as
			// they were.
			if(data==null){	return false;	}
			ByteBuffer buf = new ByteBuffer(data);
			_marks.Clear();
			int num = buf.GetInt();
			for(int i=0;i<num;i++){
				// The dictionary key is read before Mark.Load, which then reads its own stored
				// path. This matches SaveSettings writing the key and then calling Mark.Save.
				string path=buf.GetString();
				Mark mark=new Mark();
				mark.Load(buf);
				_marks.Add(path,mark);
			}
			_watchExpressions.Clear();
			num = buf.GetInt();
			for(int i=0;i<num;i++){	_watchExpressions.Add(buf.GetString());	}
			return true;
		}

		/* <summary>
		 * <para>ブレークポイント及びブックマークを保存する</para>
		 * <para>ウォッチモニタに表示される式も保存される</para>
		 * </summary>
		 */
		public bool SaveSettings(){
			// Layout: mark count, then each key followed by its Mark data, then the watch count
			// and the watch strings.
			ByteBuffer buf = new ByteBuffer(8192);
			buf.PutInt(_marks.Count);
			foreach(KeyValuePair<string,Mark> mark in _marks){
				buf.PutString(mark.Key);
				mark.Value.Save(buf);
			}
			buf.PutInt(_watchExpressions.Count);
			foreach(string exp in _watchExpressions){
				buf.PutString(exp);
			}
			return SFiles.WriteBinaryFile(_dataFilePath,buf.ToArray());
		}
	}
}
