/*
 * Represents one port of a laser module and finds its laser lines on demand. LaserLines walks
 * every component of the device's full configuration and keeps the laser lines whose PortID equals
 * this port's ID. Nothing is cached, so NumberOfLaserLines rebuilds the whole array on every call.
 */
using System.Collections.Generic;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// One output port of a laser module. Its laser lines are the lines of the device whose PortID
    /// names this port.
    /// </summary>
    public class MTBRTCtrlLaserPort : MTBCtrlComponent, IMTBRTLaserPort, IMTBRTLaserModuleComponent
    {
        public MTBRTCtrlLaserPort(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
        }

        public MTBRTCtrlLaserModule LaserModule { get; set; }

        public IMTBRTLaserLine[] LaserLines
        {
            get
            {
                List<IMTBRTLaserLine> lines = new List<IMTBRTLaserLine>();
                for (int i = 0; i < m_Device.GetComponentCountFullConfig(); i++)
                {
                    MTBRTCtrlLaserLine line = m_Device.GetComponentFullConfig(i) as MTBRTCtrlLaserLine;
                    // Components of other types give null from the as cast and are skipped.
                    if ((line != null) && (line.PortID == ID))
                    {
                        lines.Add(line);
                    }
                }
                return lines.ToArray();
            }
        }

        public int NumberOfLaserLines
        {
            get { return LaserLines.Length; }
        }

        public void Uninitialize()
        {
            // Only the module link is cleared; the lines are still found through the device.
            LaserModule = null;
        }
    }
}
