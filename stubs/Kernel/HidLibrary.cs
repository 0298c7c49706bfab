// Stand-in for the HidLibrary package (USB HID device access), with the members the joystick
// components call (MTBCtrlHIDJoystick, MTBCtrl3DXJoystick, MTBCtrlMegatronJoystick). Its devices
// are those on the CAN-server stand-in's bus (BelbeNia) at port type HID, their product ID as the
// port number, as the editor's HID ports: a simulated USB-HID device (MTBSimulation
// MTBSimHIDJoystick) answers {0} with its attributes and capabilities and {1}, a read of its next
// input report, with 1 and the report once it has one. Starting to monitor a connected device
// reports it inserted, as the package's device event monitor does.
using System;
using System.Collections.Generic;
using BelbeNia;

namespace HidLibrary
{
    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, int productId)
        {
            PortClass port = new PortClass();
            if (!port.ConnectSync(0, CZCom_PortType.CZCom_PortType_HID, productId, vendorId.ToString("X")))
                return new HidDevice[0];
            HidDevice device = new HidDevice(port);
            if (device.Attributes == null || device.Attributes.VendorId != vendorId)
                return new HidDevice[0];
            return new HidDevice[] { device };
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
    /// A device found by HidDevices: the simulated device on its port.
    /// </summary>
    public class HidDevice
    {
        private readonly PortClass m_Port;
        private ReadReportCallback m_Read;
        private bool m_Monitor;

        internal HidDevice(PortClass port)
        {
            m_Port = port;
            DevicePath = "hid#" + port.PortNumber.ToString("x4");
            m_Port.ReceivedCANMessageSync += OnReceived;
            m_Port.ReceivedCANMessage += OnReceived;
            IsConnected = true;
            m_Port.SendMessage(CZCom_MessageType.CZCom_MessageType_HID, 0, 0, 0, 0, 0, 0, new byte[] { 0 });
        }

        public string DevicePath { get; set; }
        public HidDeviceAttributes Attributes { get; set; }
        public HidDeviceCapabilities Capabilities { get; set; }
        public bool IsConnected { get; set; }
        public bool IsOpen { get; private set; }

        public bool MonitorDeviceEvents
        {
            get { return m_Monitor; }
            set
            {
                m_Monitor = value;
                InsertedEventHandler inserted = Inserted;
                if (value && IsConnected && inserted != null)
                    inserted();
            }
        }

        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        public void OpenDevice()
        {
            IsOpen = true;
        }

        /// <summary>
        /// Reads the next input report: the callback is called with it once the device sends it.
        /// </summary>
        public void ReadReport(ReadReportCallback callback)
        {
            m_Read = callback;
            m_Port.SendMessage(CZCom_MessageType.CZCom_MessageType_HID, 0, 0, 0, 0, 0, 0, new byte[] { 1 });
        }

        private void OnReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data)
        {
            byte[] answer = data as byte[];
            if (msgType != CZCom_MessageType.CZCom_MessageType_HID || answer == null || answer.Length == 0)
                return;
            if (answer[0] == 0 && answer.Length >= 7)
            {
                Attributes = new HidDeviceAttributes { VendorId = answer[1] | answer[2] << 8, ProductId = answer[3] | answer[4] << 8 };
                Capabilities = new HidDeviceCapabilities { UsagePage = answer[5], Usage = answer[6] };
            }
            else if (answer[0] == 1)
            {
                ReadReportCallback read = m_Read;
                m_Read = null;
                byte[] report = new byte[answer.Length - 1];
                Array.Copy(answer, 1, report, 0, report.Length);
                if (read != null)
                    read(new HidReport(report));
            }
        }
    }
}
