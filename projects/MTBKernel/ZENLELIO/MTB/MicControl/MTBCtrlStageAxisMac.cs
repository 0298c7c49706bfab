/*
 * Drives one motorized stage axis on a controller module. It caches the module's position and
 * status byte in a RawStatus object and turns user commands into queued jobs. SetPositionCmd,
 * MoveCmd, StopCmd and CalibrateCmd wrap their work in a Job: StartJob flags earlier jobs to
 * abort, queues the new one and runs its StartExecute step on the calling thread, then runs its
 * Execute step on the same thread or on a thread-pool thread, and FinishJob dequeues it. Hardware
 * commands and RawStatus updates are mostly made under lock(this); WaitSettled polls or waits on
 * that monitor until the axis stops. DoStatusMonitoring refreshes the status, reports busy,
 * position, joystick and limit changes through DoReporting, and wakes those waiters. Init uses the
 * values read by InitFromXML and InitFromStageXML, and InitFromHardware reads the module, the
 * limit masks and the current state.
 */
#region Using directives

using System;
using System.Xml;
using System.Collections;
using System.Threading;
using ZENLELIO.MTB.Api;

#endregion Using directives

namespace ZENLELIO.MTB.MicControl
{

public class MTBCtrlStageAxisMac :
	MTBCtrlStageAxis
{
	private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	/// <summary>
	/// Current status-monitoring priority; DoReporting raises it to High while the axis is busy and
	/// lowers it back to Normal when it settles, calling ChangeStatusMonitoring each time.
	/// </summary>
	protected MTBMonitoringPriorities m_MonitoringPriority;

	/// <summary>
	/// Module address byte sent with every low-level command; InitFromHardware accepts only 1 or 2.
	/// </summary>
	protected int m_ModuleAddress;

	/// <summary>
	/// Scaled position units per hardware step, read from the StepSize element; Init rescales the
	/// position scale when it differs from the default 0.1, and the speed scales use it as their
	/// position factor.
	/// </summary>
	private double m_StepSize;

	/// <summary>
	/// Pause in milliseconds inserted after a stop settles and before the next command is sent.
	/// </summary>
	private int m_MinDelayTime;

	/// <summary>
	/// Upper bound in milliseconds for waiting on a stop to settle, used by StopIfMoving,
	/// StartSetPosition, StartMove and the calibration back-off.
	/// </summary>
	private int m_MaxStoppingTime;

	/// <summary>
	/// Filled by ReadModuleInfo in InitFromHardware, which rejects the module unless this text
	/// contains a fixed marker.
	/// </summary>
	private string m_ModuleIdentification;

	private float m_FirmwareVersion;

	private DateTime m_FirmwareDate;

	/// <summary>
	/// Module switch byte read with the module info: bit 0x80 sets the closed-loop state and bit
	/// 0x10 swaps the lower and upper limit masks.
	/// </summary>
	private byte m_Switches;

	/// <summary>
	/// Extra steps for backlash compensation; a set-position move with USEBACKLASH first overshoots
	/// the target by this amount, see StartSetPosition.
	/// </summary>
	private int m_BacklashSteps;

	/// <summary>
	/// Built from stage-level percentages by InitFromStageXML, falling back to a copy of the fast
	/// profile in InitSpeedProfiles, and sent to the module by InitFromHardware.
	/// </summary>
	private SpeedProfile m_DefaultSpeedProfile;

	/// <summary>
	/// Optional profiles from the SmoothSpeedProfile and FastSpeedProfile elements;
	/// StartSetPosition picks one per move from the mode flags, and Init offers the matching mode
	/// only when the profile is valid.
	/// </summary>
	private SpeedProfile m_SmoothSpeedProfile;

	private SpeedProfile m_FastSpeedProfile;

	/// <summary>
	/// Shared by caller threads, thread-pool job threads and the monitoring thread.
	/// </summary>
	private RawStatus m_RawStatus = new RawStatus();

	/// <summary>
	/// Speed settings in two forms: percentages from configuration and the hardware values
	/// InitSpeedProfiles derives from them; IsValid marks a profile as usable.
	/// </summary>
	private class SpeedProfile
	{
		public SpeedProfile()
		{
			// -1 marks values as not yet set; a percentage of -1 also fails the greater-than-zero
			// check in InitSpeedProfiles.
			IsValid = false;
			StartSpeed = -1;
			ContinualSpeed = -1;
			Acceleration = -1;
			StartSpeedPercent = -1;
			ContinualSpeedPercent = -1;
			AccelerationPercent = -1;
		}

		/// <summary>
		/// Copies every field including IsValid and the derived hardware values; InitSpeedProfiles
		/// uses it to fall back from the default to the fast profile.
		/// </summary>
		public void CopyFrom (SpeedProfile Other)
		{
			IsValid = Other.IsValid;
			StartSpeed = Other.StartSpeed;
			ContinualSpeed = Other.ContinualSpeed;
			Acceleration = Other.Acceleration;
			StartSpeedPercent = Other.StartSpeedPercent;
			ContinualSpeedPercent = Other.ContinualSpeedPercent;
			AccelerationPercent = Other.AccelerationPercent;
		}

		/// <summary>
		/// A missing element leaves eNode null and the access throws; InitFromXML wraps that in a
		/// configuration MTBException. IsValid is set only after all three values parse.
		/// </summary>
		public void InitFromXML (XmlNode node)
		{
			XmlNode eNode;

			// refresh from confiuration
			eNode = node[ "StartSpeedPercent" ];
			StartSpeedPercent = System.Double.Parse(eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture);
			eNode = node[ "ContinualSpeedPercent" ];
			ContinualSpeedPercent = System.Double.Parse(eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture);
			eNode = node[ "AccelerationPercent" ];
			AccelerationPercent = System.Double.Parse(eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture);

			IsValid = true;
		}

		/// <summary>
		/// Value comparison that treats two nulls as equal and null versus non-null as different,
		/// so InitFromXML can detect a changed profile.
		/// </summary>
		public static bool operator == (SpeedProfile left, SpeedProfile right)
		{
			if (Object.Equals (left, null))
			{
				if (Object.Equals (right, null))
					return true;
				else
					return false;
			}

			return left.Equals (right);
		}

		public static bool operator != (SpeedProfile left, SpeedProfile right)
		{
			if (Object.Equals (left, null))
			{
				if (Object.Equals (right, null))
					return false;
				else
					return true;
			}

			return ! left.Equals (right);
		}

		/// <summary>
		/// Equal when every field matches, both the percentages and the derived hardware values.
		/// </summary>
		public override bool Equals (Object obj)
		{
			if (obj == null)
				return false;

			SpeedProfile Other = (SpeedProfile)obj;

			return (
				IsValid == Other.IsValid &&
				StartSpeed == Other.StartSpeed && 
				ContinualSpeed == Other.ContinualSpeed && 
				Acceleration == Other.Acceleration &&
				StartSpeedPercent == Other.StartSpeedPercent &&
				ContinualSpeedPercent == Other.ContinualSpeedPercent &&
				AccelerationPercent == Other.AccelerationPercent
			);
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		public bool IsValid;

		public int StartSpeed;
		
		public int ContinualSpeed;
		
		public int Acceleration;
		
		public double StartSpeedPercent;

		public double ContinualSpeedPercent;

		public double AccelerationPercent;
	}

	/// <summary>
	/// Unit of work on the axis queue: StartExecute runs on the caller's thread inside StartJob,
	/// and Execute runs later, synchronously or on a thread-pool thread, until FinishJob removes
	/// the job.
	/// </summary>
	private abstract class Job
	{
		public enum JobType
		{
			Generic = 0,
			Calibrate = 1,
			SetPosition = 2,
			MoveBySpeed = 3,
			Stop = 4
		};

		public enum JobStatus
		{
			Created = 0,
			Queued = 1,
			Waiting = 2,
			Running = 3,
			Finished = 4
		};

		public Job (JobType jobType, string jobName)
		{
			this.m_Type = jobType;
			this.m_Name = jobName;
			this.m_Status = JobStatus.Created;
			this.m_QueryAbort = false;
			this.m_Succeeded = false;
			this.m_ExecutingThread = null;
		}

		/// <summary>
		/// The default start step does nothing and reports success, so StartJob goes straight on to
		/// Execute.
		/// </summary>
		public virtual bool StartExecute()
		{
			return true;
		}

		public abstract void Execute();

		public readonly JobType m_Type;

		public readonly string m_Name;

		public JobStatus m_Status;

		/// <summary>
		/// Set by StartJob when a later job is queued; WaitSettled and the calibration steps check
		/// it and return false early.
		/// </summary>
		public bool m_QueryAbort;

		/// <summary>
		/// Result of Execute, read back by StartJob in synchronous mode; stays false if Execute
		/// throws.
		/// </summary>
		public bool m_Succeeded;

		/// <summary>
		/// Thread running the job; WaitSettled finds the job whose abort flag applies through
		/// CurrentThreadJob, and it is null while the job waits for a pool thread.
		/// </summary>
		public Thread m_ExecutingThread;
	};

	private abstract class AxisJob :
		Job
	{
		public AxisJob (MTBCtrlStageAxisMac Axis, JobType JobType, string JobName) :
			base (JobType, JobName)
		{
			this.m_Axis = Axis;
		}

		public readonly MTBCtrlStageAxisMac m_Axis;
	};

	/// <summary>
	/// Full calibration; all its work is in Execute. m_CalibrationSucceeded records whether the
	/// zero was set, even if the later move back fails.
	/// </summary>
	private class CalibrationJob :
		AxisJob
	{
		public CalibrationJob (MTBCtrlStageAxisMac Axis, MTBCalibrationModes calMode):
			base (Axis, JobType.Calibrate, "StageAxisCalibration")
		{
			this.m_CalibrationMode = calMode;
			this.m_CalibrationSucceeded = false;
		}

		public override void Execute()
		{
			this.m_Succeeded = this.m_Axis.DoCalibration (this);
		}

		public readonly MTBCalibrationModes m_CalibrationMode;

		public bool m_CalibrationSucceeded;
	};

	/// <summary>
	/// The start step picks a speed profile and sends the first target; Execute waits and, for
	/// backlash moves, sends the final target.
	/// </summary>
	private class SetPositionJob :
		AxisJob
	{
		public SetPositionJob (MTBCtrlStageAxisMac Axis, MTBCmdSetModes cmdSetMode, int targetPosition) :
			base (Axis, JobType.SetPosition, "SetPosition")
		{
			this.m_CmdSetMode = cmdSetMode;
			this.m_TargetPosition = targetPosition;
			this.m_BacklashMove = false;
		}

		public override bool StartExecute()
		{
			return m_Axis.StartSetPosition(this);
		}

		public override void Execute()
		{
			this.m_Succeeded = this.m_Axis.FinishSetPosition (this);
		}

		public readonly MTBCmdSetModes m_CmdSetMode;

		public readonly int m_TargetPosition;

		/// <summary>
		/// True when StartSetPosition sent an overshoot position first; FinishSetPosition then
		/// sends the real target.
		/// </summary>
		public bool m_BacklashMove;
	};

	/// <summary>
	/// The start step sends the speed; Execute only waits, with no timeout, for the motion to end.
	/// </summary>
	private class MoveJob :
		AxisJob
	{
		public MoveJob (MTBCtrlStageAxisMac Axis, int moveSpeed) :
			base (Axis, JobType.MoveBySpeed, "Move")
		{
			this.m_MoveSpeed = moveSpeed;
		}

		public override bool StartExecute()
		{
			return m_Axis.StartMove(m_MoveSpeed);
		}

		public override void Execute()
		{
			// because of possible synhcronized work with MoveBy (it makes jobs with the same meaning ordered in work queue) we cannot do "this.m_Succeeded = this.m_Axis.ExecuteMove (this);" here
			this.m_Succeeded = this.m_Axis.WaitSettled (-1);
		}

		public readonly int m_MoveSpeed;
	};

	/// <summary>
	/// Sends the stop in the start step, then waits without timeout until the axis reports not
	/// moving.
	/// </summary>
	private class StopJob :
		AxisJob
	{
		public StopJob (MTBCtrlStageAxisMac Axis) :
			base (Axis, JobType.Stop, "Stop")
		{
		}

		public override bool StartExecute()
		{
			return m_Axis.DoStop ();
		}

		public override void Execute()
		{
			this.m_Succeeded = this.m_Axis.WaitSettled (-1);
		}
	};

	/// <summary>
	/// Last status read from the module, plus what the module does not report: target, move speed,
	/// start and settle times, stopping flag, job queue and monitoring ID.
	/// </summary>
	private class RawStatus
	{
		public RawStatus()
		{
			m_StatusByte = 0;

			// Int32.MinValue marks positions that have not been read yet.
			m_Position = System.Int32.MinValue;
			m_TargetPosition = System.Int32.MinValue;
			m_SettledPosition = System.Int32.MinValue;
			m_MoveSpeed = 0;

			m_IsMoving = false;
			m_IsStopping = false;
			m_IsJoystickEnabled = true;

			m_CommunicationError = false;

			m_TimeStarted = System.DateTime.MinValue;
			m_TimeSettled = System.DateTime.MinValue;
			m_TimeRefresh = System.DateTime.MinValue;

			// Until InitFromHardware sets real masks, 0xFF means a limit reads as active only when
			// the whole status byte is zero.
			m_UpperLimitMask = 0xFF;
			m_LowerLimitMask = 0xFF;

			m_JobMonitoringCount = 0;
			m_JobMonitoringID = null;
			m_Jobs = new ArrayList();
		}

		public void SetLimitMask (byte LowerLimitMask, byte UpperLimitMask)
		{
			m_LowerLimitMask = LowerLimitMask;
			m_UpperLimitMask = UpperLimitMask;
		}

		public int Position
		{
			get
			{
				return m_Position;
			}
		}

		public int TargetPosition
		{
			get
			{
				return m_TargetPosition;
			}
		}

		public int SettledPosition
		{
			get
			{
				return m_SettledPosition;
			}
		}

		/// <summary>
		/// Busy while the motor moves or while any job is queued, so a queued job keeps the axis
		/// busy even when it stands still.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return (IsMoving || m_Jobs.Count > 0);
			}
		}
		
		public bool IsMoving
		{
			get
			{
				return m_IsMoving;
			}
			set
			{
				m_IsMoving = value;
			}
		}

		/// <summary>
		/// Bits 0x30 of the status byte: 0x10 reads as ramping down, 0x30 as ramping up; for
		/// example a status byte 0x11 is moving and ramping down.
		/// </summary>
		public bool IsRampingDown
		{
			get
			{
				return ((m_StatusByte & (byte)0x30) == 0x10);
			}
		}

		public bool IsRampingUp
		{
			get
			{
				return ((m_StatusByte & (byte)0x30) == 0x30);
			}
		}

		/// <summary>
		/// A limit is active when its mask bit is clear in the status byte; with mask 0x40 a status
		/// byte 0x81 reports that limit active, 0xC1 does not.
		/// </summary>
		public bool IsInLowerLimit
		{
			get
			{
				return ((m_StatusByte & m_LowerLimitMask) == 0);
			}
		}

		public bool IsInUpperLimit
		{
			get
			{
				return ((m_StatusByte & m_UpperLimitMask) == 0);
			}
		}

		public bool IsJoystickEnabled
		{
			get
			{
				return m_IsJoystickEnabled;
			}
			set
			{
				m_IsJoystickEnabled = value;
			}
		}

		/// <summary>
		/// When the cache says moving and bit 0x01 is now clear, the settle time and position are
		/// recorded and the move speed is cleared, before the moving flag is overwritten.
		/// </summary>
		public void Refresh (int position, byte statusByte)
		{
			m_TimeRefresh = DateTime.UtcNow;
			m_CommunicationError = false;

			if (m_IsMoving && ((statusByte & (byte)0x01) == 0))
			{
				m_TimeSettled = DateTime.UtcNow;
				m_SettledPosition = position;
				m_MoveSpeed = 0;
			}

			m_IsMoving = ((statusByte & (byte)0x01) != 0);
			m_IsJoystickEnabled = ((statusByte & (byte)0x08) != 0);
			m_Position = position;
			m_StatusByte = statusByte;

			// The stopping flag follows the hardware ramp-down bit, so a flag set by Stop() is
			// cleared by the next refresh unless the module reports ramping down.
			m_IsStopping = IsRampingDown;
		}

		/// <summary>
		/// True when the last refresh, successful or failed, is at least timeElapsed old; e.g. with
		/// 20 ms, a refresh made 15 ms ago returns false and callers reuse the cache.
		/// </summary>
		public bool IsRefreshTimeElapsed (TimeSpan timeElapsed)
		{
			return (DateTime.Compare(DateTime.UtcNow.Subtract (timeElapsed), m_TimeRefresh) >= 0);
		}

		/// <summary>
		/// Elapsed time of the current move while moving, otherwise the time from the start of the
		/// last move to its settle.
		/// </summary>
		public TimeSpan GetMovingTime()
		{
			if (m_IsMoving)
				return DateTime.UtcNow - m_TimeStarted;
			else
				return m_TimeSettled - m_TimeStarted;
		}

		public void SetCommunicationError()
		{
			m_TimeRefresh = DateTime.UtcNow;
			m_CommunicationError = true;

			// after a communication error the axis is treated as not moving
			m_IsMoving = false;
		}

		public bool CommunicationError
		{
			get
			{
				return m_CommunicationError;
			}
		}

		/// <summary>
		/// Records a position move: speed 0 marks it as not a speed move, which StopIfMoving and
		/// StartMove use to choose the stop command.
		/// </summary>
		public void MoveToPosition (int position)
		{
			m_TimeStarted = DateTime.UtcNow;
			m_TargetPosition = position;

			m_MoveSpeed = 0;
			m_IsMoving = true;
		}

		/// <summary>
		/// Records a speed move; with no end position, the target becomes Int32.MaxValue for a
		/// positive speed and Int32.MinValue otherwise.
		/// </summary>
		public void MoveBySpeed (int speed)
		{
			m_TimeStarted = DateTime.UtcNow;
			m_TargetPosition = (speed > 0) ? System.Int32.MaxValue : System.Int32.MinValue;

			m_MoveSpeed = speed;
			m_IsMoving = true;
		}

		public int MoveSpeed
		{
			get
			{
				return m_MoveSpeed;
			}
		}

		/// <summary>
		/// Only the local flag is set; the caller sends the hardware command.
		/// </summary>
		public void Stop ()
		{
			m_IsStopping = true;
		}

		public bool IsStopping
		{
			get
			{
				return m_IsStopping;
			}
		}

		/// <summary>
		/// Oldest queued job, or null when the queue is empty.
		/// </summary>
		public Job CurrentJob
		{
			get
			{
				if (m_Jobs.Count > 0)
					return (Job)m_Jobs[0];

				return null;
			}
		}

		/// <summary>
		/// Linear search for the job run by the calling thread; returns null on threads that run no
		/// job, such as the monitoring thread, so WaitSettled then never aborts early.
		/// </summary>
		public Job CurrentThreadJob
		{
			get
			{
				for (int Ind = 0; Ind < m_Jobs.Count; ++Ind)
				{
					Job CurJob = (Job)m_Jobs[Ind];

					if (CurJob.m_ExecutingThread == Thread.CurrentThread)
						return CurJob;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the job queued just before the given one; null if it is first or not queued, as
		/// IndexOf then gives 0 or -1.
		/// </summary>
		public Job PreviousJob (Job Job)
		{
			int CurInd = m_Jobs.IndexOf (Job);

			if (CurInd > 0)
				return (Job)m_Jobs[CurInd - 1];

			return null;
		}

		/// <summary>
		/// Only sets flags; each job leaves at its next abort check.
		/// </summary>
		public void QueryAbortJobs()
		{
			for (int Ind = 0; Ind < m_Jobs.Count; ++Ind)

				((Job)m_Jobs[Ind]).m_QueryAbort = true;
		}

		public ArrayList Jobs
		{
			get
			{
				return m_Jobs;
			}
		}

		#region Job monitoring methods.
		//////////////////////////////////////////////////////////////////////////
		// Job monitoring methods.
		//////////////////////////////////////////////////////////////////////////

		public string GetJobMonitoringID()
		{
			// A new ID is made only when none is active, numbered by an increasing counter, so
			// repeated calls during one session return the same ID and the next session gets the
			// next number.
			if (m_JobMonitoringID == null)
			{
				m_JobMonitoringCount++;
				m_JobMonitoringID = "MTBServer_" + m_JobMonitoringCount.ToString();
			}

			return m_JobMonitoringID;
		}

		public string StopJobMonitoring()
		{
			// Returns the ID to pass to StopMonitoring and clears it; returns null if no session
			// was active.
			string curID = m_JobMonitoringID;
			m_JobMonitoringID = null;
			return curID;
		}

		#endregion Job monitoring methods.


		private byte m_StatusByte;

		private int m_Position;

		private int m_TargetPosition;

		private int m_SettledPosition;

		private int m_MoveSpeed;

		private bool m_IsMoving;

		private bool m_IsStopping;

		private bool m_IsJoystickEnabled;

		private DateTime m_TimeStarted;
		private DateTime m_TimeSettled;
		private DateTime m_TimeRefresh;

		private bool m_CommunicationError;

		private byte m_UpperLimitMask;

		private byte m_LowerLimitMask;

		private int m_JobMonitoringCount;
		private string m_JobMonitoringID;

		/// <summary>
		/// Index 0 is the oldest job; StartJob appends and FinishJob removes by reference, so jobs
		/// can leave out of order.
		/// </summary>
		private ArrayList m_Jobs;
	}

	//////////////////////////////////////////////////////////////////////////
	// Constructor.
	//////////////////////////////////////////////////////////////////////////

	public MTBCtrlStageAxisMac( MTBCtrlDevice device, int axisNum ) :
		base (device)
	{
		// axisNum becomes the module address used in every command; the other values are defaults
		// until InitFromXML, Init and InitFromHardware run.
		m_IsCan29 = false;
		m_ModuleAddress = axisNum;
		m_HasOnOff = false;
		m_OnOff = MTBOnOff.On;	// means not switchable, not real on or off
		// Only full calibration and synchronize are offered; CalibrateCmd returns false for any
		// other mode.
		m_CalibrationModes = (MTBCalibrationModes.calibration | MTBCalibrationModes.SYNCHRONIZE);
		m_CalibrationMode = MTBCalibrationModes.NORMAL;
		m_HasLoadWork = false;
		m_LoadWorkType = MTBLoadWorkPosition.LOAD;
		m_HasContinualStartSpeed = true;
		m_HasContinualAcceleration = true;
		m_UpperSWLimit = 0;
		m_LowerSWLimit = 0;
		m_IsOnSWLimit = MTBLimits.None;
		m_MeasurementOrigin = 0;
		m_CoordinateDirection = MTBDirection.Positive;
		m_MonitoringPriority = MTBMonitoringPriorities.Normal;
		m_HasHandwheelOnOff = true;

		// Defaults of 0.1 per step, 60 ms delay, 1000 ms stopping time and 150 backlash steps;
		// configuration can override all except the stopping time.
		m_StepSize = 0.1;
		m_MinDelayTime = 60;
		m_MaxStoppingTime = 1000;
		m_BacklashSteps = 150;

		// Profiles start invalid; the XML readers and InitSpeedProfiles fill them.
		m_DefaultSpeedProfile = new SpeedProfile();
		m_FastSpeedProfile = new SpeedProfile();
		m_SmoothSpeedProfile = new SpeedProfile();
	}

	#region Protected members

	//////////////////////////////////////////////////////////////////////////
	// Protected members.
	//////////////////////////////////////////////////////////////////////////

	private void DoReporting (bool reportPosition)
	{
		// Every shown call holds lock(this). While the raw status is busy, this clears the settled
		// event, reports the component busy on the first busy reading and raises the monitoring
		// priority once.
		if (m_RawStatus.IsBusy)
		{
			m_SettledEvent.Reset();

			if (this.IsBusyState == BusyState.NotBusy)
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

			if (m_MonitoringPriority == MTBMonitoringPriorities.Normal)
			{
				ChangeStatusMonitoring (MTBMonitoringPriorities.High);
				m_MonitoringPriority = MTBMonitoringPriorities.High;
			}
		}

		if (reportPosition)
		{
			UpdatePosition (m_RawStatus.Position);
		}

		// update joystick state
		MTBOnOff onOff = (m_RawStatus.IsJoystickEnabled ? MTBOnOff.On : MTBOnOff.Off);
		// The handwheel state is reported on every call, before the cached field is updated.
		OnHandwheelOnOffChanged (onOff);
		m_HandwheelOnOff = onOff;

		// report limit reached/left
		if (m_RawStatus.IsInUpperLimit)
		{
			// Limit events fire only on edges: reached when the cache goes from None to a limit,
			// left when neither limit is active any more; the upper limit is checked first.
			if (m_IsOnLimit == MTBLimits.None)
			{
				OnHWLimitReached (true, MTBLimits.Upper);
				m_IsOnLimit = MTBLimits.Upper;
			}
		}
		else if (m_RawStatus.IsInLowerLimit)
		{
			if (m_IsOnLimit == MTBLimits.None)
			{
				OnHWLimitReached (true, MTBLimits.Lower);
				m_IsOnLimit = MTBLimits.Lower;
			}
		}
		else
		{
			if (m_IsOnLimit != MTBLimits.None)
			{
				OnHWLimitReached (false, m_IsOnLimit);
				m_IsOnLimit = MTBLimits.None;
			}
		}

		// Settle transition, raw status idle while the component still shows busy: priority drops
		// back, UpdateSettled reports the position and the settled event is signalled for waiters.
		if ((! m_RawStatus.IsBusy) && (this.IsBusyState != BusyState.NotBusy))
		{
			ChangeStatusMonitoring (MTBMonitoringPriorities.Normal);
			m_MonitoringPriority = MTBMonitoringPriorities.Normal;

			UpdateSettled (m_RawStatus.Position);
			m_SettledEvent.Set();
		}
	}

	/// <summary>
	/// Read command 108 returns 4 bytes: the first three are decoded as the position and the fourth
	/// is the status byte. On failure the cache is marked with a communication error and not
	/// moving.
	/// </summary>
	private bool RefreshRawStatus()
	{
		// read status
		byte[] answer;
		if (((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand((byte)m_ModuleAddress, (byte)108, (byte)4, out answer) == false)
		{
			m_RawStatus.SetCommunicationError();

			return false;
		}

		int position = ((MTBCtrlDeviceMac)m_Device).LowLevelAnswerToInt32( answer, 0, 3 );
		byte statusByte = answer[3];

		m_RawStatus.Refresh (position, statusByte);

		return (true);
	}

	/// <summary>
	/// Throttled refresh: within minTimeElapsed of the last attempt it skips the read and reports
	/// success unless that attempt failed.
	/// </summary>
	private bool RefreshRawStatus (TimeSpan minTimeElapsed)
	{
		if (!m_RawStatus.IsRefreshTimeElapsed (minTimeElapsed))
			// time elapsed since last refresh is less than min time -> don't need to refresh now
			return (! m_RawStatus.CommunicationError);

		return RefreshRawStatus();
	}

	/// <summary>
	/// Sets the module's current position to newPosition with command 65 and returns the previous
	/// one through oldPosition; the device origin moves by the same delta, so the measurement
	/// position stays. Example: position 300, origin 100, new 0 gives delta -300 and origin -200,
	/// measurement still 200.
	/// </summary>
	private bool _CalibrateOnCurrentPosition (int newPosition, out int oldPosition)
	{
		if (! RefreshRawStatus())
		{
			oldPosition = m_RawStatus.Position;
			return false;
		}

		oldPosition = m_RawStatus.Position;

		byte[] posInt32 = ((MTBCtrlDeviceMac)m_Device).LowLevelInt32ToParameters (newPosition, 3);

		if (! ((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand ((byte)m_ModuleAddress, (byte)65, posInt32))
		{
			m_RawStatus.SetCommunicationError();
			return false;
		}

		if (! RefreshRawStatus())
			return false;

		int DeviceMeasurementOriginDelta = m_RawStatus.Position - oldPosition;
		m_DeviceMeasurementOrigin += DeviceMeasurementOriginDelta;

		UpdatePosition (m_RawStatus.Position);

		return true;
	}

	/// <summary>
	/// A stop is sent only when the cache says moving and not already stopping; speed moves are
	/// ended with speed 0, position moves with the stop command. With bWait it then waits outside
	/// the lock up to m_MaxStoppingTime, returning false on timeout or abort.
	/// </summary>
	private bool StopIfMoving (bool bWait)
	{
		lock (this)
		{
			if (! RefreshRawStatus (TimeSpan.FromMilliseconds (20)))
				return false;

			if (! m_RawStatus.IsMoving)
				return true;

			bool doSuccess = true;
			if (! m_RawStatus.IsStopping)
			{
				if (m_RawStatus.MoveSpeed != 0)
					doSuccess = _DoMove (0);
				else
					doSuccess = _DoStop ();
			}

			if (! doSuccess)
				return false;
		}

		if (! bWait)
			return true;

		return WaitSettled (m_MaxStoppingTime);
	}

	/// <summary>
	/// Every shown caller holds lock(this); if the command fails, the stopping flag stays unset.
	/// </summary>
	private bool _DoStop()
	{
		if (! ((MTBCtrlDeviceMac)m_Device).LowLevelStopMotor ((byte)m_ModuleAddress))
			return false;
		
		m_RawStatus.Stop ();
		
		return true;
	}

	/// <summary>
	/// Returns true once the axis reports not moving, false if the calling thread's job is flagged
	/// to abort or a non-negative timeout has passed; a negative timeout waits without limit. The
	/// timeout is checked only after each refresh, so it can be exceeded by one polling cycle.
	/// </summary>
	private bool WaitSettled (int millisecondsTimeout)
	{
		DateTime timeStart = DateTime.UtcNow;

		while (true)
		{
			Job curJob;

			lock (this)
			{
				curJob = m_RawStatus.CurrentThreadJob;
				if (curJob != null && curJob.m_QueryAbort)
					return false;

				// With monitoring running, DoStatusMonitoring pulses this monitor after each
				// refresh, so the wait of up to 50 ms replaces busy polling.
				if (IsMonitoring)
					Monitor.Wait (this, 50);		// relinquishes the lock and blocks until refresh

				if (curJob != null && curJob.m_QueryAbort)
					// after wait lock was acquired
					return (false);

				// The 10 ms throttle avoids a second read right after monitoring has refreshed.
				RefreshRawStatus (TimeSpan.FromMilliseconds (10));		// in any case refresh status

				if (! m_RawStatus.IsMoving)
					// not moving -> we are finished
					return (true);
			}

			if (millisecondsTimeout >= 0 &&
				(DateTime.UtcNow - timeStart).CompareTo (TimeSpan.FromMilliseconds (millisecondsTimeout)) > 0)
			{
				// max stopping time elapsed
				return (false);
			}
			// motor is still moving

			if (! IsMonitoring)
				// we didn't wait because there's no monitoring -> sleep to prevent too heavy polling of the status
				Thread.Sleep (20);
		}
	}

	private bool DoMove (int speed)
	{
		lock (this)
		{
			return _DoMove (speed);
		}
	}

	/// <summary>
	/// Speed command 47 with a 3-byte speed. A nonzero speed records a speed move with a target at
	/// the matching Int32 extreme; zero only marks the axis as stopping. Callers hold lock(this).
	/// </summary>
	private bool _DoMove (int speed)
	{
		if (speed != 0)
		{
			m_RawStatus.MoveBySpeed (speed);
			// During a speed move m_TargetPosition therefore holds Int32.MaxValue or
			// Int32.MinValue.
			m_TargetPosition = m_RawStatus.TargetPosition;
		}
		else
			m_RawStatus.Stop ();

		byte[] speedInt24 = ((MTBCtrlDeviceMac)m_Device).LowLevelInt32ToParameters (speed, 3);

		bool result = ((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand ((byte)m_ModuleAddress, (byte)47, speedInt24);

		if (! result)
			m_RawStatus.SetCommunicationError();

		return result;
	}

	/// <summary>
	/// Sends the target with command 84, then starts the motor. The cache is marked moving before
	/// sending, and any failure sets a communication error, which also clears moving.
	/// </summary>
	private bool _DoSetPosition (int position)
	{
		bool result = false;

		m_RawStatus.MoveToPosition (position);

		byte[] pos = ((MTBCtrlDeviceMac)m_Device).LowLevelInt32ToParameters (position, 3);

		if (((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand((byte)m_ModuleAddress, (byte)84, pos))
		{
			result = ((MTBCtrlDeviceMac)m_Device).LowLevelStartMotor((byte)m_ModuleAddress);
		}

		if (! result)
			m_RawStatus.SetCommunicationError();

		return result;
	}

	/// <summary>
	/// Only values that differ from the cached ones are sent, stopping at the first failed command;
	/// events and cached fields are updated for all three only after every needed send succeeded.
	/// The profile then stays the axis's continual setting.
	/// </summary>
	private bool _DoSetSpeedProfile (SpeedProfile speedProfile)
	{
		if (speedProfile.StartSpeed != m_ContinualStartSpeed &&
			! SetContinualStartSpeedCmd (speedProfile.StartSpeed))
			return false;

		if (speedProfile.ContinualSpeed != m_ContinualSpeed &&
			! SetContinualSpeedCmd (speedProfile.ContinualSpeed))
			return false;

		if (speedProfile.Acceleration != m_ContinualAcceleration &&
			! SetContinualAccelerationCmd (speedProfile.Acceleration))
			return false;

		OnContinualStartSpeedChanged (speedProfile.StartSpeed);
		m_ContinualStartSpeed = speedProfile.StartSpeed;

		OnContinualSpeedChanged (speedProfile.ContinualSpeed);
		m_ContinualSpeed = speedProfile.ContinualSpeed;

		OnContinualAccelerationChanged (speedProfile.Acceleration);
		m_ContinualAcceleration = speedProfile.Acceleration;

		return true;
	}


	//////////////////////////////////////////////////////////////////////////
	// Jobs.
	//////////////////////////////////////////////////////////////////////////

	private bool StartJob (Job Job, MTBCmdSetModes cmdSetModes, int millisecondsTimeout)
	{
		// Fails before queueing if the device hardware is not initialized.
		if (! ((MTBCtrlDeviceMac)m_Device).IsHardwareInitialized)
			return false;

		string StatusMonitoringID = null;

		// Every job already queued is flagged to abort before the new one is appended, so only the
		// newest command runs to completion and earlier jobs leave at their next abort check.
		lock (this)
		{
			// abort all queued jobs
			m_RawStatus.QueryAbortJobs();

			// queue job
			m_RawStatus.Jobs.Add (Job);

			// A monitoring ID is taken only if no monitoring runs; later jobs reuse it until the
			// queue empties.
			if (! IsMonitoring)
			{
				// start job monitoring
				StatusMonitoringID = m_RawStatus.GetJobMonitoringID();
			}
		}

		Job.m_ExecutingThread = Thread.CurrentThread;
		Job.m_Status = Job.JobStatus.Running;

		try
		{
			// Failures to start monitoring are ignored.
			if (StatusMonitoringID != null)
				StartMonitoring (StatusMonitoringID);
		}
		catch (System.Exception)
		{
			// ignore
		}

		// execute the job
		bool bSucceeded = Job.StartExecute();

		// The start step runs on the caller's thread, so its hardware result is the command's
		// return value; in asynchronous mode true only means the motion was started.
		if (bSucceeded)
		{
			if ((cmdSetModes & MTBCmdSetModes.Synchronous) != MTBCmdSetModes.Default)
			{
				// synchronous mode
				// execute job within current thread
				ExecuteJob (Job);
				bSucceeded = Job.m_Succeeded;
			}
			else
			{
				// asynchronous mode
				// execute job within thread from threadpool
				Job.m_ExecutingThread = null;
				// Cleared first so CurrentThreadJob no longer matches the caller thread;
				// ExecuteJob sets it to the pool thread.
				ThreadPool.QueueUserWorkItem (new WaitCallback (ExecuteJob), Job);
			}
		}
		else
		{
			// A failed start step must still be dequeued, or the axis would stay busy.
			FinishJob (Job);
		}

		return bSucceeded;
	}

	/// <summary>
	/// Removes the job and, when the queue becomes empty, ends the monitoring session; DoReporting
	/// runs under the lock so the settle is reported, while StopMonitoring is called after the lock
	/// is released.
	/// </summary>
	private void FinishJob (Job Job)
	{
		string StatusMonitoringID = null;

		try
		{
			lock (this)
			{
				Job.m_ExecutingThread = null;
				Job.m_Status = Job.JobStatus.Finished;

				m_RawStatus.Jobs.Remove (Job);

				if (m_RawStatus.Jobs.Count == 0)
				{
					StatusMonitoringID = m_RawStatus.StopJobMonitoring ();
				}

				DoReporting (false);
			}
		}
		catch (System.Exception)
		{
			// ignore
		}

		try
		{
			if (StatusMonitoringID != null)
				StopMonitoring (StatusMonitoringID);
		}
		catch (System.Exception)
		{
			// ignore
		}
	}

	/// <summary>
	/// Entry point for both modes. A job flagged to abort before it runs skips Execute but is still
	/// finished; exceptions from Execute are swallowed, leaving m_Succeeded false.
	/// </summary>
	private void ExecuteJob (object args)
	{
		Job Job = (Job)args;

		Job.m_ExecutingThread = Thread.CurrentThread;

		if (! Job.m_QueryAbort)
		{
			try
			{
				Job.Execute();
			}
			catch (System.Exception)
			{
				// ignore
			}
		}

		FinishJob (Job);
	}

	/// <summary>
	/// The calibration mode is NORMAL while calibrating; afterwards the requested mode is restored
	/// only if the zero was set, and the resulting mode is reported either way.
	/// </summary>
	private bool DoCalibration (CalibrationJob Job)
	{
		lock (this)
		{
			m_CalibrationMode = MTBCalibrationModes.NORMAL;
		}

		bool bSucceeded = DoCalibration_OnLowerLimit (Job);

		// even if calibration failed, the job monitoring must be switched off
		lock (this)
		{
			DoReporting (false);

			if (Job.m_CalibrationSucceeded)
				m_CalibrationMode = Job.m_CalibrationMode;

			OnCalibrationChanged (m_CalibrationMode);
		}

		return (bSucceeded);
	}

	/// <summary>
	/// Stops, moves to the lower limit, moves off it and approaches it again at start speed, sets
	/// position 0 there and returns to the start point in the new coordinates. Each wait or sleep
	/// is followed by an abort check. When m_InvertDirectionSimulated is negative, upper and lower
	/// limits and all speeds are mirrored.
	/// </summary>
	private bool DoCalibration_OnLowerLimit (CalibrationJob Job)
	{
		if (! StopIfMoving (true))
			return (false);

		bool bBackoff = false;

		int oldPosition;
		bool onLowerLimit = false;

		lock (this)
		{
			// oldPosition is in the coordinates before calibration and is shifted after zeroing.
			oldPosition = m_RawStatus.Position;
			onLowerLimit = ((m_InvertDirectionSimulated < 0) ? m_RawStatus.IsInUpperLimit : m_RawStatus.IsInLowerLimit);
		}

		bool wasOnLowerLimit = onLowerLimit;

		MTBScale contSpeedScale = m_ContinualSpeedScales[m_ContinualSpeedDefaultUnit];

		MTBScale posScale = m_SpeedScales[m_ContinualSpeedDefaultUnit];

		// The fast approach uses the continual speed converted to the speed scale, capped at the
		// hardware value for scaled 8000; the slow approach uses the start speed. Example: a
		// continual speed of 12000 scaled moves at the value for 8000.
		int maxInitSpeed8000 = posScale.GetADValue (8000);
		int maxSpeed = posScale.GetADValue (contSpeedScale.GetScaledValue (m_ContinualSpeed));
		int initSpeed = posScale.GetADValue (contSpeedScale.GetScaledValue (m_ContinualStartSpeed));
		int moveSpeed = ((maxSpeed > maxInitSpeed8000) ? maxInitSpeed8000 : maxSpeed);

		if (m_InvertDirectionSimulated < 0)
		{
			// for RMT testing mirror all speeds
			moveSpeed = -moveSpeed;
			initSpeed = -initSpeed;
		}

		// The application name chooses the speed-zero step with a wait of at least one second
		// below; other modules use StopIfMoving.
		bool isMac5000 = (m_Device.GetApplicationName() == "MAC5000");

		if (! onLowerLimit)
		{
			// start locator move towards lower limit with full speed
			if (! DoMove (-moveSpeed))
				return (false);

			// Up to 60 s toward the lower limit; an axis still moving afterwards did not reach it
			// in time.
			WaitSettled (60000);
			if (Job.m_QueryAbort)
				return (false);

			Thread.Sleep (m_MinDelayTime);
			if (Job.m_QueryAbort)
				return (false);

			RefreshRawStatus();

			lock (this)
			{
				// Still moving: stop and return to the start position, failing the calibration.
				if (m_RawStatus.IsMoving)
				{
					_DoStop ();
					bBackoff = true;
				}
				else
				{
					if (m_InvertDirectionSimulated < 0)
						onLowerLimit = m_RawStatus.IsInUpperLimit;
					else
						onLowerLimit = m_RawStatus.IsInLowerLimit;
				}
			}

			if (bBackoff)
			{
				WaitSettled (m_MaxStoppingTime);
				if (Job.m_QueryAbort)
					return (false);

				Thread.Sleep (m_MinDelayTime);
				if (Job.m_QueryAbort)
					return (false);

				lock (this)
				{
					if (! _DoSetPosition (oldPosition))
						return (false);

					m_TargetPosition = oldPosition;
					OnTargetPositionChanged (oldPosition);
				}

				WaitSettled (60000);

				// This path always returns false, whether or not the return move succeeded.
				return (false);
			}
		}

		// A second approach is needed if the axis started on the lower limit or, for that
		// application name, is on it now; first it moves off the limit at start speed.
		if (wasOnLowerLimit || (onLowerLimit & isMac5000))
		{
			if (isMac5000)
			{
				// DR0_R1.19-01: MAC5000 stops motor if passed direction is changed by sending of the same speed value

				// Motor Geschwindigkeit auf Null
				if (! DoMove (0))
					return (false);

				// eine Sekunde warten
				Thread.Sleep (Math.Max (m_MinDelayTime, 1000));
			}
		
			if (Job.m_QueryAbort)
				return (false);

			// start locator move towards upper limit with initial speed
			if (! DoMove (initSpeed))
				return (false);

			DateTime timeStart = DateTime.UtcNow;
			// Polls every 50 ms until the limit is left or 10 s have passed.
			while (true)
			{
				// wait 50 ms
				Thread.Sleep (50);
				if (Job.m_QueryAbort)
					return (false);

				lock (this)
				{
					RefreshRawStatus (TimeSpan.FromMilliseconds (10));

					if (m_InvertDirectionSimulated < 0)
						onLowerLimit = m_RawStatus.IsInUpperLimit;
					else
						onLowerLimit = m_RawStatus.IsInLowerLimit;
				}

				if (! onLowerLimit)
				{
					// limit left
					break;
				}

				// still on limit
				TimeSpan timeDelta = DateTime.UtcNow - timeStart;
				if (timeDelta.CompareTo (TimeSpan.FromMilliseconds (10000)) > 0)
					// max. 10000 ms
					break;
			}

			StopIfMoving (true);
			if (Job.m_QueryAbort)
				return (false);

			Thread.Sleep (Math.Max (m_MinDelayTime, 100));
			if (Job.m_QueryAbort)
				return (false);

			// Still on the limit after 10 s: read once more after the stop.
			if (onLowerLimit)
			{
				lock (this)
				{
					// refresh status to synchronize (at least) ourselves
					RefreshRawStatus();

					if (m_InvertDirectionSimulated < 0)
						onLowerLimit = m_RawStatus.IsInUpperLimit;
					else
						onLowerLimit = m_RawStatus.IsInLowerLimit;
				}
			}
		}

		// Slow approach back to the lower limit at start speed, waiting up to 15 s for the axis to
		// stop there.
		if (! onLowerLimit)
		{
			// not on lower limit -> move definitely toward lower limit
			if (! DoMove (-initSpeed))
				return (false);

			WaitSettled (15000);
			if (Job.m_QueryAbort)
				return (false);

			if (isMac5000)
			{
				// DR0_R1.19-01: MAC5000 stops motor if passed direction is changed by sending of the same speed value

				// Motor Geschwindigkeit auf Null
				if (! DoMove (0))
					return (false);

				// eine Sekunde warten
				Thread.Sleep (Math.Max (m_MinDelayTime, 1000));
			}
			else
			{
				StopIfMoving (true);
			}
			if (Job.m_QueryAbort)
				return (false);

			Thread.Sleep (m_MinDelayTime);
		}
	
		// calibrate zero
		int moveCalibrationOffset = 0;
		bool calSucceeded = false;

		// The zero is set at the current position; the offset between the new and previous
		// readings shifts oldPosition into the new coordinates. Example: start 5000, limit at
		// -20000, new reading 0, offset 20000, so the return target is 25000.
		lock (this)
		{
			int dummy;
			calSucceeded = _CalibrateOnCurrentPosition (0, out dummy);

			if (calSucceeded)
			{
				moveCalibrationOffset = m_RawStatus.Position - dummy;
				oldPosition += moveCalibrationOffset;
			}

			Job.m_CalibrationSucceeded = calSucceeded;
		}

		// An abort after zeroing still reports the calibration result and leaves the axis at the
		// limit.
		if (Job.m_QueryAbort)
			return (calSucceeded);
		
		if (calSucceeded)
		{
			// move to old position while we are still in a logical state
			lock (this)
			{
				if (! _DoSetPosition (oldPosition))
					return (false);
		
				if (Job.m_QueryAbort)
					return (calSucceeded);

				m_TargetPosition = oldPosition;
				OnTargetPositionChanged (oldPosition);
			}

			WaitSettled (60000);
		}

		return (calSucceeded);
	}

	/// <summary>
	/// Stops any motion and waits for it, then optionally applies the fast or smooth profile and
	/// sends the first target. Returns false, failing the command and ending the job, on
	/// communication error, stop timeout or abort, or when the idle axis is already at the target.
	/// </summary>
	private bool StartSetPosition (SetPositionJob Job)
	{
		bool bSucceeded = true;
		bool bStopped = false;

		lock (this)
		{
			RefreshRawStatus (TimeSpan.FromMilliseconds (20));
			if (m_RawStatus.CommunicationError)
				return (false);

			if (m_RawStatus.IsMoving)
			{
				bStopped = true;
				
				if (! m_RawStatus.IsStopping)
				{
					if (m_RawStatus.MoveSpeed != 0)
						bSucceeded = _DoMove (0);
					else
						bSucceeded = _DoStop();
					
					if (! bSucceeded)
						return (false);
				}
			}
			else if (Job.m_TargetPosition == m_RawStatus.Position)
			{
				// we are already there
				return (false);
			}
		}

		if (bStopped)
		{
			bSucceeded = WaitSettled (m_MaxStoppingTime);
			if (! bSucceeded)
				return (bSucceeded);

			Thread.Sleep (m_MinDelayTime);
		}

		lock (this)
		{
			SpeedProfile speedProfile = null;

			// Fast takes precedence over smooth; a requested profile that is not valid is ignored
			// and the current speeds stay.
			if ((Job.m_CmdSetMode & MTBCmdSetModes.fast) != MTBCmdSetModes.Default && 
				m_FastSpeedProfile.IsValid)
				speedProfile = m_FastSpeedProfile;
			else if ((Job.m_CmdSetMode & MTBCmdSetModes.USESMOOTHSPEED) != MTBCmdSetModes.Default && 
				m_SmoothSpeedProfile.IsValid)
				speedProfile = m_SmoothSpeedProfile;

			if (speedProfile != null)
				bSucceeded = _DoSetSpeedProfile (speedProfile);
	
			if (bSucceeded)
			{
				int targetPosition = Job.m_TargetPosition;

				// The first target overshoots by m_BacklashSteps when the axis comes from the
				// other side, so the final approach always runs the same way. Example: steps 150,
				// target 1000, position 200 gives 1150 first, then 1000 in FinishSetPosition; from
				// 2000 the move goes straight to 1000.
				if ((Job.m_CmdSetMode & MTBCmdSetModes.USEBACKLASH) != MTBCmdSetModes.Default)
				{
					int backlashPosition = Job.m_TargetPosition + m_BacklashSteps;

					if (m_BacklashSteps > 0)
					{
						if (m_RawStatus.Position < backlashPosition)
							Job.m_BacklashMove = true;
					}
					else if (m_BacklashSteps < 0)
					{
						if (m_RawStatus.Position > backlashPosition)
							Job.m_BacklashMove = true;
					}

					if (Job.m_BacklashMove)
						targetPosition = backlashPosition;
				}

				bSucceeded = _DoSetPosition (targetPosition);
			}

			if (! bSucceeded)
				return (bSucceeded);

			// The reported target is the requested one, not the overshoot.
			m_TargetPosition = Job.m_TargetPosition;
			OnTargetPositionChanged (Job.m_TargetPosition);
		}

		return (true);
	}

	/// <summary>
	/// For a backlash move: waits for the overshoot, pauses, sends the real target. Each wait uses
	/// m_SyncTimeout.
	/// </summary>
	private bool FinishSetPosition (SetPositionJob Job)
	{
		if (Job.m_BacklashMove)
		{
			bool bSucceeded = WaitSettled (m_SyncTimeout);
			if (bSucceeded)
			{
				Thread.Sleep (m_MinDelayTime);

				lock (this)
				{
					bSucceeded = _DoSetPosition (Job.m_TargetPosition);
				}
			}

			if (! bSucceeded)
				return (bSucceeded);
		}

		return WaitSettled (m_SyncTimeout);
	}

	/// <summary>
	/// A speed into an active limit is refused, though a stop already sent under the lock still
	/// takes effect. A speed move in the same direction changes speed on the fly; a direction
	/// change or a running position move is stopped and allowed to settle first.
	/// </summary>
	private bool StartMove (int speed)
	{
		bool bSucceeded = true;

		bool bAllowed = true;

		bool bStopped = false;

		lock (this)
		{
			RefreshRawStatus (TimeSpan.FromMilliseconds (20));
			if (m_RawStatus.CommunicationError)
				return (false);

			if (m_RawStatus.IsInLowerLimit && (speed < 0))
			{
				// lower limit -> does not allow us to move in that direction
				bAllowed = false;
			}
			else if (m_RawStatus.IsInUpperLimit && (speed > 0))
			{
				// upper limit -> does not allow us to move in that direction
				bAllowed = false;
			}

			if (m_RawStatus.IsMoving)
			{
				bool bDirectionChange;

				// Sign test on the product, done in long so large speeds cannot overflow; e.g.
				// 100000 × -100000 is -10^10, beyond Int32.
				bDirectionChange = ((long)m_RawStatus.MoveSpeed * speed) < 0;

				if (bDirectionChange)
				{
					// DR0_R1.19-01: MAC5000 stops motor if passed direction is changed by sending of the same speed value

					if (! m_RawStatus.IsStopping)
					{
						// still not ramping down -> ramp down first
						bSucceeded = _DoMove (0);
					}

					bStopped = true;
				}
				else
				{
					// A cached speed of 0 while moving means a position move, which the stop
					// command ends.
					if (m_RawStatus.MoveSpeed == 0)
					{
						if (! m_RawStatus.IsStopping)
							bSucceeded = _DoStop ();
		
						bStopped = true;
					}
				}
			}
		}

		if (! bSucceeded)
			return (false);

		if (! bAllowed)
			return (false);

		if (bStopped)
		{
			if (! WaitSettled (m_MaxStoppingTime))
				// max stopping time elapsed
				return (false);

			Thread.Sleep (m_MinDelayTime);
		}

		// now move by speed
		bSucceeded = DoMove (speed);
		
		return bSucceeded;
	}

	private bool ExecuteMove (MoveJob Job)
	{
		return WaitSettled (-1);
	}

	private bool DoStop()
	{
		lock (this)
		{
			return _DoStop();
		}
	}

	#endregion Protected members


	#region Public members

	//////////////////////////////////////////////////////////////////////////
	// Public members.
	//////////////////////////////////////////////////////////////////////////

	#region MTBCtrlComponent.

	// IsBusy
	public override bool IsBusy
	{
		// Without monitoring it refreshes the status, at most every 10 ms, and uses the raw busy
		// state; with monitoring it returns the busy state kept by DoReporting.
		get
		{
			bool isBusy;

			if (! IsMonitoring)
			{
				lock (this)
				{
					RefreshRawStatus (TimeSpan.FromMilliseconds (10));

					isBusy = m_RawStatus.IsBusy;
				}
			}
			else
				// status is updated by monitoring
				isBusy = (m_IsBusy != BusyState.NotBusy);

			return (isBusy);
		}
	}

	// OnPositionSettled
	public override void OnPositionSettled(int position)
	{
		base.OnPositionSettledRaw (position);

		BusyState prevBusy = this.IsBusyState;

		// switch off busy so we don't get into a "GetIsBusy" loop asking the stage...
		m_IsBusy = BusyState.NotBusy;

		// ... but ask others for busy (e.g. condensor, objective changer)
		m_Stage.UpdateSettled();

		// restore our busy status
		m_IsBusy = prevBusy;

		// switch off busy at component and stage level
		m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
		m_Stage.UpdateBusy(BusyState.NotBusy);
	}

	#endregion MTBCtrlComponent.

	#region MTBCtrlBase.

	// InitFromXML
	public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare )
	{
		if (log.IsDebugEnabled)
			log.Debug ("InitFromXML");

		// Base settings are read first; any failure here, including a missing StepSize or an
		// incomplete profile, is rethrown as a configuration MTBException naming the axis.
		base.InitFromXML( node, toCompare );

		try
		{
			XmlNode eNode;

			// refresh from configuration
			eNode = node[ "StepSize" ];
			m_StepSize = System.Double.Parse( eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture );

			// MinDelayTime and BacklashSteps are optional and parsed as unsigned numbers, so a
			// negative value fails parsing and raises the configuration error.
			eNode = node[ "MinDelayTime" ];
			if (eNode != null)
				m_MinDelayTime = (int)System.UInt32.Parse( eNode.InnerXml, System.Globalization.NumberStyles.Integer, 
					System.Globalization.CultureInfo.InvariantCulture );

			eNode = node[ "BacklashSteps" ];
			if (eNode != null)
				m_BacklashSteps = (int)System.UInt32.Parse( eNode.InnerXml, System.Globalization.NumberStyles.Integer, 
					System.Globalization.CultureInfo.InvariantCulture );

			eNode = node[ "FastSpeedProfile" ];
			if (eNode != null)
				m_FastSpeedProfile.InitFromXML (eNode);

			eNode = node[ "SmoothSpeedProfile" ];
			if (eNode != null)
				m_SmoothSpeedProfile.InitFromXML (eNode);

			// needed for simulation if "Module" not in xml
			base.InitSimulationComponent (node, new object[]{m_Device.SimulationDevice, (short)m_ModuleAddress});
		}
		catch( System.Exception e )
		{
			throw new MTBException( MTBResource.Instance.GetResString("errConfigFile"), MTBException.MTB_CONFIGURATION_ERROR, e, "AxisMac \"" + Name + "\"" );
		}

		// if configuration reset
		if( toCompare != null )
		{
			// On a configuration reset toCompare holds the previous settings; any differing value,
			// with profiles compared by value, sets ConfigurationHasChanged.
			MTBCtrlStageAxisMac rhs = (MTBCtrlStageAxisMac)toCompare;
			if( ( m_StepSize!=rhs.m_StepSize )
				|| ( m_MinDelayTime!=rhs.m_MinDelayTime )
				|| ( m_BacklashSteps!=rhs.m_BacklashSteps )
				|| ( m_FastSpeedProfile!=rhs.m_FastSpeedProfile )
				|| ( m_SmoothSpeedProfile!=rhs.m_SmoothSpeedProfile )
			)
			{
				ConfigurationHasChanged = true;
			}
		}
	}

	/// <summary>
	/// Optional stage-level percentages for the default profile; MaxSpeedPercent feeds the
	/// continual speed percentage. IsValid is left alone, and InitSpeedProfiles decides validity.
	/// </summary>
	public void InitFromStageXML(System.Xml.XmlNode node)
	{
		XmlNode eNode;

		eNode = node[ "StartSpeedPercent" ];
		if (eNode != null)
			m_DefaultSpeedProfile.StartSpeedPercent = System.Double.Parse(eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture);
		
		eNode = node[ "MaxSpeedPercent" ];
		if (eNode != null)
			m_DefaultSpeedProfile.ContinualSpeedPercent = System.Double.Parse(eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture);

		eNode = node[ "AccelerationPercent" ];
		if (eNode != null)
			m_DefaultSpeedProfile.AccelerationPercent = System.Double.Parse(eNode.InnerXml, System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The default profile becomes valid only if all three percentages are above zero; otherwise it
	/// copies the fast profile, and without one the method returns false.
	/// </summary>
	private bool InitSpeedProfiles()
	{
		if (m_DefaultSpeedProfile.StartSpeedPercent > 0 &&
			m_DefaultSpeedProfile.ContinualSpeedPercent > 0 &&
			m_DefaultSpeedProfile.AccelerationPercent > 0)
			m_DefaultSpeedProfile.IsValid = true;
		else if (m_FastSpeedProfile.IsValid)
			m_DefaultSpeedProfile.CopyFrom (m_FastSpeedProfile);
		else
			// no speed profile available
			return false;


		// Acceleration percentages 1.0 to 100.0 map onto hardware values 1 to 255.
		MTBWelratoAccelPercentScale accelScale = new MTBWelratoAccelPercentScale();
		accelScale.SetRange (1, 255, 1.0, 100.0);


		// For each speed, MaxSpeedPercent is set to the profile percentage and the hardware value
		// of the scale's maximum scaled speed is taken, giving that percentage of full speed at
		// the current step size.
		MTBWelratoSpeedScale adSpeedScale = new MTBWelratoContinualSpeedScale();
		adSpeedScale.PositionScaleFac = m_StepSize;

		if (m_SmoothSpeedProfile.IsValid)
		{
			adSpeedScale.MaxSpeedPercent = m_SmoothSpeedProfile.StartSpeedPercent;
			m_SmoothSpeedProfile.StartSpeed = adSpeedScale.GetADValue (adSpeedScale.MaxScaledValue);
			
			adSpeedScale.MaxSpeedPercent = m_SmoothSpeedProfile.ContinualSpeedPercent;
			m_SmoothSpeedProfile.ContinualSpeed = adSpeedScale.GetADValue (adSpeedScale.MaxScaledValue);

			m_SmoothSpeedProfile.Acceleration = accelScale.GetADValue (m_SmoothSpeedProfile.AccelerationPercent);
		}

		if (m_DefaultSpeedProfile.IsValid)
		{
			adSpeedScale.MaxSpeedPercent = m_DefaultSpeedProfile.StartSpeedPercent;
			m_DefaultSpeedProfile.StartSpeed = adSpeedScale.GetADValue (adSpeedScale.MaxScaledValue);
			
			adSpeedScale.MaxSpeedPercent = m_DefaultSpeedProfile.ContinualSpeedPercent;
			m_DefaultSpeedProfile.ContinualSpeed = adSpeedScale.GetADValue (adSpeedScale.MaxScaledValue);

			m_DefaultSpeedProfile.Acceleration = accelScale.GetADValue (m_DefaultSpeedProfile.AccelerationPercent);
		}

		if (m_FastSpeedProfile.IsValid)
		{
			adSpeedScale.MaxSpeedPercent = m_FastSpeedProfile.StartSpeedPercent;
			m_FastSpeedProfile.StartSpeed = adSpeedScale.GetADValue (adSpeedScale.MaxScaledValue);
			
			adSpeedScale.MaxSpeedPercent = m_FastSpeedProfile.ContinualSpeedPercent;
			m_FastSpeedProfile.ContinualSpeed = adSpeedScale.GetADValue (adSpeedScale.MaxScaledValue);

			m_FastSpeedProfile.Acceleration = accelScale.GetADValue (m_FastSpeedProfile.AccelerationPercent);
		}

		return (true);
	}

	// Init
	public override void Init()
	{
		// SETPOSITION always offers Synchronous and USEBACKLASH plus two fixed extra bits; fast
		// and smooth are added at the end only when their profiles are valid.
		base.Init ();

		m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.Synchronous |
													MTBCmdSetModes.USEBACKLASH |
													(MTBCmdSetModes)(0x02 | 0x40);

		// A non-default step size rescales the position scale's hardware range, rounding away from
		// zero. Example: scaled range -50000 to 50000 with step 0.25 gives -200000 to 200000.
		if (m_StepSize != 0.1)
		{
			MTBScale posScale = m_PositionScales[m_PositionDefaultUnit];
			if (posScale != null)
			{
				int adMax = (int)(posScale.MaxScaledValue / m_StepSize + 0.5);
				int adMin = (int)(posScale.MinScaledValue / m_StepSize - 0.5);

				posScale.SetScale (adMin, adMax, posScale.MinScaledValue, posScale.MaxScaledValue, false);
			}
		}

		// Without any speed profile the configuration is flagged as changed, and the speed scales
		// and extra modes are left unset.
		if (! InitSpeedProfiles())
		{
			ConfigurationHasChanged = true;
			return;
		}

		// set speed scale max speeds
		double maxSpeedPercent = -1;
		// Full speed of every speed scale is the fast profile's continual percentage if it is
		// valid, else the default one.
		if (m_FastSpeedProfile.IsValid)
			maxSpeedPercent = m_FastSpeedProfile.ContinualSpeedPercent;
		else
			maxSpeedPercent = m_DefaultSpeedProfile.ContinualSpeedPercent;

		MTBScale contSpeedScale = m_ContinualSpeedScales[m_ContinualSpeedDefaultUnit];
		if (contSpeedScale != null)
		{
			MTBWelratoSpeedScale adSpeedScale = (MTBWelratoSpeedScale)contSpeedScale.CustomScale;
			adSpeedScale.PositionScaleFac = m_StepSize;
			adSpeedScale.MaxSpeedPercent = maxSpeedPercent;
			contSpeedScale.CustomScale = adSpeedScale;
		}

		MTBScale contInitSpeedScale = m_ContinualStartSpeedScales[m_ContinualSpeedDefaultUnit];
		if (contInitSpeedScale != null)
		{
			MTBWelratoSpeedScale adSpeedScale = (MTBWelratoSpeedScale)contInitSpeedScale.CustomScale;
			adSpeedScale.PositionScaleFac = m_StepSize;
			adSpeedScale.MaxSpeedPercent = maxSpeedPercent;
			contInitSpeedScale.CustomScale = adSpeedScale;
		}

		MTBScale speedScale = m_SpeedScales[m_ContinualSpeedDefaultUnit];
		if (speedScale != null)
		{
			MTBWelratoSpeedScale adSpeedScale = (MTBWelratoSpeedScale)speedScale.CustomScale;
			adSpeedScale.PositionScaleFac = m_StepSize;
			adSpeedScale.MaxSpeedPercent = maxSpeedPercent;
			speedScale.CustomScale = adSpeedScale;
		}

		// add extra fast mode to set position command if fast speed profile available
		if (m_FastSpeedProfile.IsValid)
			m_AvailableCmdSetModes["SETPOSITION"] |= MTBCmdSetModes.fast;

		if (m_SmoothSpeedProfile.IsValid)
			m_AvailableCmdSetModes["SETPOSITION"] |= MTBCmdSetModes.USESMOOTHSPEED;
	}

	// InitFromHardware
	public override bool InitFromHardware()
	{
		// Base hardware init runs first; then only module addresses 1 and 2 are accepted.
		if (! base.InitFromHardware ())
			return false;

		// check validity of module address
		if ((m_ModuleAddress<1) || (m_ModuleAddress>2))
			return (false);

		try
		{
			// ReadModuleInfo sends commands to device that are only allowed in command mode. 
			// Therefore we don't switch on empty mode here, as we have just done it in base method
			if (! ((MTBCtrlDeviceMac)m_Device).ReadModuleInfo ((byte)m_ModuleAddress, out m_ModuleIdentification, 
				out m_Switches, out m_FirmwareVersion, out m_FirmwareDate))
			{
				// module not connected or not accessible -> configuration mismatch
				ConfigurationHasChanged = true;
				return (false);
			}

			if (m_ModuleIdentification.Contains("EMOT") == false)
			{
				// no axis -> configuration mismatch
				ConfigurationHasChanged = true;
				return (false);
			}

			if ((m_Switches & 0x80) != 0)
				m_ClosedLoopOnOff = MTBOnOff.On;
			else
				m_ClosedLoopOnOff = MTBOnOff.Off;

			byte upperLimitMask;
			byte lowerLimitMask;

			// The limit bit assignment depends on the application name, and switch bit 0x10 swaps
			// it again.
			if (m_Device.GetApplicationName() == "MAC6000")
			{
				upperLimitMask = 0x80;
				lowerLimitMask = 0x40;
			}
			else
			{
				upperLimitMask = 0x40;
				lowerLimitMask = 0x80;
			}

			if ((m_Switches & 0x10) != 0)
				m_RawStatus.SetLimitMask(upperLimitMask, lowerLimitMask);
			else
				m_RawStatus.SetLimitMask(lowerLimitMask, upperLimitMask);

			// init speed profile
			if (m_DefaultSpeedProfile.IsValid)
				_DoSetSpeedProfile (m_DefaultSpeedProfile);

			// Speeds are read back from the module instead of taken from the profile, so the cache
			// matches the hardware even if sending the profile failed.
			m_ContinualSpeed = ReadContinualSpeed();
			m_ContinualAcceleration = ReadContinualAcceleration();
			m_ContinualStartSpeed = ReadContinualStartSpeed();

			// The initial limit state is stored without raising events, so DoReporting reports
			// only later changes.
			RefreshRawStatus();

			m_Position = m_RawStatus.Position;
			m_HandwheelOnOff = (m_RawStatus.IsJoystickEnabled ? MTBOnOff.On : MTBOnOff.Off);

			// set initial limit detection
			if (m_RawStatus.IsInUpperLimit)
				m_IsOnLimit = MTBLimits.Upper;
			else if (m_RawStatus.IsInLowerLimit)
				m_IsOnLimit = MTBLimits.Lower;
			else
				m_IsOnLimit = MTBLimits.None;
		}
		catch
		{
			// Any exception while reading the hardware is treated as a configuration mismatch.
			ConfigurationHasChanged = true;
			TraceConfigChanged("Communication error", "", "");
			return (false);
		}

		return (true);
	}

	#endregion MTBCtrlBase.

	#region MTBCtrlAxis.

	// ReadOnOff
	protected override MTBOnOff ReadOnOff()
	{
		// no hardware command -> not switchable
		return (m_OnOff);
	}
	
	// ReadPosition
	public override int ReadPosition()
	{
		// Int32.MinValue is returned when read command 97 fails.
		int position = System.Int32.MinValue;

		byte[] answer;
		if( ((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand ((byte)m_ModuleAddress, (byte)97, (byte)3, out answer ) )
		{
			position = ((MTBCtrlDeviceMac)m_Device).LowLevelAnswerToInt32( answer );
		}

		return (position);
	}

	// UpdatePosition
	public override void UpdatePosition (int position)
	{
		// Measurement position is position minus device origin; e.g. position 1200 with origin 200
		// gives 1000. Events fire before the fields are stored, and the origin is reported on
		// every position update.
		OnPositionChanged (position);

		m_Position = position;

		m_DeviceMeasurementPosition = m_Position - m_DeviceMeasurementOrigin;

		OnMeasurementOriginChanged (m_DeviceMeasurementOrigin);
		OnMeasurementPositionChanged (m_DeviceMeasurementPosition);

		m_MeasurementOrigin = m_DeviceMeasurementOrigin;
		m_MeasurementPosition = m_DeviceMeasurementPosition;
	}

	// SetPositionCmd
	public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
	{
		// The set mode decides the profile, backlash handling and whether StartJob runs the whole
		// job on the calling thread.
		SetPositionJob Job = new SetPositionJob(this, mode, position);

		return StartJob (Job, mode, (timeout >= 0) ? timeout : m_SyncTimeout);
	}

	// MoveCmd
	public override bool MoveCmd (int speed)
	{
		// Mode 0 makes the move asynchronous: the call returns once the speed is sent, and a pool
		// thread waits for the end.
		MoveJob Job = new MoveJob (this, speed);

		return StartJob (Job, 0, -1);
	}

	// StopCmd
	public override bool StopCmd()
	{
		// Asynchronous stop; queueing it also flags any running job to abort.
		StopJob Job = new StopJob (this);

		return StartJob (Job, 0, m_MaxStoppingTime);
	}

	// StopCmd
	public override bool StopCmd (bool synchronous)
	{
		StopJob Job = new StopJob (this);

		return StartJob (Job, MTBCmdSetModes.Synchronous, m_MaxStoppingTime);
	}

	// ReadContinualSpeed
	public override int ReadContinualSpeed()
	{
		// Reads 2 bytes with command 115 and returns 0 if the read fails.
		UInt32 result = 0;

		byte[] answer;
		if( ((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand( (byte)m_ModuleAddress, (byte)115, (byte)2, out answer ) )
		{
			result = ((MTBCtrlDeviceMac)m_Device).LowLevelAnswerToUInt32( answer );
		}

		return ((int)result);
	}

	// SetContinualSpeedCmd
	public override bool SetContinualSpeedCmd(int speed)
	{
		// Sends the speed as 2 bytes with command 83.
		byte[] speedInt16 = ((MTBCtrlDeviceMac)m_Device).LowLevelInt32ToParameters (speed, 2);

		return ((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand((byte)m_ModuleAddress, (byte)83, speedInt16);
	}

	// ReadContinualStartSpeed
	public override int ReadContinualStartSpeed()
	{
		// Reads 2 bytes with command 114 and returns 0 if the read fails.
		UInt32 result = 0;

		byte[] answer;
		if( ((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand( (byte)m_ModuleAddress, (byte)114, (byte)2, out answer ) )
		{
			result = ((MTBCtrlDeviceMac)m_Device).LowLevelAnswerToUInt32( answer );
		}

		return ((int)result);
	}

	// SetContinualStartSpeedCmd
	public override bool SetContinualStartSpeedCmd(int speed)
	{
		byte[] speedInt16 = ((MTBCtrlDeviceMac)m_Device).LowLevelInt32ToParameters( speed, 2);

		return ((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand((byte)m_ModuleAddress, (byte)82, speedInt16);
	}

	// ReadContinualAcceleration
	public override int ReadContinualAcceleration()
	{
		// Reads 1 byte with command 113 and returns 0 if the read fails.
		UInt32 result = 0;

		byte[] answer;
		if( ((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand( (byte)m_ModuleAddress, (byte)113, (byte)1, out answer ) )
		{
			result = ((MTBCtrlDeviceMac)m_Device).LowLevelAnswerToUInt32( answer );
		}

		return ((int)result);
	}
	
	// SetContinualAccelerationCmd
	public override bool SetContinualAccelerationCmd(int accel)
	{
		byte[] accelInt8 = ((MTBCtrlDeviceMac)m_Device).LowLevelInt32ToParameters (accel, 1);

		return ((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand((byte)m_ModuleAddress, (byte)81, accelInt8);
	}

	// ReadLoadWork
	protected override MTBLoadWorkPosition ReadLoadWork()
	{
		// has no loadwork
		return (MTBLoadWorkPosition.LOAD);
	}

	// CalibrateCmd
	protected override bool CalibrateCmd (MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
	{
		// Synchronize zeros the current position in place, without a reference move.
		if (calMode == MTBCalibrationModes.SYNCHRONIZE)
		{
			lock (this)
			{
				// ideally we would ramp up to full speed and stop exactly at lower limit to synchronize
				int dummy;
				_CalibrateOnCurrentPosition (0, out dummy);

				OnCalibrationChanged (MTBCalibrationModes.SYNCHRONIZE);
				m_CalibrationMode = MTBCalibrationModes.SYNCHRONIZE;

				return (true);
			}
		}
		else if (calMode == MTBCalibrationModes.calibration)
		{
			// Full calibration runs as a job, and cmdMode decides whether it runs on the calling
			// thread.
			CalibrationJob Job = new CalibrationJob (this, calMode);

			return StartJob (Job, cmdMode, (timeout >= 0) ? timeout : (2 * m_SyncTimeout));
		}
		else
			// no nothing for other modes
			return (false);
	}

	// SetMeasurementPositionCmd
	protected override bool SetMeasurementPositionCmd (int position)
	{
		// After the base call, the device origin and measurement position are reported and copied
		// to the public fields under the lock.
		lock (this)
		{
			base.SetMeasurementPositionCmd (position);

			OnMeasurementOriginChanged (m_DeviceMeasurementOrigin);
			OnMeasurementPositionChanged (m_DeviceMeasurementPosition);

			m_MeasurementOrigin = m_DeviceMeasurementOrigin;
			m_MeasurementPosition = m_DeviceMeasurementPosition;
		}

		return (true);
	}
	
	// SetMeasurementOriginCmd
	protected override bool SetMeasurementOriginCmd (int origin)
	{
		lock (this)
		{
			base.SetMeasurementOriginCmd (origin);

			OnMeasurementOriginChanged (m_DeviceMeasurementOrigin);
			OnMeasurementPositionChanged (m_DeviceMeasurementPosition);

			m_MeasurementOrigin = m_DeviceMeasurementOrigin;
			m_MeasurementPosition = m_DeviceMeasurementPosition;
		}

		return (true);
	}

	// SetHandwheelOnOffCmd
	protected override bool SetHandwheelOnOffCmd(MTBOnOff onOff)
	{
		// Returns false without sending when the state is already the requested one; command 74 is
		// sent for On and 75 for Off.
		if (! base.SetHandwheelOnOffCmd (onOff))
			return (false);

		lock (this)
		{
			// report state changed only if it really changed
			if (onOff == m_HandwheelOnOff)
				return (false);

			if (! ((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand ((byte)m_ModuleAddress, 
				(byte)((onOff == MTBOnOff.On) ? 74 : 75), null))
			{
				m_RawStatus.SetCommunicationError();
				return false;
			}

			OnHandwheelOnOffChanged (onOff);
			m_HandwheelOnOff = onOff;
		}

		return (true);
	}

	/// <summary>
	/// Reads the hardware status directly, without the lock or the refresh throttle.
	/// </summary>
	protected override MTBOnOff ReadHandwheelOnOff()
	{
		RefreshRawStatus();

		return (m_RawStatus.IsJoystickEnabled ? MTBOnOff.On : MTBOnOff.Off);
	}

	#endregion MTBCtrlAxis.

	#region MTBCtrlWorkThread methods.

	/// <summary>
	/// Monitoring-thread callback: refresh, report, then wake every thread blocked in WaitSettled;
	/// exceptions are swallowed so none leaves this method.
	/// </summary>
	public override void DoStatusMonitoring()
	{
		try
		{
			lock (this)
			{
				RefreshRawStatus();
				
				DoReporting (false);

				Monitor.PulseAll (this);
			}
		}
		catch (System.Exception)
		{
		}
	}

	/// <summary>
	/// Reports the cached position only, with no hardware read.
	/// </summary>
	public override void DoPositionChangedMonitoring()
	{
		try
		{
		lock (this)
		{
			UpdatePosition (m_RawStatus.Position);
		}
		}
		catch (System.Exception)
		{
		}
	}

	#endregion MTBCtrlWorkThread methods.

	#endregion Public members

}
}
