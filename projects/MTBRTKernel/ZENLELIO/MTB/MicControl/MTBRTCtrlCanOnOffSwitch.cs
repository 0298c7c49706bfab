/*
 * Drives a laser on/off switch through a CAN29 stand-alone relais. InitFromXML records only the
 * relais' CanMtbId and never binds it. Nothing in this class assigns IoSwitch, so until it is set
 * every read reports Off and every write returns false. OnOff, ReadOnOff and SetOnOff all go
 * through IoSwitch, and Uninitialize unbinds it again.
 */
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Laser on/off switch driven by a stand-alone CAN29 relais (051), named by the CanMtbId
    /// attribute: relais position 2 is on, 1 is off.
    /// </summary>
    public class MTBRTCtrlCanOnOffSwitch : MTBRTCtrlOnOffSwitch
    {
        public MTBRTCtrlCanOnOffSwitch()
            : base()
        {
        }

        public string CanMtbId { get; private set; }

        public MTBRTCtrlCan29StandAloneRelais IoSwitch { get; set; }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);
            XmlAttribute attr = node.Attributes["CanMtbId"];
            // A missing attribute leaves CanMtbId null rather than empty.
            CanMtbId = (attr != null) ? attr.InnerText : null;
        }

        public override MTBOnOff OnOff
        {
            // This uses the relais' Position property, whereas ReadOnOff calls ReadPosition; any
            // position other than 2 counts as Off.
            get { return ((IoSwitch != null) && (IoSwitch.Position == 2)) ? MTBOnOff.On : MTBOnOff.Off; }
        }

        public override MTBOnOff ReadOnOff()
        {
            return ((IoSwitch != null) && (IoSwitch.ReadPosition() == 2)) ? MTBOnOff.On : MTBOnOff.Off;
        }

        public override bool SetOnOff(MTBOnOff onOff)
        {
            // Any value other than On, not only Off, drives the relais to the off position.
            return SetIoSwitchValue(onOff == MTBOnOff.On, MTBCmdSetModes.Synchronous);
        }

        public bool SetIoSwitchValue(bool value, MTBCmdSetModes mode)
        {
            // If no relais is bound, this returns false without calling SetPosition.
            return (IoSwitch != null) && IoSwitch.SetPosition((short)(value ? 2 : 1), mode);
        }

        public override void Uninitialize()
        {
            IoSwitch = null;
        }
    }
}
