/*
 * Describes a plugin by name, version, author and description text, and exposes arrays of class
 * and method types.
 */
using System;

namespace dorritia {
    public interface IPlugin {
        string Name { get; }
        string Version { get; }
        string Author { get; }
        string Description { get; }
        Type[] ClassTypes { get; }
        Type[] MethodTypes { get; }
    }
}
