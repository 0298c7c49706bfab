using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
    ///<summary> class for  motorized stage.</summary>  
    public class MTBCtrlStageMiniMot : MTBCtrlStage
    {
        ///<summary>Constructor of the class.</summary>
        public MTBCtrlStageMiniMot(MTBCtrlDevice device)
            : base(device)
        {
            // This stage runs on a CAN port device that is not set up for CAN29.
            m_IsCan29 = false;
        }
    }
}
