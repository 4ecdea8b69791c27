/*
 * Declares a COM interface that exposes only the default ConnectionString property, read and
 * written as a BSTR through dispatch id 0.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ADODB
{
    [TypeIdentifier]
    [DefaultMember("ConnectionString")]
    [ComImport]
    [Guid("00000515-0000-0010-8000-00AA006D2EA4")]
    public interface Connection15 : _ADO
    {
        /// <summary>
        /// The new modifier hides the inherited property of the same name, so calls through this
        /// interface bind to dispid 0.
        /// </summary>
        [DispId(0)]
        new string ConnectionString
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
