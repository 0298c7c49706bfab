/*
 * Implements the report queries for CAN29 devices through an MTBConfigIOCAN29 object created in
 * CheckCommunication and used by every later query. Firmware data is read from each listed node
 * itself. Changer, servo and axis data are read from m_mainNode, with the component number sent as
 * a one-byte argument. Each component query first gets a motorization code, either directly or
 * from a bit mask, and reads positions or deviations only when that code is above zero. Any
 * exception in a query returns false, which drops that row.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportCAN29Base : ReportBase
    {
        /// <summary>
        /// Created in CheckCommunication from the port and process id that ConnectFunction stored,
        /// so every query depends on that step having succeeded.
        /// </summary>
        protected MTBConfigIOCAN29 m_io;
        /// <summary>
        /// Node that receives all component queries and the connection check; subclasses set it in
        /// their constructor.
        /// </summary>
        protected short m_mainNode;
        /// <summary>
        /// When true, the motorization code is read with the same request for changers, servos and
        /// axes. When false, a per-kind mask or value is read instead, and the deviations are
        /// reported as "-".
        /// </summary>
        protected bool m_HasMainInterfaceForComponents = true;

        // check communication via can
        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                // A failed check releases the port here because GetReport then returns without
                // calling DisConnect.
                m_io = new MTBConfigIOCAN29(m_port, m_procID);
                m_io.CheckConnection(m_mainNode);
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
                    cache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }
            return true;
        }


        protected override bool GetVersionInfo(short node, out string ApplName, out string ApplVersion, out string ApplDate,
                                            out string BiosName, out string BiosVersion, out string BiosDate)
        {
            // Assigns empty strings first so the out parameters are set if a read below throws;
            // partly read values are then discarded with the row.
            base.GetVersionInfo(node, out ApplName, out ApplVersion, out ApplDate, out BiosName, out BiosVersion, out BiosDate);
            try
            {
                // Each field is a separate string read from the listed node, not from m_mainNode,
                // so a node that does not answer fails here and gets no row.
                ApplName = m_io.ReadString(node, 24, 2, 9, null, 200, 0, -1);
                ApplVersion = m_io.ReadString(node, 24, 2, 7, null, 200, 0, -1);
                ApplDate = m_io.ReadString(node, 24, 2, 8, null, 200, 0, -1);
                BiosName = m_io.ReadString(node, 24, 2, 10, null, 200, 0, -1);
                BiosVersion = m_io.ReadString(node, 24, 2, 5, null, 200, 0, -1);
                // A BIOS version or date reading "VirtualDevice" is shown as "-"; the application
                // fields are printed as read.
                if (BiosVersion == "VirtualDevice")
                {
                    BiosVersion = "-";
                }
                BiosDate = m_io.ReadString(node, 24, 2, 6, null, 200, 0, -1);
                if (BiosDate == "VirtualDevice")
                {
                    BiosDate = "-";
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        // Changer
        protected override bool GetChangerInfo(short component, out string motorization, out string positions)
        {
            base.GetChangerInfo(component, out motorization, out positions);

            // The component number is sent as a single byte, so a number above 255 would wrap,
            // e.g. 256 becomes 0.
            byte[] cs = new byte[] { (byte)component };
            try
            {
                byte memMot = 0;
                if (m_HasMainInterfaceForComponents)
                {
                    memMot = m_io.ReadByte(m_mainNode, 24, 160, 254, cs, 200, 1, -1);
                }
                else
                {
                    ushort motorizationList = m_io.ReadUShort(m_mainNode, 24, 80, 1, cs, 200, 1, -1);
                    // The 4 bit is tested before the 2 bit: a mask of 6 gives 3, a mask of 2 gives
                    // 2, and 0 or 1 leaves memMot at 0.
                    if ((motorizationList & 4) > 0)
                    {
                        memMot = 3; //"motorised"
                    }
                    else if ((motorizationList & 2) > 0)
                    {
                        memMot = 2; //"coded");
                    }
                }

                // The enum name of the code goes into the report; a code with no enum member
                // prints as its number.
                motorization = ((Can29Motorization)memMot).ToString();
                if (memMot > 0)
                {
                    if (m_HasMainInterfaceForComponents)
                    {
                        positions = m_io.ReadShort(m_mainNode, 24, 161, 5, cs, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        positions = m_io.ReadShort(m_mainNode, 24, 80, 8, cs, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    positions = "-";        // invalid
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        // Servos
        protected override bool GetServoInfo(short component, out string motorization, out string positions, 
                                                          out string typDeviation, out string maxDeviation)
        {
            base.GetServoInfo(component, out motorization, out positions, out typDeviation, out maxDeviation);

            byte[] cs = new byte[] { (byte)component };
            try
            {
                byte memMot = 0;
                if (m_HasMainInterfaceForComponents)
                {
                    memMot = m_io.ReadByte(m_mainNode, 24, 160, 254, cs, 200, 1, -1);
                }
                else
                {
                    ushort motorizationList = m_io.ReadUShort(m_mainNode, 24, 81, 1, cs, 200, 1, -1);
                    if ((motorizationList & 4) > 0)
                    {
                        memMot = 3; //"motorised"
                    }
                    else if ((motorizationList & 2) > 0)
                    {
                        memMot = 2; //"coded");
                    }
                }

                motorization = ((Can29Motorization)memMot).ToString();
                if (memMot > 0)
                {
                    if (m_HasMainInterfaceForComponents)
                    {
                        positions = m_io.ReadShort(m_mainNode, 24, 162, 5, cs, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                        typDeviation = m_io.ReadShort(m_mainNode, 24, 162, 6, cs, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                        // Typical and maximum deviation use the same request and differ only in
                        // the seventh argument, 1 versus 3.
                        maxDeviation = m_io.ReadShort(m_mainNode, 24, 162, 6, cs, 200, 3, -1).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        positions = m_io.ReadShort(m_mainNode, 24, 81, 8, cs, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                        typDeviation = "-";
                        maxDeviation = "-";
                    }
                }
                else
                {
                    positions = "-";
                    typDeviation = "-";
                    maxDeviation = "-";
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        // Axes
        protected override bool GetAxisInfo(short component, out string motorization, out string typDeviation, out string maxDeviation)
        {
            base.GetAxisInfo(component, out motorization, out typDeviation, out maxDeviation);

            byte[] cs = new byte[] { (byte)component };
            try
            {
                byte memMot = 0;
                if (m_HasMainInterfaceForComponents)
                {
                    memMot = m_io.ReadByte(m_mainNode, 24, 160, 254, cs, 200, 1, -1);
                }
                else if (((m_io.ReadLong(m_mainNode, 24, 95, 1, cs, 200, 1, -1) >> 14) & 1) > 0)
                {
                    // Bit 14 of the axis value selects the code: 0x4000 shifted right by 14 and
                    // masked with 1 gives 1, so the axis gets 3; with that bit clear it gets 2, so
                    // this path never yields 0.
                    memMot = 3; //"motorised"
                }
                else
                {
                    memMot = 2; //"coded"
                }

                motorization = ((Can29Motorization)memMot).ToString();
                if (memMot > 0)
                {
                    if (m_HasMainInterfaceForComponents)
                    {
                        typDeviation = m_io.ReadLong(m_mainNode, 24, 163, 6, cs, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                        maxDeviation = m_io.ReadLong(m_mainNode, 24, 163, 6, cs, 200, 3, -1).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Deviation reads exist only on the main interface path; otherwise both
                        // columns show "-" even for a motorised axis.
                        typDeviation = "-";
                        maxDeviation = "-";
                    }
                }
                else
                {
                    typDeviation = "-";
                    maxDeviation = "-";
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

    }
}
