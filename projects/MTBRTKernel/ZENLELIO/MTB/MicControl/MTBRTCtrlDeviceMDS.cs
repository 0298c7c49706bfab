/*
 * Wraps a device that owns one MTBRTCtrlMDSController. InitFromXML creates the controller and
 * hands it the FilterChannels element. Asynchronous responses that the base class does not consume
 * are forwarded to that controller, and the InitComponentsFromHardware override passes hardware
 * initialization on to it. The controller field stays null until InitFromXML runs. Dispose
 * releases the controller before the base device.
 */
#region usings
using System.Diagnostics;
using System.Reflection;

using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
#endregion usings

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlDeviceMDS : MTBCtrlDeviceMDSBase, IMTBRTSlaveDevice
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private MTBRTCtrlMDSController m_Controller;

        public MTBRTCtrlDeviceMDS(MTBCtrlRoot root)
            : base(root)
        {
            m_DisposeOrder = 1;

        }

        public MTBRTCtrlMDSController Controller
        {
            get { return m_Controller; }
        }


        /// <summary>
        /// The base class gets first claim on each response. Anything it does not handle goes to
        /// the controller, and the method reports the response as handled in either case.
        /// </summary>
        protected override bool OnAsyncResponse(string dataStr)
        {
            if( base.OnAsyncResponse(dataStr) )
                return true;

            m_Controller.OnAsyncResponse(dataStr);
            return true;
        }

        public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null) return;

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlDeviceMDS");
            }

            base.InitFromXML(node, toCompare);
            m_Controller = new MTBRTCtrlMDSController(this);
            if (m_Controller == null)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
                        "Device \"" + this.Name + "\" : Component \"MDSController\" missing");
            }

            // The comparison object is cast to this type so that its controller can be the
            // reference for detecting channel changes. A toCompare of another type throws
            // InvalidCastException.
            MTBRTCtrlDeviceMDS toCompareElem = null;
            if( toCompare != null )
                toCompareElem = (MTBRTCtrlDeviceMDS)toCompare;

            // If the FilterChannels element is absent, the indexer yields null and
            // InitChannelsFromXML returns without creating any channels.
            XmlNode filterChannelsNode = node["FilterChannels"];
            m_Controller.InitChannelsFromXML(filterChannelsNode, toCompareElem != null ? toCompareElem.m_Controller : null);



        }
        public override bool InitFromHardware()
        {
            // A changed configuration blocks hardware initialization and reports failure. A device
            // flagged NoHardwareInit reports success without touching the hardware.
            if (ConfigurationHasChanged)
                return false;

            if ((this.m_Accessibility& MTBAccessibility.NoHardwareInit) != 0)
                return true;


            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromHardware - MTBRTCtrlDeviceMDS");
            }


            return base.InitFromHardware();

        }

        /// <summary>
        /// Passes hardware initialization on to the controller once InitFromXML has created it.
        /// </summary>
        protected override void InitComponentsFromHardware()
        {
            if (m_Controller != null)
                m_Controller.InitFromHardware();
        }

        public MTBRTCtrlContainerDevice ContainerDevice { get; set; }

        protected override void Dispose(bool disposing)
        {
            try
            {

                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose - MTBRTCtrlDeviceMDS");
                }

                if (m_Controller != null)
                    m_Controller.Dispose();
            }
            catch
            {
            }
            finally
            {
                // These run in finally, so the controller reference is dropped and the base device
                // disposed even when the controller's Dispose throws.
                m_Controller = null;
                base.Dispose(disposing);
            }
        }

    }
}
