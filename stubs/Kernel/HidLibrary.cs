// Stand-in for the HidLibrary package (USB HID device access), with the members the joystick
// components call (MTBCtrlHIDJoystick, MTBCtrl3DXJoystick, MTBCtrlMegatronJoystick). There is no
// HID access here: Enumerate finds no device, so the joysticks stay inert.
using System;
using System.Collections.Generic;

namespace HidLibrary
{
    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, int productId)
        {
            return new HidDevice[0];
        }
    }

    public delegate void InsertedEventHandler();

    public delegate void RemovedEventHandler();

    public delegate void ReadReportCallback(HidReport report);

    public class HidDeviceAttributes
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
    }

    public class HidDeviceCapabilities
    {
        public short Usage { get; set; }
        public short UsagePage { get; set; }
    }

    public class HidReport
    {
        private readonly byte[] m_Data;

        public HidReport(byte[] data)
        {
            m_Data = data;
        }

        public byte[] GetBytes()
        {
            return m_Data;
        }
    }

    /// <summary>
    /// A device found by HidDevices; none is ever found here.
    /// </summary>
    public class HidDevice
    {
        public string DevicePath { get; set; }
        public HidDeviceAttributes Attributes { get; set; }
        public HidDeviceCapabilities Capabilities { get; set; }
        public bool IsConnected { get; set; }
        public bool IsOpen { get; private set; }
        public bool MonitorDeviceEvents { get; set; }

        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        public void OpenDevice()
        {
            IsOpen = true;
        }

        /// <summary>
        /// Nothing is ever read: the callback is not called.
        /// </summary>
        public void ReadReport(ReadReportCallback callback)
        {
        }
    }
}
