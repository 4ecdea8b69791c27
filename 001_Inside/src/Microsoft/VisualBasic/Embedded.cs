/*
 * A marker attribute with no data, allowed on the assembly, classes and modules, and not inherited
 * by subclasses.
 */
using System;
using System.ComponentModel;

namespace Microsoft.VisualBasic
{
    [Embedded]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Module, Inherited = false)]
    internal sealed class Embedded : Attribute
    {
        public Embedded()
        {
        }
    }
}
