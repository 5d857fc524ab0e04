/*
 * Enumerates value kinds, from Null and RuntimeEvaluate to system functions.
 */
namespace dorritia {
    public enum STypes {
        Null, RuntimeEvaluate,
        Bool, Integer, Number, String, Regex, Path,
        Function, Array, Hash,
        SystemObject, SystemFunction, SystemFunctions
    }
}
