/*
 * Extends the connection interface with Open. Callers assign ConnectionString first and then call
 * Open, which is what OpenConnService does with empty strings and -1.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ADODB
{
    [DefaultMember("ConnectionString")]
    [ComImport]
    [TypeIdentifier]
    [Guid("00000550-0000-0010-8000-00AA006D2EA4")]
    public interface _Connection : Connection15
    {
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

        /// <summary>
        /// The empty-string defaults let Open rely on the ConnectionString already assigned, and
        /// Options is passed through unchanged.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new void Open([MarshalAs(UnmanagedType.BStr)][In] string ConnectionString = "", [MarshalAs(UnmanagedType.BStr)][In] string UserID = "", [MarshalAs(UnmanagedType.BStr)][In] string Password = "", [In] int Options = -1);
    }
}
