/*
 * A laser of the LM800 laser module that reads extra values over the module's CAN29 device.
 * InitFromXML reads an optional hexadecimal DescriptorId attribute. InitFromHardware then reads
 * the power through that descriptor, under a lock object taken from the laser module. It keeps the
 * previous power when the read returns zero or throws. GetLaserEnableTime finds this laser's
 * 1-based slot in the module's laser list, sends a CAN29 read for that slot and returns -1 on any
 * failure.
 */
using System;
using System.Linq;
using log4net;
using BelbeNia;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlLaserLM800 : MTBRTCtrlLaserLSM
    {
        /// <summary>
        /// Descriptor used to read the power. It is meaningful only while m_HasDescID is true.
        /// </summary>
        private ushort m_DescId;
        private bool m_HasDescID;
        private Object m_LockObject;
       
        public MTBRTCtrlLaserLM800(MTBCtrlDevice device) : base(device)
        {
           
        }

       
        /// <summary>
        /// Initialize from XML configuration file
        /// </summary>
        /// <param name="node"></param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);

            m_HasDescID = false;
            XmlAttribute attr = node.Attributes["DescriptorId"];
            // Parsed as hex, so "1A" gives 26. A missing attribute or unparsable text leaves
            // m_HasDescID false, and InitFromHardware then skips the power read.
            if ((attr != null) && (ushort.TryParse(attr.InnerText, System.Globalization.NumberStyles.HexNumber, null, out m_DescId)))
            {
               m_HasDescID = true;
            }
        }

        public override int GetLaserEnableTime()
        {
            byte index;
            int i;
            Object can29Msg;
            bool b;
            MTBCtrlCanPortDevice canDevice;
            canDevice = ((MTBRTCtrlDeviceLasermodul800)this.LaserModule.Device).Can29Device;

            // Defaults to slot 1 if this laser is not in the list. The third entry gives index 3,
            // and if the laser appears twice the last match wins.
            index = 1;
            for (i=0; i < LaserModule.Lasers.Length; i++)
            {
                if (LaserModule.Lasers[i] == this)
                {
                    index = (byte) (i + 1);
                }
            }

            b = canDevice.CanPort.SendReadCan29Msg(
                           (short) canDevice.CanNodeAddress, 16, 24, 0x57, 0x83, index, out can29Msg, canDevice.CanProcID, 0);

            if (false == b)
            {
                return -1;
            }

            if (null == can29Msg)
            {
                return -1;
            }
            
            // The conversion reads from byte offset 1, so shorter replies are rejected.
            if (((byte [])can29Msg).Length < 5)
            {
                return -1;
            }

            return MTBTool.ConvertCan29Long( (byte[]) can29Msg, 1);
        }

         /// <summary>
        /// Read the status from hardware
        /// </summary>
        /// <returns></returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;


            // The lock object is fetched once, and only when the module is an
            // MTBRTCtrlLasermodul800.
            if ((null == m_LockObject) && ( LaserModule is MTBRTCtrlLasermodul800))
            {
                m_LockObject = (LaserModule as MTBRTCtrlLasermodul800).GetLockObject();
            }

            lock(m_LockObject)
            {
                    // The saved power is restored if the descriptor read returns 0 or throws, so a
                    // failed read never clears a known power.
                    short power = m_Power;

                    try
                    {
                        if (false == m_HasDescID)
                        {
                            return true;
                        }

                        MTBCtrlCanPortDevice can29Device = ((MTBRTCtrlDeviceLasermodul800)this.LaserModule.Device).Can29Device;

                        m_Power = (short) (ushort) can29Device.ReadDescriptorCmd(true, m_DescId, 0x25);

                        if(m_Power == 0)
                        {
                            m_Power = power;
                        }
                    }
                    catch
                    {
                        m_Power = power;
                    }

                return true;
            }
        }
    }
}
