/*
 * Provides the MDS device that owns a controller component and routes asynchronous device messages
 * to it. Init resolves the component configured as "MTBMDSController" before base initialization,
 * and throws a configuration MTBException if it is absent. Laser lines later read the controller's
 * sync object through Controller. Responses the base class does not claim go to the controller,
 * and Dispose drops the reference.
 */
using System.Xml.XPath;
using ZENLELIO.MTB.Api;
using System.Reflection;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBCtrlDeviceMDS : MTBCtrlDeviceMDSBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private MTBCtrlMDSController m_Controller;

        public MTBCtrlDeviceMDS(MTBCtrlRoot root)
            : base(root)
        {
        }
        public MTBCtrlMDSController Controller
        {
            get
            {
                return m_Controller;
            }
        }
		protected override bool OnAsyncResponse(string dataStr)
        {
            if (base.OnAsyncResponse(dataStr))
                return true;

            // Reached only when the base class did not handle the message, and the message then
            // also counts as handled.
            m_Controller.OnAsyncResponse(dataStr);
            return true;
        }
        public override void Init()
        {
            if (log.IsDebugEnabled) log.Debug("Init");

            m_Controller = (MTBCtrlMDSController)GetComponentFullConfig("MTBMDSController");
            if (m_Controller == null)
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBCtrlConstants.EXCEPTION_CONFIG, "Device \"" + Name + "\" : Component \"MDSController\" missing");

            base.Init();
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose");
            }
            catch { }
            finally
            {
                m_Controller = null;
                
                base.Dispose(disposing);
            }
        }
    }
}
