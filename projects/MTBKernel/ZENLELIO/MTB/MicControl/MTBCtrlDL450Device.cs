/*
 * Sets up a CAN29 device whose application name define is "AZO".
 */
using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDL450Device : MTBCtrlCan29Device
    {
        public MTBCtrlDL450Device(MTBCtrlRoot root) : base(root)
        {
            this.m_ApplicationNameDefine = "AZO";
        }

    }
 }
