/*
 * Servo axis for a pinhole diameter that reads two optional settings from its configuration XML.
 * When initialization finishes, it registers itself with a parent pinhole component and drives to
 * its maximum position. InitFromXML must run before FinishInitialization, because the parent id it
 * stores decides whether the device tree is searched at all.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBRTCtrlPinholeDiameterLSM800 : MTBRTCtrlStandAloneCalibratedServoLSM, IMTBRTPinholeAxis, IMTBRTLens
    {
        #region private member variables

        private string m_parentPinholeId;

        private double focalDistance;

        #endregion private member variables

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public MTBRTCtrlPinholeDiameterLSM800(MTBCtrlDevice device)
            : base(device)
        {
            m_parentPinholeId = null;
        }

        #endregion constructor

        #region public

        /// <summary>
        /// Initialize from an 'exp' file node.
        /// </summary>
        /// <param name="node">The XML node.</param>
        /// <param name="toCompare"></param>
        public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);

            string suffix = string.Empty;
            if (this.ID.Contains('_'))
            {
                // Keeps everything from the first underscore onward; for an ID "Pinhole_2" the
                // suffix is "_2", so a parent named "Pinhole" is looked up as "Pinhole_2".
                suffix = this.ID.Substring(this.ID.IndexOf('_'));
            }

            // We need the ParentPinhole id for 2nd Generation Pinhole configuration
            XmlNode parentPinholeNode = node["ParentPinhole"];
            if (parentPinholeNode != null)
            {
                this.m_parentPinholeId = parentPinholeNode.InnerText + suffix;
            }

            // We need the focal distance for 1st Generation Pinhole configuration
            XmlNode focalDistanceNode = node["FocalDistance"];
            if (focalDistanceNode != null)
            {
                // Parsed with the invariant culture so a dot is the decimal separator on any
                // locale; text that is not a number makes double.Parse throw.
                this.focalDistance = double.Parse(focalDistanceNode.InnerText, CultureInfo.InvariantCulture);
            }
        }

        /// <inheritdoc />
        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization())
            {
                return false;
            }

            if (this.m_parentPinholeId == null)
            {
                // Without a ParentPinhole node, both the parent search and the initial move below
                // are skipped.
                return true;
            }

            bool parentFound = false;
            int count = Device.GetRoot().GetDeviceCountFullConfig();
            // Searches every component of every device in the full configuration for the first ID
            // match; that component must be an MTBRTCtrlPinholeLSM800 for the cast to succeed.
            for (int i = 0; i < count; i++)
            {
                IMTBDevice device = Device.GetRoot().GetDeviceFullConfig(i);
                for (int j = 0; j < device.GetComponentCountFullConfig(); j++)
                {
                    IMTBComponent comp = device.GetComponentFullConfig(j);
                    if (comp.ID == this.m_parentPinholeId)
                    {
                        ((MTBRTCtrlPinholeLSM800)comp).SetPinholeDiameterControl(this);
                        parentFound = true;
                        break;
                    }
                }

                // Needed because the inner break leaves only the inner loop.
                if (parentFound)
                {
                    break;
                }
            }

            // Get initial position of Confocal pinhole.
            string posUnit = GetPositionUnit(0);
            double max = GetMaxPosition(posUnit);
            // The move to the maximum runs only when the configuration is unchanged, and it runs
            // even if no parent was found.
            if (!Device.ConfigurationHasChanged)
            {
                SetPosition(max, posUnit, MTBCmdSetModes.Hardware);
            }

            return true;
        }

        /// <summary>
        /// FocalDistance
        /// </summary>
        public double FocalDistance
        {
            get { return focalDistance; }
        }

        #endregion public
    }
} /* namespace ZENLELIO.MTB.MicControl */
