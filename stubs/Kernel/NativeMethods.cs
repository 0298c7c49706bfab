// Stand-in for the Win32 file calls (kernel32 CreateFile, WriteFile, CloseHandle) with which the 3Dx
// joystick (007 MTBCtrl3DXJoystick) writes an output report to its HID device path. There is no
// kernel32 here: the path of a device the HidLibrary stand-in found ("hid#", its port number in hex)
// opens that HID port of the CAN-server stand-in's bus, and a write hands the report to the simulated
// device there as the request {2, report}.
using System;
using System.Collections.Generic;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Win32 file calls used to write output reports to a HID device.
    /// </summary>
    internal static class NativeMethods
    {
        private static readonly Dictionary<IntPtr, PortClass> s_Handles = new Dictionary<IntPtr, PortClass>();
        private static int s_LastHandle;

        internal static IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
                                          uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            PortClass port = new PortClass();
            if (!fileName.StartsWith("hid#") || !port.ConnectSync(0, CZCom_PortType.CZCom_PortType_HID, Int32.Parse(fileName.Substring(4), NumberStyles.HexNumber), ""))
                return new IntPtr(-1);
            lock (s_Handles)
            {
                IntPtr handle = new IntPtr(++s_LastHandle);
                s_Handles[handle] = port;
                return handle;
            }
        }

        internal static bool WriteFile(IntPtr file, byte[] buffer, uint numberOfBytesToWrite, out uint numberOfBytesWritten, IntPtr overlapped)
        {
            PortClass port;
            lock (s_Handles)
                s_Handles.TryGetValue(file, out port);
            numberOfBytesWritten = 0;
            if (port == null)
                return false;
            byte[] request = new byte[numberOfBytesToWrite + 1];
            request[0] = 2;
            Array.Copy(buffer, 0, request, 1, numberOfBytesToWrite);
            if (!port.SendMessage(CZCom_MessageType.CZCom_MessageType_HID, 0, 0, 0, 0, 0, 0, request))
                return false;
            numberOfBytesWritten = numberOfBytesToWrite;
            return true;
        }

        internal static bool CloseHandle(IntPtr handle)
        {
            lock (s_Handles)
                return s_Handles.Remove(handle);
        }
    }
}
