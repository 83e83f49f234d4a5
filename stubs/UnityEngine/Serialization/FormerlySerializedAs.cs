// Stand-in for UnityEngine.Serialization's FormerlySerializedAs: marks a field's old name for the
// inspector's data; there is no saved inspector data here, so it only records the name.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;
        public string oldName { get; }
    }
}
