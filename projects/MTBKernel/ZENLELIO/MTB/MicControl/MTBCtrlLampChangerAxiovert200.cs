using System;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// AV200 Lampenumschalter fuer Element String LampChanger
    /// </summary>
    public class MTBCtrlLampChangerAxiovert200 : MTBCtrlLampChangerAxioPlanVert 
    {

        /// <summary>
        /// AV200  Lampenumschalter fuer Element String LampChanger
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlLampChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
