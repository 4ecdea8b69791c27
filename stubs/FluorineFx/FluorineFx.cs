// Stand-in for FluorineFx (the Flex/AMF remoting library), which is not served: only the members the
// code calls. [RemotingService] marks the classes a remote client may call; ASObject is the untyped
// object such a client sends, a string-keyed dictionary.
using System;
using System.Collections.Generic;

namespace FluorineFx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class RemotingServiceAttribute : Attribute
    {
        public RemotingServiceAttribute() { }

        public RemotingServiceAttribute(string description) { Description = description; }

        public string Description { get; private set; }
    }

    [Serializable]
    public class ASObject : Dictionary<string, object>
    {
        public ASObject() : base(StringComparer.Ordinal) { }

        public ASObject(IDictionary<string, object> values) : base(values, StringComparer.Ordinal) { }
    }
}
