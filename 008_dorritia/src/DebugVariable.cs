/*
 * A node in the variable tree that BridgeServer shows in its variable and watch views, holding a
 * name, type, value text and child variables. A node with children is displayed there with an
 * empty value.
 */
using System.Collections.Generic;

namespace dorritia
{
    public class DebugVariable
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public List<DebugVariable> Children { get; set; } = new List<DebugVariable>();

        public DebugVariable( string name, string type, string value )
        {
            this.Name = name;
            this.Value = value;
            this.Type = type;
        }
        public DebugVariable( string name, string type, string value, List<DebugVariable> children  )
        {
            this.Name = name;
            this.Value = value;
            this.Type = type;
            this.Children = children;
        }
    }
}
