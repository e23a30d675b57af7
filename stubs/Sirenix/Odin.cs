// Stand-in for Odin Inspector (Sirenix.OdinInspector): editor-only attributes with no effect at run time.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        public string GroupId { get; }
        public BoxGroupAttribute(string group) { GroupId = group; }
    }
}
