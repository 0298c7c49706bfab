namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Status bytes of the CAN11 stand ("Sb" requests). Only the key request byte is used; it is
    /// one of the bytes MTBCtrlCan11Device.DoMonitoring polls (0, 5, 6, 9, 11; 5 and 6 are motors).
    /// </summary>
    public static class MTBPLPBuffer
    {
        public enum eByte
        {
            RequestKeyState = 11
        }
    }
}
