using ZENLELIO.MTB.Api;
using System.IO.Ports;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Stage axis for this stand. The constructor only passes the owning device and axis number to
    /// the shared stand-family base, which supplies all axis behaviour.
    /// </summary>
    public class MTBCtrlStageAxisPhoenix:MTBCtrlStageAxisCan29Stands
    {
        /// <summary>
        /// Constructor for MTBCtrlStageAxisPhoenix.
        /// </summary>
        /// <param name="device">Device that owns this stage axis.</param>
        /// <param name="axisNum">Number of this stage axis.</param>
        public MTBCtrlStageAxisPhoenix(MTBCtrlDevice device, int axisNum)
            : base(device, axisNum)
        {            
        }

    }
}
