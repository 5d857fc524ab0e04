/*
 * Lists value kinds: null, object and bool; signed and unsigned integers from 8 to 64 bits plus
 * char; floats and strings; script kinds; and list, hash and array variants.
 */
namespace dorritia {
    public enum NType {
        Null, Object, SValue, Bool,
        Int8, UInt8, Char, Int16, UInt16, Int32, UInt32, Int64, UInt64,
        Float, Double, String,
        Filter, Path, Option, Function, Regex,
        List, StringList, ObjectList,
        Hash, StringHash, StringStringHash, StringObjectHash, ObjectObjectHash,
        Array, SValueArray, ObjectArray, StringArray,
        SystemObject
    }
}
