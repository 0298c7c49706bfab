/*
 * Declares a COM interface with one call that registers a channel by key, giving a
 * ZiIOChannelType, three integers and bounds.
 */
namespace Interop.RTServerLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier, Guid("35D937E7-DEBB-4565-9CB3-305F2B55BCFB")]
    [ComImport]
    public interface IZiMicoIF
    {
        /// <summary>
        /// No InterfaceType is given, so the default dual layout applies; vMinVal and vMaxVal are
        /// marshalled as VARIANTs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(100)]
        void AddChannel([In, MarshalAs(UnmanagedType.BStr)] string bstrChannelKey, ZiIOChannelType eChannelType, int lData1, int lData2, int lData3, [In, MarshalAs(UnmanagedType.Struct)] object vMinVal, [In, MarshalAs(UnmanagedType.Struct)] object vMaxVal);
    }
}
