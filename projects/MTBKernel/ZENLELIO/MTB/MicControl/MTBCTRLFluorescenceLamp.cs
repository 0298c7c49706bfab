using System;
using System.Collections;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	#region  Class documentation

	/// <summary>
	/// MTBCTRLFluorescenceLamp is the implementation of interface IMTBFluorescenceLamp for a fluorescence lamp device
	/// </summary>
	/// <remarks>
	/// MTBCTRLFluorescenceLamp is normally subclassed for every fluorescence lamp device
	/// </remarks>

	#endregion

	public class MTBCtrlFluorescenceLamp : MTBCtrlContinual, IMTBFluorescenceLamp
	{			
		#region  fields

		/// <summary>
		/// LevelCount
		/// </summary>
		protected int m_LevelCount;
		/// <summary>
		/// actual level
		/// </summary>
		protected int m_ActualLevel;
		/// <summary>
		/// level positions
		/// </summary>
		protected int[]  m_LevelPositions;
		/// <summary>
		/// warming up flag
		/// </summary>
		protected bool m_IsWarmingUp;

		#endregion

		#region  construction and destruction

		/// <summary>
		/// Constructor for MTBCTRLFluorescenceLamp
		/// </summary>
		/// <param name="device">Device that contains this fluorescence</param>
		public MTBCtrlFluorescenceLamp(MTBCtrlDevice device) : base(device)
		{
			// set the number of available levels
			this.m_LevelCount               = 2;
			// Levels are 1-based. The valid range is 1..m_LevelCount, which here is 1..2.
			this.m_ActualLevel              = 1;

			// initialize level positons 
			this.m_LevelPositions           = new int[this.m_LevelCount];

			// Starting as true makes the first IsWarmingUp call, when not monitoring, read the
			// real state from the hardware.
			this.m_IsWarmingUp              = true;

			// Async is the completion mode registered for the level command.
			this.m_AvailableCmdSetModes["SETLEVEL"]          = MTBCmdSetModes.Async;
			// Async is also the completion mode registered for the level position command.
			this.m_AvailableCmdSetModes["SETLEVELPOSITION"]  = MTBCmdSetModes.Async;

		}

		#endregion

		#region  hardware commands

		/// <remarks>
		/// SetLevelCmd is called by the public method SetLevel and implement 
		/// the set level position.
		/// <para>
		/// If the argument mode specifies MTBCmdSetModes.Async or MTBCmdSetModes.AsyncConfirmed
		/// SetLevelCmd() must return immediately. 
		/// </para> 
		/// <para>
		/// If mode specifies MTBCmdSetModes.Synchronous or MTBCmdSetModes.AsyncConfirmed SetLevelCmd() 
		/// has to wait until the fluorescence or illumination shutter has been actually set
		/// or the commans has been timed out. 
		/// </para> 
		/// 
		/// <para>
		/// If SetLevelCmd succeeded it normally returns <c>true</c>. If the 
		/// command fails it returns <c>false</c>. 
		/// </para> 
		/// </remarks>
		/// <param name="level">new level</param>
		/// <param name="mode"> command completion type </param>
		/// <param name="timeout"> timeout in [ms] for sync method</param>
		/// <returns> 
		/// true:    command sent to hardware successfully<br></br>
		/// false:  command failed 
		/// </returns>
		protected virtual bool SetLevelCmd(int level, MTBCmdSetModes mode, int timeout)
		{
			// Rejects a level outside 1..m_LevelCount with false instead of throwing. Overrides
			// that skip this check must validate the level themselves.
			if ((level < 1) || (level > this.m_LevelCount)) return(false);
			
			return(true);
		}

		/// <remarks>
		/// ReadLevel is called by the public method GetLevel and implements the read command
		/// for the actual fluorescence level.
		/// </remarks>
		/// <returns>actual fluorescence level</returns>
		protected virtual int ReadLevel()
		{
			// normally overridden  
			return(0);
		}

		/// <remarks>
		/// SetLevelPositionCmd is called by the public methods SetLevelPosition to set
		/// the positon of a level (filter).
		/// <para>
		/// If the argument mode specifies MTBCmdSetModes.Async, SetLevelPositionCmd must return 
		/// immediately. 
		/// </para> 
		/// <para>
		/// If mode specifies MTBCmdSetModes.Synchronous SetLevelPositionCmd() has to wait until 
		/// the sub device of the parent fluorescence or illumination shutter 
		/// has been actually positioned or the commans has been timed out. 
		/// </para> 
		/// 
		/// <para>
		/// If SetLevelPositionCmd succeeded it normally returns <c>true</c>. 
		/// If the command fails it returns <c>false</c>. 
		/// </para> 
		/// </remarks>
		/// <param name="position">new position in hardware unit (AD bits)</param>
		/// <param name="level">fluorescence level</param>
		/// <param name="mode"> command completion type </param>
		/// <param name="timeout"> timeout in [ms] for sync method</param>
		/// <returns> 
		/// true:    command sent to hardware successfully<br></br>
		/// false:  command failed 
		/// </returns>
		protected virtual bool SetLevelPositionCmd(int position, int level, MTBCmdSetModes mode, int timeout)
		{
			// Same 1-based range rule as SetLevelCmd. An out-of-range level returns false.
			if ( (level < 1) || (level > this.m_LevelCount)) return(false);
			
			return(true);
		}

		/// <remarks>
		/// ReadLevelPosition is called by the public method GetLevelPosition and      
		/// implements the read command for the actual fluorescence level position.
		/// </remarks>
		/// <returns>Actual fluorescence level position</returns>
		protected virtual int ReadLevelPosition(int level)
		{
			// An out-of-range level yields -1 rather than an exception. The public callers have
			// already validated the level.
			if ( (level < 1) || (level > this.m_LevelCount)) return(-1);
			
			// normally overridden  
			return (0);
		}

		/// <summary>
		/// ReadLampHours is called by the public method GetLampHours
		/// and implements the read command for the lamp hours.
		/// A lamp hours value of no significance must return a negative number.
		/// </summary>
		/// <returns>lamp hours</returns>
		protected virtual int ReadLampHours()
		{
			// normally overridden 
			return(0);
		}

		/// <summary>
		/// ReadWarmingUp is called by the public method IsWarmingUp
		/// and implements the read command for the warming up flag.
		/// </summary>
		/// <returns>Warming up flag</returns>
		protected virtual bool ReadWarmingUp()
		{
			// normally overridden 
			return(false);
		}
		#endregion

		
		#region event handling

		/// <summary>
		/// Call this method to flag a fluorescence level change. 
		/// </summary>
		/// <param name="level"> new level</param>
		public void OnFluorescenceLampLevelChanged(int level)
		{ 
			// Only a real change is announced. GetLevel calls this before it stores the new value
			// in m_ActualLevel, so the comparison is against the previous level. If the store were
			// moved ahead of this call, no level event would ever fire.
			if (level == this.m_ActualLevel) return;

			if (MTBLevelChangedEvent != null)
			{
				// GetInvocationList returns a snapshot array. Removing a handler inside the loop
				// therefore does not disturb the iteration.
				foreach ( MTBFluorescenceLampLevelChangedHandler d in MTBLevelChangedEvent.GetInvocationList())
				{ 
					// Only a failure to dispatch is caught here. Handlers run asynchronously, so
					// an exception thrown inside a handler does not come back to this loop.
					try
					{
						// invoke handler asynchronously
						AsyncHelper.FireAndForget(this.m_UniqueName, d, new object[] {level} );
					}
					catch (Exception ex)
					{
						// Remove dead sink
						MTBLevelChangedEvent -= d;
						// The handler has already been removed, so the event passed here may be
						// null if it was the last subscriber.
						AsyncHelper.TraceEventException(ex, MTBLevelChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// Call this method to flag a level position change. 
		/// </summary>
		/// <param name="position"> new level position in AD bits</param>
		/// <param name="level"> fluorescence level</param>
		public void OnFluorescenceLampLevelPositionChanged(int position, int level)
		{ 
			if ( (level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");
			// The range check above has to come first, because the level is used as the zero-based
			// index level-1. Levels 1 and 2 map to slots 0 and 1. As with the level event,
			// GetLevelPosition stores the new position only after this call, so the comparison
			// sees the old value.
			if (position == this.m_LevelPositions[level -1]) return;
			// The scaled positions are built before the listener check, so they are computed even
			// when nobody is subscribed. Every listener gets the same Hashtable instance.
			Hashtable ht = base.GetScaledPositions(position);

			if (MTBLevelPositionChangedEvent != null)
			{
				// Snapshot of the subscribers, so the removal in the catch block below is safe
				// during the loop.
				foreach ( MTBFluorescenceLampLevelPositionChangedHandler d in MTBLevelPositionChangedEvent.GetInvocationList())
				{ 
					try
					{
						// invoke handler asynchronously
						AsyncHelper.FireAndForget(this.m_UniqueName, d, new object[] {ht, level} );
					}
					catch (Exception ex)
					{
						// Remove dead sink
						MTBLevelPositionChangedEvent -= d;
						// May receive null once the last position listener has been removed.
						AsyncHelper.TraceEventException(ex, MTBLevelPositionChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// Call this method to flag a warming up state change. 
		/// </summary>
		/// <param name="isWarmingUp"> warming up state</param>
		public void OnFluorescenceLampWarmingUpChanged(bool isWarmingUp)
		{ 
			// Compared against the stored flag before IsWarmingUp overwrites it, so only
			// transitions are announced.
			if (isWarmingUp == this.m_IsWarmingUp) return;

			if (MTBWarmingUpChangedEvent != null)
			{
				// Snapshot of the subscribers, as for the other two events.
				foreach ( MTBFluorescenceLampWarmingUpChangedHandler d in MTBWarmingUpChangedEvent.GetInvocationList())
				{ 
					try
					{
						// invoke handler asynchronously
						AsyncHelper.FireAndForget(this.m_UniqueName, d, new object[] {isWarmingUp} );
					}
					catch (Exception ex)
					{
						// Remove dead sink
						MTBWarmingUpChangedEvent -= d;
						// May receive null once the last warming-up listener has been removed.
						AsyncHelper.TraceEventException(ex, MTBWarmingUpChangedEvent);
					}
				}
			}
		}

		#endregion
		
		#region  IMTBFluorescenceLamp implementation

		#region     IMTBFluorescenceLamp methods

		/// <summary>
		/// Gets the number of illumination shutter levels supported
		/// </summary>
		/// <returns>number of levels</returns>
		public int GetLevelCount()
		{
			// Fixed at construction. It sizes m_LevelPositions, so changing it afterwards would
			// break the level-1 indexing.
			return(this.m_LevelCount);
		}

		#region SetLevelPosition

		/// <summary>
		/// Sets the position of an fluorescence level in hardware dependend units.
		/// </summary>
		/// <param name="clientID">
		///     ID of client that locked the device. 
		/// </param>
		/// <param name="position">position of level in hardware unit (AD bits)</param>
		/// <param name="unit">unit of position</param>
		/// <param name="level">level</param> 
		/// <param name="mode"> command completion type </param>
		/// <returns>
		/// true: position set successfully<br></br>
		/// false: position set failed
		/// </returns>
		/// <remarks>
		/// SetLevelPosition sets the position of a level.
		/// </remarks>
		public bool SetLevelPosition(string clientID, double position, string unit, int level, MTBCmdSetModes mode)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked for other MTB client
			if (!this.IsLockedForOtherClient(clientID))
			{
				// scale user unit to AD unit
				int adValue = this.GetPositionADValue(position, unit, mode);
				// No timeout was supplied, so -1 is handed to the command. Its meaning is up to
				// SetLevelPositionCmd, and the position is converted to AD units before the call.
				return(this.SetLevelPositionCmd(adValue, level, mode, -1));
			}
			else
			{
				// MTB device is locked for other MTB client
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBResource.errWRONGCLIENTID);
			}
		}

		/// <summary>
		/// Sets the position of an fluorescence level in hardware dependend units.
		/// </summary>
		/// <param name="clientID">
		///     ID of client that locked the device. 
		/// </param>
		/// <param name="position">position of level in hardware unit (AD bits)</param>
		/// <param name="unit">unit of position</param>
		/// <param name="level">level</param> 
		/// <param name="mode"> command completion type </param>
		/// <param name="timeout"> timeout for sync command in [ms] (default: 500ms) </param>
		/// <returns>
		/// true: position set successfully<br></br>
		/// false: position set failed
		/// </returns>
		/// <remarks>
		/// SetLevelPosition sets the position of a level.
		/// </remarks>
		public bool SetLevelPosition(string clientID, double position, string unit, int level, MTBCmdSetModes mode, int timeout)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked for other MTB client
			if (!this.IsLockedForOtherClient(clientID))
			{
				// scale user unit to AD unit
				int adValue = this.GetPositionADValue(position, unit, mode);
				// The caller's timeout is forwarded unchanged to the command.
				return(this.SetLevelPositionCmd(adValue, level, mode, timeout));
			}
			else
			{
				// MTB device is locked for other MTB client
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBResource.errWRONGCLIENTID);
			}
		}

		/// <summary>
		/// Sets the position of an fluorescence level in hardware dependend units.
		/// </summary>
		/// <param name="position">position of level in hardware unit (AD bits)</param>
		/// <param name="unit">unit of position</param>
		/// <param name="level">level</param> 
		/// <param name="mode"> command completion type </param>
		/// <returns>
		/// true: position set successfully<br></br>
		/// false: position set failed
		/// </returns>
		/// <remarks>
		/// SetLevelPosition sets the position of a level.
		/// </remarks>
		public bool SetLevelPosition(double position, string unit, int level, MTBCmdSetModes mode)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked
			if (!this.IsLocked)
			{
				// scale user unit to AD unit
				int adValue = this.GetPositionADValue(position, unit, mode);
				// Overload without a client ID: it is rejected whenever the device is locked by
				// anyone, not only by another client. -1 marks a missing timeout.
				return(this.SetLevelPositionCmd(adValue, level, mode, -1));
			}
			else
			{
				// MTB device is locked
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBResource.errLOCKED);
			}
		}

		/// <summary>
		/// Sets the position of an fluorescence level in hardware dependend units.
		/// </summary>
		/// <param name="position">position of level in hardware unit (AD bits)</param>
		/// <param name="unit">unit of position</param>
		/// <param name="level">level</param> 
		/// <param name="mode"> command completion type </param>
		/// <param name="timeout"> timeout for sync command in [ms] (default: 500ms) </param>
		/// <returns>
		/// true: position set successfully<br></br>
		/// false: position set failed
		/// </returns>
		/// <remarks>
		/// SetLevelPosition sets the position of a level.
		/// </remarks>
		public bool SetLevelPosition(double position, string unit, int level, MTBCmdSetModes mode, int timeout)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked
			if (!this.IsLocked)
			{
				// scale user unit to AD unit
				int adValue = this.GetPositionADValue(position, unit, mode);
				// Overload without a client ID, so any lock rejects the call. The caller's timeout
				// is forwarded.
				return(this.SetLevelPositionCmd(adValue, level, mode, timeout));
			}
			else
			{
				// MTB device is locked
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBResource.errLOCKED);
			}
		}


		#endregion    

		#region GetLevelPosition

		/// <summary>
		/// Gets the position of an fluorescence level in hardware dependend units.
		/// </summary>
		/// <param name="unit">unit of position</param>
		/// <param name="level">level</param>
		/// <returns>position of level</returns>
		/// <remarks>
		/// GetLevelPosition gives the actual level position back.
		/// </remarks>
		public double GetLevelPosition(string unit, int level)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument if it is inside the available level range
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// While monitoring, no hardware read happens and the cached position is scaled as is.
			// Otherwise the value is read, announced, then cached, and that order is what the
			// change check relies on.
			if (!this.IsMonitoring)
			{
				// get actual position
				int actPosition = this.ReadLevelPosition(level);

				// call event Handler 
				this.OnFluorescenceLampLevelPositionChanged(actPosition, level);

				// update level position instance member
				this.m_LevelPositions[level-1] = actPosition;
			}
						
			// get calibration table
			MTBScale table = this.m_PositionScales[unit];

			// get user position
			return(table.GetScaledValue(this.m_LevelPositions[level-1]));
		}

		#endregion

		#region SetLevel

		/// <summary>
		/// Sets the fluorescence level.
		/// </summary>
		/// <param name="clientID">
		///     ID of client that locked the device. 
		/// </param>
		/// <param name="level"> new fluorescence level</param>
		/// <param name="mode">  command completion type </param>
		/// <returns>
		/// true:  level set successfully<br></br>
		/// false: lock failed: level not set (mode is CmdSetModes . Sync only)<br></br>
		/// </returns>
		/// <remarks>
		/// SetLevel sets the fluorescence level.
		/// </remarks>
		public bool SetLevel(string clientID, int level, MTBCmdSetModes mode)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked for other MTB client
			if (!this.IsLockedForOtherClient(clientID))
			{
				// A false result comes from the command itself. Lock and range failures throw
				// before this point. -1 marks a missing timeout.
				return(this.SetLevelCmd(level, mode, -1));
			}
			else
			{
				// MTB device is locked for other MTB client
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBResource.errWRONGCLIENTID);
			}
		}

		/// <summary>
		/// Sets the fluorescence level.
		/// </summary>
		/// <param name="clientID">
		///     ID of client that locked the device. 
		/// </param>
		/// <param name="level"> new fluorescence level</param>
		/// <param name="mode">  command completion type </param>
		/// <param name="timeout"> timeout for sync command in [ms] </param>
		/// <returns>
		/// true:  level set successfully<br></br>
		/// false: lock failed: level not set (mode is CmdSetModes . Sync only)<br></br>
		/// </returns>
		/// <remarks>
		/// SetLevel sets the fluorescence level.
		/// </remarks>
		public bool SetLevel(string clientID, int level, MTBCmdSetModes mode, int timeout)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked for other MTB client
			if (!this.IsLockedForOtherClient(clientID))
			{
				// The caller's timeout is forwarded to SetLevelCmd unchanged.
				return(this.SetLevelCmd(level, mode, timeout));
			}
			else
			{
				// MTB device is locked for other MTB client
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBResource.errWRONGCLIENTID);
			}
		}

		/// <summary>
		/// Sets the fluorescence level.
		/// </summary>
		/// <param name="level"> new fluorescence level</param>
		/// <param name="mode">  command completion type </param>
		/// <returns>
		/// true:  level set successfully<br></br>
		/// false: lock failed: level not set (mode is CmdSetModes . Sync only)<br></br>
		/// </returns>
		/// <remarks>
		/// SetLevel is a public method that sets the fluorescence level with a given mode.
		/// </remarks>
		public bool SetLevel(int level, MTBCmdSetModes mode)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked
			if (!this.IsLocked)
			{
				// Overload without a client ID, so any lock rejects it. -1 marks a missing
				// timeout.
				return(this.SetLevelCmd(level, mode, -1));
			}
			else
			{
				// MTB device is locked
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBResource.errLOCKED);
			}
		}
		/// <summary>
		/// Sets the fluorescence level.
		/// </summary>
		/// <param name="level"> new fluorescence level</param>
		/// <param name="mode">  command completion type </param>
		/// <param name="timeout"> timeout for sync command </param>
		/// <returns>
		/// true:  level set successfully<br></br>
		/// false: lock failed: level not set (mode is CmdSetModes . Sync only)<br></br>
		/// </returns>
		/// <remarks>
		/// SetLevel is a public method that sets the fluorescence level with a given mode.
		/// </remarks>
		public bool SetLevel(int level, MTBCmdSetModes mode, int timeout)
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// check the argument
			if ((level < 1) || (level > this.m_LevelCount)) throw new ArgumentOutOfRangeException("level");

			// check if device is locked
			if (!this.IsLocked)
			{
				// Overload without a client ID, so any lock rejects it. The caller's timeout is
				// forwarded.
				return(this.SetLevelCmd(level, mode, timeout));
			}
			else
			{
				// MTB device is locked
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBResource.errLOCKED);
			}
		}

		#endregion

		#region GetLevel

		/// <summary>
		/// Gets the actual illumination shutter level.
		/// </summary>
		/// <returns>illumination shutter level</returns>
		/// <remarks>
		/// GetLevel gives the actual illumination shutter level back.
		/// </remarks>
		public int GetLevel()
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// While monitoring, the cached level is returned without a hardware read.
			if (!this.IsMonitoring)
			{
				// The value returned here is stored unchecked as the actual level. An override
				// should return a value within 1..m_LevelCount.
				int actLevel = this.ReadLevel();

				// fire level changed event
				this.OnFluorescenceLampLevelChanged(actLevel);

				// update actual level
				this.m_ActualLevel = actLevel;
			}

			// Returns whatever was last stored, either by the read above or by earlier code.
			return(this.m_ActualLevel);
		}

		#endregion

		/// <summary>
		/// Gets the lamp hours.
		/// </summary>
		/// <returns> The lamp hours or -1 for not available. </returns>
		public int GetLampHours()
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// Passed through unchanged. A negative value means the lamp hours are not available.
			return (this.ReadLampHours());
		}


		/// <summary>
		/// Gets the warming up state flag.
		/// </summary>
		/// <returns> warming up: true else false</returns>
		public bool IsWarmingUp()
		{
			// check if device is controllable
			if (((this.m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == MTBDeviceAccessibility.NotAccessible))
			{
				// MTB device is not controllable
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBResource.errNOTCONTROLLABLE);
			}

			// While monitoring, the cached flag is returned without a hardware read.
			if (!this.IsMonitoring)
			{
				// The hardware is queried only while the lamp is still flagged as warming up. Once
				// a read returns false, the flag stays false and ReadWarmingUp is never called
				// again from here.
				if (this.m_IsWarmingUp)
				{
					bool isWarmingUp = this.ReadWarmingUp();

					// fire event
					this.OnFluorescenceLampWarmingUpChanged(isWarmingUp);

					// update warming up state
					this.m_IsWarmingUp = isWarmingUp;
				}
			}
			// Returns the cached flag, which may be stale while monitoring.
			return(this.m_IsWarmingUp);
		}


		#endregion


		#region     IMTBFluorescenceLamp events

		/// <summary>
		/// Add or remove event handler to this event to receive all fluorescence lamp level changed events.
		/// </summary>
		public event MTBFluorescenceLampLevelChangedHandler MTBLevelChangedEvent;

		/// <summary>
		/// Add or remove event handler to this event to receive all fluorescence lamp level position changed events.
		/// </summary>
		public event MTBFluorescenceLampLevelPositionChangedHandler MTBLevelPositionChangedEvent;

		/// <summary>
		/// Add or remove event handler to this event to receive all fluorescence lamp warmingup changed events.
		/// </summary>
		public event MTBFluorescenceLampWarmingUpChangedHandler MTBWarmingUpChangedEvent;


		#endregion  
	
		#endregion
	}
}
