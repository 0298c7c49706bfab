// Delegates of the contract ZENLELIO.MTB.Api: the events of the real-time components.
// Parameters follow the raise sites (AsyncHelper.FireAndForget arguments).
using System;
using System.Collections;

namespace ZENLELIO.MTB.Api
{
	public delegate void MarkerReceivedHandler(int markerID, double markerTime);
	public delegate void MTBRTCanTaskNotificationHandler(int taskIdx, MTBRTCanTaskNotification notification, string[] datas);
	public delegate void MTBRTHealthStatusLoggingEventHandler(string healthStatusXml);
	public delegate void MTBRTIoPortValueChangedHandler(object newValue, object timeStamp);
	public delegate void MTBRTLaserModuleRealtimeModeStartedHandler();
	public delegate void MTBRTLaserModuleRealtimeModeStoppedHandler();
	public delegate void MTBRTLaserOnOffChangedHandler(MTBOnOff onOff);
	public delegate void MTBRTLaserWarmingUpChangedHandler(bool isWarmingUp);
	public delegate void MTBRTMonitorDiodeTransimpedanzChangedHandler(int value);
}
