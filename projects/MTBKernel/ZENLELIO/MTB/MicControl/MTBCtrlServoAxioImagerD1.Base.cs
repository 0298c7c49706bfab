/*
 * A CAN29 servo that builds the shared AxioImagerD1 component with 0xA2. After the base XML
 * parsing, it registers a simulation component from its CanID, motorization and four AD values.
 */
using System.Reflection;
using System.Xml;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlServoAxioImagerD1 : MTBCtrlCan29Servo
    {		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private MTBCtrlComponentAxioImagerD1 m_BaseAxioImagerD1Component;
        public MTBCtrlServoAxioImagerD1(MTBCtrlDevice device):base(device)
        {
			m_BaseAxioImagerD1Component = new MTBCtrlComponentAxioImagerD1(this, 0xA2);
        }
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");
			base.InitFromXML(node, toCompare);
			try
			{
				//Simulation
				InitSimulationComponent(node, new object[] { m_Device.SimulationDevice, CanID.ToString(), ((int)m_Motorization).ToString(), (short)m_MinPositionADValue, (short)m_MaxPositionADValue, (short)m_TypADDeviation, (short)m_MaxADDeviation});
			}
			catch (System.Exception ex)
			{
				// Any failure during simulation setup is rethrown as a config-file error that
				// names this servo.
				throw new MTBException(MTBResource.Instance.GetResString(MTBResourceErrors.ERR_CONFIGFILE_KEY), MTBResourceErrors.ERR_CONFIGFILE, ex, new object[] { "ServoAxioImagerD1 \"" + Name + "\"" });				
			}

        }
    }
}
