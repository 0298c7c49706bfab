using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>Constants of the MDS devices.</summary>
    internal static class MTBCtrlConstants
    {
        public const MTBExceptionCode EXCEPTION_CONFIG = MTBExceptionCode.ErrConfigFile;
    }
}
