/*
 * Declares a COM interface by its fixed GUID, derived directly from IUnknown, so a COM host can
 * query option flags on the control. PreserveSig keeps each signature as written instead of
 * mapping HRESULTs to exceptions.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ReadCardControl
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    public interface IObjectSafe
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void GetInterfaceSafeOptions(ref Guid id, [MarshalAs(UnmanagedType.U4)] ref int pdwSupportedOptions, [MarshalAs(UnmanagedType.U4)] ref int pdwEnabledOptions);

        /// <summary>
        /// Option values are passed by value here, while the getter returns both flag words through
        /// ref parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetInterfaceSafeOptions(ref Guid id, [MarshalAs(UnmanagedType.U4)] int dwOptionSetMask, [MarshalAs(UnmanagedType.U4)] int dwEnabledOptions);
    }
}
