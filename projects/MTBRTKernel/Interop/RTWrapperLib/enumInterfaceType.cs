/*
 * Names interface kinds from a COM wrapper library, matched to its enum through TypeIdentifier;
 * the numeric values are what cross over.
 */
namespace Interop.RTWrapperLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("4AA7E5C8-B15C-4227-A88B-83DD4593BADC", "Interop.RTWrapperLib.enumInterfaceType")]
    public enum enumInterfaceType
    {
        eInterfaceCardbusLVD = 3,
        /// <summary>
        /// Zero is eInterfaceInvalid, so an unset field reads as invalid.
        /// </summary>
        eInterfaceInvalid = 0,
        eInterfaceMicoIfHs = 5,
        eInterfacePCIeG1 = 4,
        eInterfacePCIeLVDS = 2,
        eInterfacePCIGigaStar = 1
    }
}
