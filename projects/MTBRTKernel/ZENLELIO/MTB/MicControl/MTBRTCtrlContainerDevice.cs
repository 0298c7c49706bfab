using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    // This class handles commando forwarding of a container device to interface enabled slaves.
    public class MTBRTCtrlContainerDevice : MTBCtrlDevice
    {
        private static readonly ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

        // List with names of slave node names.
        protected ArrayList m_SlaveNodeNames;

        public MTBRTCtrlContainerDevice (MTBCtrlRoot root) : base (root)
        {
            m_SlaveNodeNames = new ArrayList();
            SlaveDevices     = new ArrayList();
        }

        // Returns all connected slave devices.
        public ArrayList SlaveDevices { get; private set; }

        // Initializes the slave device.
        protected virtual bool InitSlaveDevice (IMTBDevice device)
        {
            return false;
        }

        // Returns true, if the names of the slave device nodes of the both childs are equivalent.
        protected virtual Boolean CompareSlaveNodeNames (MTBRTCtrlContainerDevice devToCompare)
        {
            if (devToCompare == null)
                return false;
            // Compares as sets: same count and every name found in the other list, in any order.
            if (m_SlaveNodeNames.Count != devToCompare.m_SlaveNodeNames.Count)
                return false;
            for (int i = 0; i < m_SlaveNodeNames.Count; i++)
            {
                if (!devToCompare.m_SlaveNodeNames.Contains (m_SlaveNodeNames [i]))
                    return false;
            }
            return true;
        }

        //---------------------------------------------------------
        // Load the slave device names from configfile.
        //---------------------------------------------------------
        public override void InitFromXML (XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;
            if (log.IsDebugEnabled)
                log.Debug ("InitFromXML - MTBRTCtrlContainerDevice");
            base.InitFromXML (node, toCompare);
            // Every Slave child adds a name; repeated names are kept, which affects the count
            // check in CompareSlaveNodeNames.
            XmlNodeList xnList = node.SelectNodes ("Slave");
            foreach (XmlNode xn in xnList)
            {
                m_SlaveNodeNames.Add (xn.InnerText);
            }
            MTBRTCtrlContainerDevice devToCompare = null;
            if (toCompare != null)
            {
                devToCompare = (MTBRTCtrlContainerDevice) toCompare;
                if (!CompareSlaveNodeNames (devToCompare))
                    ConfigurationHasChanged = true;
            }
        }

        #region public methods
        //---------------------------------------------------------
        // Initialize the container and the according slave devices.
        //---------------------------------------------------------
        public override void Init()
        {
            if (log.IsDebugEnabled)
                log.Debug ("Init - MTBRTCtrlContainerDevice");
            for (int i = 0; i < Root.GetDeviceCountFullConfig(); i++)
            {
                IMTBDevice actualDev = Root.GetDeviceFullConfig(i);

                // A device is linked only if it is a slave device, listed by unique name and
                // accepted by InitSlaveDevice; the base version refuses all, so subclasses must
                // override it.
                if (actualDev is IMTBRTSlaveDevice &&
                    m_SlaveNodeNames.Contains (actualDev.UniqueName) &&
                    InitSlaveDevice (actualDev))
                {
                    SlaveDevices.Add (actualDev);
                    ((IMTBRTSlaveDevice) actualDev).ContainerDevice = this;
                }
            }
            // Slaves are linked before the base initialization runs.
            base.Init();
        }
        #endregion //public methods

        //---------------------------------------------------------
        /// <summary>
        /// Clear the internal fields prepare finishing object (calling garbage collector)
        /// </summary>
        /// <param name="disposing">True, if managed objects must be cleared</param>
        //--------------------------------------------------------- 
        protected override void Dispose (bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug ("Dispose - MTBRTCtrlContainerDevice");
                // Slaves are unlinked before the lists are dropped, so no slave keeps a reference
                // to a disposed container.
                if (SlaveDevices != null)
                {
                    // Unlink the container device from all slave devices.
                    for (int i = 0; i < SlaveDevices.Count; i++)
                    {
                        ((IMTBRTSlaveDevice) SlaveDevices [i]).ContainerDevice = null;
                    }
                }
                m_SlaveNodeNames.Clear();
            }
            catch {} // dont throw exceptions from finish
            finally
            {
                m_SlaveNodeNames = null;
                SlaveDevices     = null;
                base.Dispose (disposing);
            }
        }

    }
}
