/*
 * Both methods have empty bodies, so calls to them compile but do nothing; the exception passed in
 * is neither stored nor rethrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Microsoft.VisualBasic.CompilerServices
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Embedded]
    [DebuggerNonUserCode]
    internal sealed class ProjectData
    {
        private ProjectData()
        {
        }

        public static void SetProjectError(Exception ex)
        {
        }

        public static void ClearProjectError()
        {
        }
    }
}
