/*
 * Couples a changer with a filter module: InitFromHardware initializes the module first and only
 * then the base changer, flagging a configuration change if the module fails. Module must be
 * assigned before InitFromHardware runs, and Init replaces the default module address with the
 * owning device's CAN node address.
 */
using System;
using System.Reflection;
using System.Xml;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBCtrlChangerMac : MTBCtrlChanger
    {
        static private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected Int32 m_ModuleAddress;
        protected MTBCtrlFilterModuleMac m_Module;

        /// <summary>
        /// The address 17 only applies until Init runs, which overwrites it.
        /// </summary>
        public MTBCtrlChangerMac(MTBCtrlDevice device) : base(device) { m_IsCan29 = false; m_ModuleAddress = 17; }

        public MTBCtrlFilterModuleMac Module
        {
            set { m_Module = value; }
            get { return m_Module; }
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");
            base.InitFromXML(node, toCompare);
        }

        public override void Init()
        {
            base.Init();
            // Init expects the owning device to be an MTBCtrlCanPortDevice; any other device type
            // makes this cast throw.
            m_ModuleAddress = ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress;
        }

        public override Boolean InitFromHardware()
        {
            // When the module fails, the base changer is never initialized and false is returned.
            if (!m_Module.InitFromHardware())
            {
                base.ConfigurationHasChanged = true;
                return false;
            }

            if (!base.InitFromHardware())
                return false;

            return true;
        }
    }
}
