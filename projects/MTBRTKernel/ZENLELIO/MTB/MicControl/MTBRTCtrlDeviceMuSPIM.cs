/*
 * Acts as a container device whose identity and firmware queries go to Can29Device when attached
 * and to the base class otherwise. Hardware initialisation succeeds only when Can29Device exists
 * and reports no configuration change after its own init; any other case flags the configuration
 * as changed. FinishInitialization then withdraws Available and Simulated accessibility for a
 * changed configuration and runs base finalisation. If that succeeds, it finishes runtime
 * configuration of the first laser module in the full configuration. The module is found lazily,
 * cached, and uninitialised in Dispose.
 */
using log4net;
using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlDeviceMuSPIM : MTBRTCtrlLVDSContainerDevice
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created by CreateSimulationDevice; null until then.
        /// </summary>
        private MTBRTSimBase m_SimulationDevice;

        /// <summary>
        /// Filled only through LaserModule. Dispose uninitialises the module only if the property
        /// was read earlier.
        /// </summary>
        private MTBRTCtrlLaserModule m_LaserModule;

        public MTBRTCtrlDeviceMuSPIM(MTBCtrlRoot root) : base(root)
        {
            // Fallback names used by the identity getters when no Can29Device is attached.
            m_ApplicationName = "LSM800";
            m_ApplicationNameDefine = "LSM800";
            m_LaserModule = null;
        }

        /// <summary>
        /// Caches the first MTBRTCtrlLaserModule among full-configuration components. When none is
        /// found, null is returned and the next read scans again.
        /// </summary>
        public MTBRTCtrlLaserModule LaserModule
        {
            get
            {
                if (m_LaserModule == null)
                {
                    for (int i = 0; i < GetComponentCountFullConfig(); i++)
                    {
                        MTBCtrlComponent component = (MTBCtrlComponent)GetComponentFullConfig(i);
                        if (component is MTBRTCtrlLaserModule)
                        {
                            m_LaserModule = (MTBRTCtrlLaserModule)component;
                            break;
                        }
                    }
                }
                return m_LaserModule;
            }
        }

        /// <summary>
        /// True only if Can29Device exists and has no configuration change after its init; a
        /// missing Can29Device counts as changed. The flag is only ever set here, never reset.
        /// </summary>
        protected override bool InitDeviceFromHardware()
        {
            if (Can29Device != null)
            {
                if (!(Can29Device.ConfigurationHasChanged))
                {
                    // Runs only for an unchanged Can29Device. Its return value is ignored; the
                    // flag check below decides.
                    Can29Device.InitFromHardware();
                }
                // if the CAN 29 device has configuration changes -> exit here
                if (Can29Device.ConfigurationHasChanged)
                {
                    ConfigurationHasChanged = true;
                }
            }
            else
            {
                ConfigurationHasChanged = true;
            }
            return !ConfigurationHasChanged;
        }

        public override bool FinishInitialization()
        {
            if (ConfigurationHasChanged)
            {
                // Only the Available and Simulated bits are cleared, before base finalisation sees
                // the accessibility.
                m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
            }
            if (!base.FinishInitialization())
            {
                return false;
            }
            if (LaserModule != null)
            {
                // Reached only after base finalisation succeeded.
                LaserModule.FinishRuntimeConfiguration();
            }
            return true;
        }

        protected override void CreateSimulationDevice(XmlNode node)
        {
            // The node is ignored; each call creates a fresh MTBRTSimBase.
            m_SimulationDevice = new MTBRTSimBase();
        }

        public override IMTBSimDevice SimulationDevice
        {
            get { return m_SimulationDevice; }
        }

        /// <summary>
        /// This getter and every identity getter below prefer Can29Device and fall back to the base
        /// class.
        /// </summary>
        public override string GetApplicationName()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetApplicationName();
            }
            else
            {
                return base.GetApplicationName();
            }
        }

        public override string GetApplicationVersion()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetApplicationVersion();
            }
            else
            {
                return base.GetApplicationVersion();
            }
        }

        public override string GetApplicationDate()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetApplicationDate();
            }
            else
            {
                return base.GetApplicationDate();
            }
        }

        public override string GetBIOSName()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetBIOSName();
            }
            else
            {
                return base.GetBIOSName();
            }
        }

        public override string GetBIOSVersion()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetBIOSVersion();
            }
            else
            {
                return base.GetBIOSVersion();
            }
        }

        public override string GetBIOSDate()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetBIOSDate();
            }
            else
            {
                return base.GetBIOSDate();
            }
        }

        public override string GetCPUType(bool subBus)
        {
            if (Can29Device != null)
            {
                return Can29Device.GetCPUType(subBus);
            }
            else
            {
                return base.GetCPUType(subBus);
            }
        }

        public override string GetSerialNumber()
        {
            if (Can29Device != null)
            {
                return Can29Device.GetSerialNumber();
            }
            else
            {
                return base.GetSerialNumber();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Exceptions from logging or uninitialising are swallowed, so the cache is always
            // cleared and base disposal always runs.
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlDeviceMuSPIM");

                if (m_LaserModule != null)
                {
                    m_LaserModule.Uninitialize();
                }
            }
            catch
            { }
            finally
            {
                m_LaserModule = null;
                base.Dispose(disposing);
            }
        }
    }
}
