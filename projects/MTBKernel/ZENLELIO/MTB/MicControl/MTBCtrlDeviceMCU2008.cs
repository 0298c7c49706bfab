namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controller driver for the Lut/Mic 2008 module with CAN-2.9 interface.<br />
    /// This module provides motor- or piezo- driven stage/focus axes.<br />
    /// </summary>
    public class MTBCtrlDeviceMCU2008 : MTBCtrlCan29StageDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlDeviceMCU2008"/> class.
        /// </summary>
        /// <param name="root">The root.</param>
        public MTBCtrlDeviceMCU2008(MTBCtrlRoot root) : base(root)
        {
        }
    }
}
