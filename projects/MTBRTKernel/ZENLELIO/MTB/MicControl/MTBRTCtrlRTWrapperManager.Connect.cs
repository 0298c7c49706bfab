/*
 * Opens and closes the manager's link to the RT system, both under lockObj, so the two cannot
 * interleave and a repeated call returns true without acting. Connecting picks the link type from
 * the interface type and attaches the marker and temperature emergency handlers. It runs the
 * detection callbacks only after IsConnectedToRtSystem is set. Disconnecting detaches the same
 * handlers before it closes the link.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public partial class MTBRTCtrlRTWrapperManager
    {
        internal bool ConnectToRtSystem()
        {
            lock (lockObj)
            {
                if (IsConnectedToRtSystem)
                    return true;

                // the high speed MicoIF talks over the XRM link, every other interface board over LVDS
                RtInterfaceType linkType = RtInterfaceType.MicoIfHs == usedInterfaceType ? RtInterfaceType.XRM : RtInterfaceType.LVDS;
                // If useResync was never set, it counts as true. A failed connect returns with the
                // flag still false and no handlers attached.
                if (!rtsConnection.ConnectToRtSystem(linkType, useResync ?? true))
                    return false;

                RTWrapper.OnMarkerReceived += RTWrapper_OnMarkerReceived;
                RTWrapper.OnMicoIfHsTemperatureEmergency += RTWrapper_OnMicoIfHsTemperatureEmergency;
                IsConnectedToRtSystem = true;

                // the devices resolve their LVDS configuration against the boards found
                OnInterfaceBoardDetectionDone();
                OnDeviceDetectionDone();
                return true;
            }
        }

        internal bool DisconnectFromRtSystem()
        {
            lock (lockObj)
            {
                if (!IsConnectedToRtSystem)
                    return true;

                RTWrapper.OnMarkerReceived -= RTWrapper_OnMarkerReceived;
                RTWrapper.OnMicoIfHsTemperatureEmergency -= RTWrapper_OnMicoIfHsTemperatureEmergency;
                IsConnectedToRtSystem = false;
                // The flag is already false here, whatever the link's own disconnect returns.
                return rtsConnection.DisconnectFromRtSystem();
            }
        }
    }
}
