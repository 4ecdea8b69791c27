/*
 * Declares a minimal COM view of Word's application object that exposes only the Name property and
 * the Quit method, with both calls routed by their dispatch IDs. TypeIdentifier and the GUID let
 * this interface match the real COM type by identity.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[TypeIdentifier]
	[Guid("00020970-0000-0000-C000-000000000046")]
	[ComImport]
	[DefaultMember("Name")]
	public interface _Application
	{
		/// <summary>
		/// Dispatch ID 0 is the COM default member, which agrees with the DefaultMember("Name")
		/// attribute on the interface.
		/// </summary>
		[DispId(0)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Each argument is an optional VARIANT passed by reference, so callers may omit any of
		/// them.
		/// </summary>
		[DispId(1105)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Quit([In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);
	}
}
