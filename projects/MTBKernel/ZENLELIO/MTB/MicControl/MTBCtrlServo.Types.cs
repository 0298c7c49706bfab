/*
 * Declares delegate signatures and enums for monitoring callbacks, monitoring priority, load limit
 * positions and busy state.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public delegate void MTBMonitoringDelegate();
    public delegate void MTBStatusMonitoringDelegate(int byteNr, int bitNr, bool isSet, bool wasSet);

    public enum MTBMonitoringPriorities
    {
        High,
        Normal
    }
    public enum LoadPosition
    {
        NegativeLimit,
        PositiveLimit
    }

    /// <summary>
    /// Values combine bitwise; the coupled zoom ORs both servos' states, so Busy plus BusyForced
    /// gives 0x03.
    /// </summary>
    [Flags]
    public enum BusyState
    {
        NotBusy = 0x00,
        Busy = 0x01,
        BusyForced = 0x02
    }

    public delegate void ProcessIDTimeoutFunc();
}
