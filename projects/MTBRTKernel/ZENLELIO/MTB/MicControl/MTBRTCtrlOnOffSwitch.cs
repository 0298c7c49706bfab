using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Base for laser on/off switches; subclasses talk to hardware and keep OnOff in step with
    /// SetOnOff and ReadOnOff.
    /// </summary>
    public abstract class MTBRTCtrlOnOffSwitch : MTBCtrlBase
    {
        public MTBRTCtrlOnOffSwitch() : base()
        { }

        public abstract MTBOnOff OnOff        { get; }

        public abstract bool     SetOnOff     (MTBOnOff onOff);
        public abstract MTBOnOff ReadOnOff    ();
        public abstract void     Uninitialize ();
    }
}
