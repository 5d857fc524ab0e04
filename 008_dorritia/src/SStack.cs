/*
 * Holds one activation of a block: an array of SVariable built from the block's declarations, a
 * link to the enclosing activation, and the file and line of the current call. Interpreter creates
 * these in PushBlock and caches them on the block, and Clone makes independent copies of the
 * variables for captured lambda frames and coprocesses. Variable lookups go through the block and
 * are evaluated with the interpreter the frame was created with.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dorritia
{
    public class SStack
    {
        private Script _script;
        private SBlockStatement _block;
        private SVariable[] _vars;
        private SStack _parentStack;
        private Interpreter _interpreter;
        private string _filePath;
        protected string _savedFilePath;
        private int _lineNo = -1;
        protected int _savedLineNo = -1;

        public SStack(Script script, Interpreter interpreter, SBlockStatement blockStatement)
        {
            _script = script;
            _interpreter = interpreter;
            _block = blockStatement;
            this.CreateVariables(blockStatement);
        }

        public SStack(SStack s)
        {
            // Shares the variables array of s rather than copying it; every other field stays at
            // its default, including a null block.
            _vars = s._vars;
        }

        public SVariable[] Variables
        {
            get
            {
                return _vars;
            }
        }

        public SStack ParentStack
        {
            get
            {
                return _parentStack;
            }
            set
            {
                _parentStack = value;
            }
        }

        /// <summary>
        /// True from PushBlock to PopBlock. OuterStack is the block's stack that was cached when
        /// this one was created for it.
        /// </summary>
        internal bool IsRunning { get; set; }
        internal SStack OuterStack { get; set; }

        public SBlockStatement Block
        {
            get
            {
                return _block;
            }
        }

        public int LineNo
        {
            get
            {
                return _lineNo;
            }
            set
            {
                _lineNo = value;
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        public void SetCallLocation(SyntaxBase syntax)
        {
            // Only one earlier location is saved, so a second call before RestoreCallLocation
            // overwrites it. An empty file path stays empty instead of going to GetFullPath, which
            // rejects empty strings.
            _savedFilePath = _filePath;
            _savedLineNo = _lineNo;
            var l = syntax.Location;
            _filePath = l.FilePath.Length>0? Path.GetFullPath(l.FilePath) : "";
            _lineNo = l.StartLine;
        }

        public void RestoreCallLocation()
        {
            _filePath = _savedFilePath;
            _lineNo = _savedLineNo;
        }

        /// <summary>
        /// このスタックのすべての変数を列挙します
        /// </summary>
        /// <param name="isRecursive">trueの場合は親ブロックスタックも列挙します</param>
        /// <returns>変数</returns>
        public List<SVariable> GetAllVariables(bool isRecursive)
        {
            var result = this.GetAllVariablesImple(isRecursive);
            result.Sort((s, o) => string.Compare(s.Name, o.Name, StringComparison.OrdinalIgnoreCase));
            return result;
        }

        protected List<SVariable> GetAllVariablesImple(bool isRecursive, List<SVariable> list = null)
        {
            // Collects the actual variables of the block's declarations, then climbs to the parent
            // block's current frame while that parent exists and is not the global block. It
            // climbs only from a block outside any function or inside a lambda, so a lambda sees
            // its enclosing scopes while a non-lambda function stops at its own body.
            if (list == null) { list = new List<SVariable>(); }
            var l = new List<SVariable>();
            foreach (var v in _block.Variables)
            {
                l.Add(v.Value.ActualVariable);
            }
            list.AddRange(l);
            if (isRecursive && _block.ParentBlock != null && _block.ParentBlock != _script.GlobalBlock)
            {
                // システムブロックは検索しない
                if (_block.ParentFunction == null || _block.ParentFunction != null && _block.ParentFunction.IsLambda)
                {
                    // 関数じゃなかったら
                    list = _block.ParentBlock.CurrentStack.GetAllVariablesImple(isRecursive, list);
                }
            }
            return list;
        }

        /// <summary>
        /// このスタックから変数を検索します
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="isRecursive">再帰的に検索するか</param>
        /// <returns>発見した変数の値、見つからない場合はnullを返します</returns>
        public SValue SearchVar(string name, bool isRecursive)
        {
            var result = _block.SearchVar(name, isRecursive, null);
            if (result == null) { return null; }
            // A found variable is evaluated with this frame's interpreter.
            return result.GetResult(_interpreter);
        }

        public void CreateVariables(SBlockStatement blockStatement)
        {
            // Builds one SVariable for each declared entry in the block's order: initialized
            // declarations copy their value, and the rest get an empty value of the declared type.
            // The constructor already calls this, so any later call throws.
            if (_vars == null)
            {
                var vars = blockStatement.Variables;
                _vars = new SVariable[vars.Count];
                int i = 0;
                foreach (var v in vars)
                {
                    if (v.Value.IsInitialized)
                    {
                        _vars[i++] = new SVariable(_script, v.Key, v.Value);
                    }
                    else
                    {
                        _vars[i++] = new SVariable(_script, v.Key, v.Value.Type);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Already variables have cretaed.");
            }
        }

        public SStack Clone()
        {
            // The constructor builds fresh variables, which are then replaced by copies of this
            // frame's current values; the parent link is kept, the call location is not.
            var clone = new SStack(_script, _interpreter, this.Block);
            var count = _vars.Length;
            clone._vars = new SVariable[count];
            for (int i = 0; i < count; i++)
            {
                var v = _vars[i];
                var nv = new SVariable(_script);
                nv.CopyFromVariable(v);
                clone._vars[i] = nv;
            }
            clone._parentStack = _parentStack;
            return clone;
        }

        public override string ToString()
        {
            // The call location is shown only when a file path is set and the line is not
            // negative.
            if (!string.IsNullOrEmpty(_filePath) && _lineNo>=0)
            {
                return $"'{_block.Location.FilePath}':({_block.Location.StartLine}),('{_filePath}':({_lineNo})),{_vars.Length}Vars";
            }
            else
            {
                return $"'{_block.Location.FilePath}':({_block.Location.StartLine}),{_vars.Length}Vars";
            }

        }
    }
}
