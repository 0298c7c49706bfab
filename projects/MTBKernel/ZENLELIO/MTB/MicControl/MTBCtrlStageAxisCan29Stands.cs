/*
 * Adapts a CAN29 axis to the stands' stage controllers: it asks the controller once for a version
 * string, caches the detected controller kind and changes behaviour by that kind. Init fetches the
 * owning stage component, and every busy change and settled position is passed on to it, so Init
 * must run before InitFromHardware or any busy update. InitFromHardware detects the controller,
 * treats an unrecognised one as TANGO, starts stage monitoring if enabled and reads the
 * closed-loop state. ITK controllers turn off continual speed and acceleration and use the base
 * move mode and stop, while other controllers build their own mode bits and stop message.
 */
using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlStageAxisCan29Stands : MTBCtrlAxisCan29Stands, IMTBStageAxis, IMTBAxis, IMTBMove, IMTBContinual, IMTBComponent, IMTBBase, IMTBIdent, IMTBContinualSpeed
	{
	  protected MTBCtrlStage            m_Stage;
    protected enum ControllerType
    {
      Unknown =0,
      ITK     =1,
      TANGO   =2,
      MCU2008 =3
    };
    /// <summary>
    /// Cached result of GetControllerType; Unknown means not yet detected, so the hardware is
    /// queried again on the next call.
    /// </summary>
    protected ControllerType            m_ControllerType;
    protected ControllerType GetControllerType ()
    {
      // A reply that matches none of the known strings leaves the value Unknown, so the query
      // repeats on each later call.
      if (m_ControllerType == ControllerType.Unknown)
      {
        object Response;
        string ResponseStr;
        bool ok = m_Device.CanPort.SendReadCan29Msg ((short) m_CanID,0x10,24,2,09,"",out Response,m_Device.CanProcID);

        if (!ok)
        {
          return ControllerType.Unknown;
        }

        // get the controller type from the controller major version as ascii string
        try 
        {
          // Lowercasing makes the Contains checks below ignore case; a failed conversion reports
          // Unknown without caching it.
          ResponseStr = Convert.ToString (MTBTool.ByteArrayToString ((byte[])(Response))).ToLower();
        }
        catch
        {
          System.Diagnostics.Trace.WriteLine("GetControllerType() failed for " + Name);
          return ControllerType.Unknown;
        }
        
        // Checked in order, so a reply containing both "tango" and "mcu" counts as TANGO.
        if (ResponseStr.Contains("tango") == true)
          m_ControllerType = ControllerType.TANGO;
        else if (ResponseStr.Contains("_motv") == true)
          m_ControllerType = ControllerType.ITK;
        else if (ResponseStr.Contains("mcu") == true)
          m_ControllerType = ControllerType.MCU2008;
      }

      return m_ControllerType;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="device">device of the microscope</param>
    /// <param name="axisNum">the number of this axis in the device</param>
    public MTBCtrlStageAxisCan29Stands(MTBCtrlDevice device, int axisNum) : base (device)
    {
      // initialize with default values
      m_HasOnOff                    = false;
      m_OnOff                       = MTBOnOff.On;
      m_CalibrationModes            = MTBCalibrationModes.AtCurrentPosition | MTBCalibrationModes.AtNextIndex |
                                      MTBCalibrationModes.CalibratePotiInfo;
      m_CalibrationMode             = MTBCalibrationModes.NoCalibration;
      m_HasLoadWork                 = false;
      m_LoadWorkType                = MTBLoadWorkPosition.MTBRight;
      m_HasSWLimit                  = (MTBLimits.Lower | MTBLimits.Upper);
      m_UpperSWLimit                = 0;
      m_LowerSWLimit                = 0;
      m_IsOnSWLimit                 = MTBLimits.None;
      m_IsUpperSWLimitEnabled       = true;
      m_IsLowerSWLimitEnabled       = true;
      m_HasContinualAcceleration    = true;
      m_MeasurementOrigin           = 0;
      m_CoordinateDirection         = MTBDirection.Positive;
      m_InvertDirectionSimulated    = 1;
      m_ControllerType              = ControllerType.Unknown;
    }
    public override void Init()
    {
      base.Init();

      // get the stage component
      m_Stage = (MTBCtrlStage) m_Device.GetComponentCtrl("MTBStage");
    }
		public override bool InitFromHardware()
		{
      base.InitFromHardware();

      // read axis settings
      try
      {
        switch (GetControllerType())
        {
          // ITK controllers have no continual acceleration; their speed and acceleration calls are
          // also blocked further down.
          case ControllerType.ITK:        m_HasContinualAcceleration = false;
                                          break;
          // Storing TANGO here stops later detection attempts and sends GetPositionMoveMode and
          // StopCmd down the non-ITK paths.
          case ControllerType.Unknown:    m_ControllerType = ControllerType.TANGO;
                                          break;
        }
      }
		  catch(Exception Exp) 
      {	
        // Marks the configuration as changed before wrapping the failure in an MTBException for
        // the caller.
        ConfigurationHasChanged = true;
        throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.MTBApiError, Exp);
      }

      // start monitoring
      if (IsMonitoring == true)
        m_Stage.StartMonitoring("MainCtrl");

      // read on/off mode
      ClosedLoop = ReadClosedLoop();

      return true;
    }
    public override BusyState IsBusyState
    {
      get { return base.IsBusyState; }
      set
      {
        // When the axis becomes idle its own state is cleared before the stage is told; when it
        // becomes busy the stage is told first.
        if (value == BusyState.NotBusy)
        {
          base.IsBusyState = value;
          m_Stage.UpdateBusy(value);
        }
        else
        {
          m_Stage.UpdateBusy(value);
          base.IsBusyState = value;                     
        }
      }
    }
    public override void OnPositionSettled(int Position)
    {
      // update position
      OnPositionSettledRaw(Position);

      // The axis is briefly set to NotBusy so the stage sees it idle while settling, then the
      // earlier state is put back through the same setter.
      BusyState IsBusy = IsBusyState;
      // there is no busy
      // send settle to clients
      // restore busy
      IsBusyState = BusyState.NotBusy;
      m_Stage.UpdateSettled();
      IsBusyState = IsBusy;
    }
    protected override MTBOnOff ReadClosedLoop()
		{
      object result;
			byte[] data = new byte[]{(byte) m_CanID };                
      bool ok = m_Device.CanPort.SendReadCan29Msg((short) m_CanID,0x10,24,0x5F,0xA0,data,out result,m_Device.CanProcID);
       
			// A failed read reports Off; otherwise the second reply byte being non-zero means
			// closed loop.
			if (!ok)
			{
				return MTBOnOff.Off;
			}
			else
			{
				// return On if axis is closed loop
				if (((byte[]) result)[1] > 0)
					return MTBOnOff.On;
				else
					return MTBOnOff.Off;
			}
		}

    protected override byte GetPositionMoveMode(MTBCmdSetModes mode)
    {
      byte md = 0;

      // Until the controller kind is known, and for ITK, the base class mapping is used.
      if (m_ControllerType == ControllerType.ITK || m_ControllerType == ControllerType.Unknown)
        return base.GetPositionMoveMode(mode);

      // Only one scan kind is chosen, with dwell time first, then position filter, then timed; for
      // example DwellTimeScan with StartInThisPosition gives 1 | 4 = 5, and no flags give 0.
      if ((mode & MTBCmdSetModes.DwellTimeScan) == MTBCmdSetModes.DwellTimeScan)
        md = 1;
      else if((mode & MTBCmdSetModes.PosFilterScan) == MTBCmdSetModes.PosFilterScan)
        md = 2;
      else if((mode & MTBCmdSetModes.TimedScan) == MTBCmdSetModes.TimedScan)
        md = 3;

      if ((mode & MTBCmdSetModes.StartInThisPosition) == MTBCmdSetModes.StartInThisPosition)
        md |= 4 ;	
      if ((mode & MTBCmdSetModes.DirectionScan) == MTBCmdSetModes.DirectionScan)
        md |= 8 ;	

      return md;
    }

    public override int ReadContinualSpeed()
    {
      // ITK reports zero speed here, and SetContinualSpeedCmd returns false for it.
      if (m_ControllerType == ControllerType.ITK)
        return 0;
      
      return base.ReadContinualSpeed();
    }

    public override bool SetContinualSpeedCmd(int speed)
    {
      if (m_ControllerType == ControllerType.ITK)
        return false;

      return base.SetContinualSpeedCmd(speed);
    }

    public override int ReadContinualAcceleration()
    {
      if (m_ControllerType == ControllerType.ITK)
        return 0;
		
      return base.ReadContinualAcceleration();
    }

    public override bool SetContinualAccelerationCmd(int accel)
    {
      if (m_ControllerType == ControllerType.ITK)
        return false;

      return base.SetContinualAccelerationCmd(accel);
    }

    public override bool StopCmd()
    {
      if (m_ControllerType == ControllerType.ITK)
        return base.StopCmd();

      byte[] data;
			bool ok;

	  	// Non-ITK controllers stop with a message carrying the axis CAN ID and a zero byte.
	  	data = MTBTool.ConvertCan29Data (((byte)m_CanID), (byte) 0);
      ok = SendMessage (27, 0xA3, 0, data);

		  return ok;
    }
  }
}
