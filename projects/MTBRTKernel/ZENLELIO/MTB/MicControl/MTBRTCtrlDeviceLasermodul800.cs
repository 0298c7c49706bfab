/*
 * Acts as the laser interface container device, forwarding identity and firmware queries to
 * Can29Device when present and to the base class otherwise. Hardware initialisation runs
 * Can29Device's own init and then defers to the base class. It fails early when that init fails or
 * when Can29Device reports a configuration change. FinishInitialization finishes the first laser
 * module in the full configuration before base finalisation, then finishes its runtime
 * configuration only if the base step succeeded. The module is cached on first lookup and
 * uninitialised in Dispose.
 */
using log4net;
using System.Reflection;
using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlDeviceLasermodul800 : MTBRTCtrlLVDSContainerDevice
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by CreateSimulationDevice; SimulationDevice returns null before that call.
        /// </summary>
        private MTBRTSimBase m_SimulationDevice;

        /// <summary>
        /// Cache for LaserModule; Dispose sees the module only if the property was read before.
        /// </summary>
        private MTBRTCtrlLaserModule m_LaserModule;

        public MTBRTCtrlDeviceLasermodul800(MTBCtrlRoot root) : base(root)
        {
            // Fallback identity values; the getters below bypass them whenever Can29Device is
            // present.
            m_ApplicationVersion = 1f;
            m_ApplicationName = "LaserInterface800";
            m_ApplicationNameDefine = "LaserInterface800";
            m_LaserModule = null;
        }

        /// <summary>
        /// Returns the first MTBRTCtrlLaserModule in the full configuration by index and caches it.
        /// A null result is not cached, so later reads scan again.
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
        /// Case trace: Can29Device unchanged but its init returns false gives false and leaves
        /// ConfigurationHasChanged alone. Can29Device changed before or after its init sets the
        /// flag and gives false. Otherwise, or with no Can29Device, the base result decides.
        /// </summary>
        protected override bool InitDeviceFromHardware()
        {
            if (Can29Device != null)
            {
                // Short-circuit evaluation means InitFromHardware runs only when Can29Device is
                // not already changed.
                if (!(Can29Device.ConfigurationHasChanged) && !(Can29Device.InitFromHardware()))
                {
                    return false;
                }
                if (Can29Device.ConfigurationHasChanged)
                {
                    ConfigurationHasChanged = true;
                    return false;
                }
            }
            return base.InitDeviceFromHardware();
        }

        public override bool FinishInitialization()
        {
            if (ConfigurationHasChanged)
            {
                // Removes Available and Simulated before any finalisation step; other
                // accessibility bits stay.
                m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
            }
            if (LaserModule != null)
            {
                // Its return value is ignored, and it runs before base finalisation whatever that
                // step later returns.
                LaserModule.FinishInitialization();
            }
            if (!base.FinishInitialization())
            {
                return false;
            }
            // Reached only when base finalisation succeeded.
            if (LaserModule != null)
            {
                LaserModule.FinishRuntimeConfiguration();
            }
            return true;
        }

        protected override void CreateSimulationDevice(XmlNode node)
        {
            // The node is not read; each call replaces the simulation device.
            m_SimulationDevice = new MTBRTSimBase();
        }

        public override IMTBSimDevice SimulationDevice
        {
            get { return m_SimulationDevice; }
        }

        /// <summary>
        /// This getter and every identity getter below ask Can29Device when present and the base
        /// class otherwise.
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

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // Adds nothing to the base behaviour.
            base.InitFromXML(node, toCompare);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Exceptions from logging or uninitialising are swallowed; the finally block
                // always clears the cache and disposes the base.
                if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlDeviceLasermodul800");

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
