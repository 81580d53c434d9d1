using System;

namespace ToolboxCommon
{
    /// <summary>Names the tool whose preferences a <see cref="ToolPreferences"/> subclass keeps.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ToolNameAttribute : Attribute
    {
        public string Name { get; }

        public ToolNameAttribute(string name) => Name = name;
    }
}
