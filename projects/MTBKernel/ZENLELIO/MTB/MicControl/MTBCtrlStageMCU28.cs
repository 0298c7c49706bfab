/*
 * Stage component for this controller; its constructor only sets m_IsCan29 to false.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlStageMCU28 : MTBCtrlStage
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="device">The MCU</param>
        public MTBCtrlStageMCU28(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
        }
    }
}
