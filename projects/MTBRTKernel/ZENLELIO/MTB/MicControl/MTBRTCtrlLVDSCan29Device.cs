using System;
using System.Xml;
using System.Reflection;
using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Instances of this class represents a LVDS Device for the CAN29 workgroup server communication.
    /// </summary>
    public class MTBRTCtrlLVDSCan29Device : MTBRTCtrlCan29Device, IMTBRTLVDSCan29Device, IMTBRTSlaveDevice
    {
        /// <summary>
        /// Delay in milliseconds before connecting; 0 means no delay. It is applied only when a
        /// parent LVDS device exists.
        /// </summary>
        private uint m_WaitBeforeConnect = 0;

        #region construction/destruction

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="root">The Reference to the Control Root.</param>
        public MTBRTCtrlLVDSCan29Device(MTBCtrlRoot root)
            : base(root)
        {
            // LVDS devices have to be disposed before the RTcomponents do
            m_DisposeOrder = 1;
        }
        #endregion

        #region virtual member
        /// <summary>
        /// Read the LVDS Register
        /// </summary>
        /// <param name="fpgaOffsetAddress"></param>
        /// <param name="fpgaValue"></param>
        /// <returns></returns>
        public virtual bool ReadLVDSRegister(ushort fpgaOffsetAddress, out ushort fpgaValue)
        {
            // Default for devices without LVDS register access: reports failure with a value of 0.
            // Subclasses override this.
            fpgaValue = 0;
            return false;
        }

        #endregion

        #region public properties for LVDS device
        /// <summary>
        /// The parent LVDS container.
        /// </summary>
        /// <value>Reference to the container device.</value>
        public MTBRTCtrlContainerDevice ContainerDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the current LVDS device configured for this container.
        /// </summary>
        /// <value>Reference to the LVDS device.</value>
        protected MTBRTCtrlLVDSDevice LVDSDevice
        {
            get
            {
                // A null container gives null. A container that is not an LVDS container makes
                // this cast throw.
                var parent = (MTBRTCtrlLVDSContainerDevice)ContainerDevice;
                return (parent != null) ? parent.LVDSDevice : null;
            }
        }

        #endregion

        #region public member

        /// <summary>
        /// Initialize device from XML <paramref name="node"/>.
        /// </summary>
        /// <param name="node">The node of the XML structure containing the settings to initialize this object.</param>
        /// <param name="toCompare">Object which
        /// should be used for comparing the configuration in the XML node.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlLVDSCan29Device");
            }

            base.InitFromXML(node, toCompare);

            // toCompare must be null or of this type, or the cast throws.
            var comApi = (MTBRTCtrlLVDSCan29Device)toCompare;

            try
            {
                // A missing node keeps the current value. A negative, non-numeric or out-of-range
                // value is rethrown as a configuration error.
                var workNode = node["WaitBeforeConnect"];
                if (workNode != null)
                {
                    m_WaitBeforeConnect = uint.Parse(workNode.InnerXml);
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.XMLParse, ex,
                        "Device \"" + Name + "\"");
            }

            // Only ever sets the flag, never clears it, so an earlier detected change is kept.
            if (comApi != null && !ConfigurationHasChanged && m_WaitBeforeConnect != comApi.m_WaitBeforeConnect)
            {
                ConfigurationHasChanged = true;
            }
        }

        /// <summary>
        /// This device will be connected to the System.
        /// </summary>
        /// <returns>True if device was connected successfully, otherwise False.</returns>
        public override bool Connect()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Connect " + Name + " - MTBRTCtrlLVDSCan29Device");
            }

            // On an LVDS port the bus number comes from the parent LVDS device once it is
            // connected.
            if (this.PortType == CZCom_PortType.CZCom_PortType_LVDS)
            {
                // workaround for testing without Master and LVDS port driver
                if (LVDSDevice != null)
                {
                    // A configuration change on the parent LVDS device stops this connect and
                    // marks this device changed too.
                    if (LVDSDevice.ConfigurationHasChanged)
                    {
                        ConfigurationHasChanged = true;
                        return false;
                    }
                    if (!LVDSDevice.IsConnected)
                    {
                        LVDSDevice.Connect();
                    }
                    // Checked again because the flag is read after the parent's Connect. A change
                    // reported then also aborts this connect.
                    if (LVDSDevice.ConfigurationHasChanged)
                    {
                        ConfigurationHasChanged = true;
                        return false;
                    }
                    if (LVDSDevice.IsConnected)
                    {
                        // -1 means no bus, so the previously selected bus is kept.
                        if (LVDSDevice.Can29BusSelect != -1)
                        {
                            m_BusSelect = LVDSDevice.Can29BusSelect;
                        }
                    }
                }
                if (m_BusSelect != -1)
                {
                    // The filter is set only when a bus is known. The simulated port mirrors the
                    // same bus and filter so simulated traffic matches.
                    this.CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_Can29 |
                                                CZCom_FormatFilter.CZCom_FormatFilter_BusSelect;
                    if (Simulated && (m_BusSelect != -1))
                    {
                        ((MTBRTSimCan29Device)SimulationDevice).SimPort.BusNumber = m_BusSelect;
                        ((MTBRTSimCan29Device)SimulationDevice).SimPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_Can29 |
                                                                CZCom_FormatFilter.CZCom_FormatFilter_BusSelect;
                    }
                }
            }
            else
            {
                // workaround for testing without Master and LVDS port driver
                if (LVDSDevice != null)
                {
                    if (LVDSDevice.ConfigurationHasChanged)
                    {
                        ConfigurationHasChanged = true;
                        return false;
                    }
                    if (!LVDSDevice.IsConnected)
                    {
                        LVDSDevice.Connect();
                    }
                    if (LVDSDevice.ConfigurationHasChanged)
                    {
                        ConfigurationHasChanged = true;
                        return false;
                    }
                }
                // Other port types never use a bus selection.
                m_BusSelect = -1; 
            }

            if (LVDSDevice != null)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("WaitBeforeConnect: " + m_WaitBeforeConnect + " - MTBRTCtrlLVDSCan29Device");
                }
                // Blocks the calling thread for the configured time.
                if (m_WaitBeforeConnect > 0)
                {
                    System.Threading.Thread.Sleep((int)m_WaitBeforeConnect);
                }
            }
            return base.Connect();
        }

        /// <summary>
        /// Initialize device from the hardware.
        /// </summary>
        /// <returns> True on success, otherwise false.</returns>
        public override bool InitFromHardware()
        {
            // A device whose configuration changed is not read from hardware.
            if (ConfigurationHasChanged)
            {
                return false;
            }

            // Sync-only access skips reading the hardware and counts as success.
            if ((Accessibility & MTBAccessibility.SyncOnly) != 0)
            {
                return true;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromHardware - MTBRTCtrlLVDSCan29Device");
            }

            return base.InitFromHardware();
        }

        #endregion

        #region private data

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
