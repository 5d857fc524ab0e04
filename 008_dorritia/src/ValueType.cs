/*
 * Holds many value kinds in one struct: numbers, strings, regexes, paths, variables, expressions,
 * statements, hash entries and lists of these. Each kind has its own field rather than shared
 * storage.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace dorritia {
    /// <summary>
    /// Because this is a struct, copying it copies every field. Reference fields in the copy still
    /// point to the same objects.
    /// </summary>
    public struct ValueType {
        public int iv;
        public double fv;
        public string str;
        public string[] fstr;
        public SType type;
        public Regex regex;
        public SFile path;
        public SValue val;
        public SExpressionHash exhash;
        public SVariable vr;
        public List<SVariable> vrs;
        public FuncArg vrd;
        public List<FuncArg> vrds;
        public SExpressionTupleAssign.Node tplasge;
        public List<SExpressionTupleAssign.Node> tplasgs;
        public SFunction function;
        public List<SExpressionBase> array;
        public SExpressionBase expr;
        public List<SExpressionBase> exprs;
        public SStatementBase stmt;
        public List<SStatementBase> stmts;
        public Dictionary<SExpressionBase, SExpressionBase> hash;
        /// <summary>
        /// KeyValuePair is itself a struct, so this field is never null. By default its key and
        /// value are both null.
        /// </summary>
        public KeyValuePair<SExpressionBase, SExpressionBase> hashelem;
        public SBlockStatement block;
        public SExpressionDefineVariable exclass;
    }
}
