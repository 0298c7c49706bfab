/*
 * Provides the Axiovert 200 condenser contrast changer, inheriting all behavior from the
 * AxioPlanVert changer.
 */
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Kondensor-Kontrastverfahren (CondenserContrast)
    /// </summary>
    public class MTBCtrlCondenserContrastChangerAxiovert200 : MTBCtrlCondenserContrastChangerAxioPlanVert
    {
        /// <summary>
        /// Only forwards the owning device to the base constructor.
        /// </summary>
        public MTBCtrlCondenserContrastChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
