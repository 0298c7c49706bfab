/*
 * A temperature sensor on the stand-alone servo base whose constructor turns on multiple-client
 * monitoring for the base's CAN29 component.
 */
using System.ComponentModel.Design;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl {
public class MTBCtrlObjectiveTemperatureSensor : MTBCtrlCan29StandAloneServo {
    // constructor
    public MTBCtrlObjectiveTemperatureSensor(MTBCtrlDevice device) : base(device) {
		m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
    }
} // class
} // namespace
