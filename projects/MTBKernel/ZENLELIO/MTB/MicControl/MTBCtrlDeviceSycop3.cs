/*
 * Sets up a CAN29 device with application name define "WGA". After the base XML load, it always
 * sets the BIOS node address to CANNODE_BIOS, replacing any value the base set.
 */
using System.Xml;
using ZENLELIO.MTB.Api;
using BelbeNia;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceSycop3 : MTBCtrlCan29Device
    {
        public MTBCtrlDeviceSycop3(MTBCtrlRoot root) : base(root)
        {
            this.m_ApplicationNameDefine = "WGA";
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);
            m_CanBIOSNodeAddress = (short)MTBCtrlCan29NodeAdress.CANNODE_BIOS;
        }
    }
}
