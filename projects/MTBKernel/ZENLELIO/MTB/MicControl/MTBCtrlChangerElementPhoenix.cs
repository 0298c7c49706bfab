using System.Collections;
namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Changer element for this stand. It adds no state or behaviour of its own; both constructors
    /// only forward to the shared stand-family base, so position handling and descriptor lookup
    /// follow the base class rules unchanged.
    /// </summary>
    public class MTBCtrlChangerElementPhoenix:MTBCtrlChangerElementCan29Stands
    {

#region Constructors
        //--------------------------------------------------------------
        /// <summary>
        /// Standard constructor for changer.
        /// </summary>
        /// <param name="changer">Reference to the changer itself.</param>
        /// <param name="position">Position of this changer element.</param>
        public MTBCtrlChangerElementPhoenix(MTBCtrlChanger changer,int position):
            base(changer,position)
        {
            
        }
        //--------------------------------------------------------------
        /// <summary>
        /// constructor for changer.
        /// </summary>
        /// <param name="changer">Reference to the changer itself.</param>
        /// <param name="position">Position of this changer element.</param>
        /// <param name="descriptors">Collection of all descriptor references (like HX TL).</param>
        public MTBCtrlChangerElementPhoenix(MTBCtrlChanger changer, int position, Hashtable descriptors)
            : base(changer, position,descriptors)
        {
        }
#endregion
    }
}
