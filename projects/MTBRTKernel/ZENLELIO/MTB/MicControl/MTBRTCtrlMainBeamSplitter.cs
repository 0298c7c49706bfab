namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Main beam splitter of a scan head: a changer of beam splitter positions.
    /// </summary>
    public class MTBRTCtrlMainBeamSplitter : MTBCtrlChanger
    {
        public MTBRTCtrlMainBeamSplitter(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
        }
    }
}
