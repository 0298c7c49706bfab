/*
 * Implements the report queries for CAN11 devices with text commands sent through an
 * MTBConfigIOCAN11 object made in CheckCommunication. Version strings are read from each listed
 * node. Changer, klappen, motor and servo queries all go to m_mainNode as commands built from a
 * letter and the component number. A component's positions are read only when its motorization
 * value is above zero.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportCan11Base : ReportBase
    {
        protected MTBConfigIOCAN11 m_io;
        protected short m_mainNode;

        // check communication via can
        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                m_io = new MTBConfigIOCAN11(m_port, m_procID);
                // Unlike the CAN29 check, this connection test takes no node; on failure the port
                // is released here because GetReport then skips DisConnect.
                m_io.CheckConnection();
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
            base.GetVersionInfo(node, out ApplName, out ApplVersion, out ApplDate, out BiosName, out BiosVersion, out BiosDate);
            try
            {
                ApplName = m_io.ReadString(node, "Tv");
                // The version is the name from index 4 on, e.g. "ABCD1.23" gives "1.23"; a name
                // shorter than four characters throws, which drops the whole row.
                ApplVersion = ApplName.Substring(4);
                ApplDate = m_io.ReadString(node, "Ty2");
                BiosName = m_io.ReadString(node, "Tv1");
                BiosVersion = BiosName.Substring(4);
                BiosDate = m_io.ReadString(node, "Ty1");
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
            // Changers, klappen and motors share GetChangerInfoBase and differ only in the command
            // letter r, k or m.
            return GetChangerInfoBase(component, "r", out motorization, out positions);
        }

        // Klappen
        protected override bool GetKlappenInfo(short component, out string motorization, out string positions)
        {
            return GetChangerInfoBase(component, "k", out motorization, out positions);
        }

        // Motors
        protected override bool GetMotorInfo(short component, out string motorization, out string positions)
        {
            return GetChangerInfoBase(component, "m", out motorization, out positions);
        }

        /// <summary>
        /// Builds "C&lt;letter&gt;&lt;component&gt;,0" for the motorization and
        /// "C&lt;letter&gt;&lt;component&gt;,2" for positions; e.g. component 36 with letter r
        /// sends Cr36,0 and, if that returns above 0, Cr36,2.
        /// </summary>
        protected bool GetChangerInfoBase(short component, string commandLetter, out string motorization, out string positions)
        {
            // The changer default is used only to assign the out parameters before the reads,
            // whichever kind is queried.
            base.GetChangerInfo(component, out motorization, out positions);
            try
            {
                string command = string.Format(System.Globalization.CultureInfo.InvariantCulture, "C{0}{1},0", commandLetter, component);
                int mot = m_io.ReadDec(m_mainNode, command);
                motorization = ((Can11Motorization)mot).ToString();
                // Zero or a negative value prints "-" for positions, while the motorization column
                // still shows the enum text for that value.
                if (mot > 0)
                {
                    command = string.Format(System.Globalization.CultureInfo.InvariantCulture, "C{0}{1},2", commandLetter, component);
                    positions = m_io.ReadDec(m_mainNode, command).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    positions = "-"; // invalid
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
            try
            {
                // Servos follow the same scheme with letter s, e.g. Cs33,0 and then Cs33,2 for
                // component 33.
                string command = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Cs{0},0", component);
                int mot = m_io.ReadDec(m_mainNode, command);
                motorization = ((Can11Motorization)mot).ToString();
                if (mot > 0)
                {
                    command = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Cs{0},2", component);
                    positions = m_io.ReadDec(m_mainNode, command).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    positions = "-"; // invalid
                }
                // No deviation reads exist on this protocol path, so both columns are "-" whenever
                // the query succeeds.
                typDeviation = "-";
                maxDeviation = "-";
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
