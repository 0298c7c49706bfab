/*
 * Acts as a container device that forwards its identity and firmware queries to Can29Device when
 * one is attached and otherwise answers from the base class. Hardware initialisation succeeds only
 * through Can29Device. When Can29Device is missing or reports a configuration change, the device
 * flags itself as changed, and FinishInitialization then strips its Available and Simulated
 * accessibility before base finalisation runs. Once base finalisation succeeds, the first laser
 * module found in the full configuration finishes its runtime configuration. That module is looked
 * up lazily and cached, and Dispose uninitialises it before base disposal.
 */
using log4net;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlDeviceLSM800 : MTBRTCtrlLVDSContainerDevice, IMTBRTSystemIdentification
    {
        /// <summary>
        /// Logger named after this class; debug output is built only when the debug level is
        /// enabled.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created by CreateSimulationDevice and returned by SimulationDevice; it is null until
        /// that call.
        /// </summary>
        private MTBRTSimBase m_SimulationDevice;

        /// <summary>
        /// Cache filled by LaserModule. Dispose reads only this field, so a module never looked up
        /// through the property is not uninitialised here.
        /// </summary>
        private MTBRTCtrlLaserModule m_LaserModule;

        /// <summary>
        /// Fixed instrument name written into the general info XML.
        /// </summary>
        public string SystemName { get; } = "LSM 800";
        
        public MTBRTCtrlDeviceLSM800(MTBCtrlRoot root) : base(root)
        {
            m_ApplicationName = "LSM800";
            m_ApplicationNameDefine = "LSM800";
            m_LaserModule = null;
        }

        /// <summary>
        /// Scans the full-configuration components in index order and caches the first
        /// MTBRTCtrlLaserModule. When none exists the result is null, nothing is cached and the
        /// scan runs again on the next access.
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

        [ExcludeFromCodeCoverage]
        public string SystemSerialNumber => GetSerialNumber();

        /// <summary>
        /// Returns true only when Can29Device exists and still reports no configuration change
        /// after its own hardware initialisation. With no Can29Device the device is marked changed
        /// and false is returned. This method can set ConfigurationHasChanged but never clears it.
        /// </summary>
        protected override bool InitDeviceFromHardware()
        {
            if (Can29Device != null)
            {
                if (!(Can29Device.ConfigurationHasChanged))
                {
                    // Skipped when Can29Device is already changed. Its return value is ignored, so
                    // success is judged only by the flag checked next.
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
            // Clearing the two accessibility bits leaves every other bit untouched and happens
            // before base finalisation runs.
            if (ConfigurationHasChanged)
            {
                m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
            }
            if (!base.FinishInitialization())
            {
                return false;
            }
            // Reached only after base finalisation succeeded, so a failed base step leaves the
            // laser module's runtime configuration undone.
            if (LaserModule != null)
            {
                LaserModule.FinishRuntimeConfiguration();
            }
            return true;
        }

        public override string GetGeneralInfoXML()
        {
            // With serial 123 this yields <GeneralInfo InstrumentSerialNumber='123'
            // InstrumentName='LSM 800'/>.
            return $"<GeneralInfo InstrumentSerialNumber='{SystemSerialNumber}' InstrumentName='{SystemName}'/>";
        }

        /// <summary>
        /// The XML node is not read; each call replaces the simulation device with a new
        /// MTBRTSimBase.
        /// </summary>
        protected override void CreateSimulationDevice(XmlNode node)
        {
            m_SimulationDevice = new MTBRTSimBase();
        }

        public override IMTBSimDevice SimulationDevice
        {
            get { return m_SimulationDevice; }
        }

        /// <summary>
        /// This getter and every identity getter below follow one rule: Can29Device answers when
        /// present, the base class otherwise.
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

        /// <summary>
        /// Also backs SystemSerialNumber and through it the general info XML.
        /// </summary>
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
            // Exceptions from logging or uninitialising are swallowed, so the finally block always
            // clears the cache and calls base disposal.
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlDeviceLSM800");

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
