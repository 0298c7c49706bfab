/*
 * Exposes a real-time controller's scan-job API to the MTB layer by forwarding calls to a COM
 * wrapper taken from the MTBRTCtrlRTWrapperManager singleton. InitFromHardware stores that
 * wrapper, or IsInitialized picks it up later, and every wrapper-level call checks for it first,
 * so calls made before a wrapper exists do nothing and return neutral values. Per-job settings go
 * through a second reference that SetScanJobInterface chooses from a task index and a job index;
 * until a selection succeeds, those methods do nothing and raise no error. Marker notifications
 * from the manager are passed on to this object's own event, one subscriber at a time.
 */
using System;
using System.Xml;
using MTBApi = ZENLELIO.MTB.Api;
using Interop.RTWrapperLib;
using MTBPALCOMM = Interop.RTWrapperLib;
using System.Threading;
using System.Xml.Serialization;
using log4net;
using System.Reflection;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Wrapper-level methods catch and log exceptions. The two array-size setters rethrow them,
	/// while the getters return 0, null or -1.0 instead. The per-job methods have no try block, so
	/// errors from the selected job reach the caller.
	/// </summary>
	[Serializable]
	public class MTBRTCtrlScanJobManager: MTBCtrlComponent, MTBApi.IMTBRTCtrlScanJobManager, MTBApi.IMTBRTInterfaceBoardInformation
	{
		#region Logging
		/// <summary>
		/// The private logging instance.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region Members
		/// <summary>
		/// The real-time wrapper interface.
		/// </summary>
		private IRealtimeControllerWrapper m_RTWrapper = null;

		/// <summary>
		/// Set only by InitFromXML from the BaseClock element. It is 0 until that element is read,
		/// and becomes 0 if the element holds text that is not a long integer.
		/// </summary>
		private long baseClock;

		/// <summary>
		/// The currently selected scan job interface.
		/// </summary>
		private IAimRealtimeControllerScanJob m_RtScanJob;
		#endregion

		#region BaseClock
		public long BaseClock
		{
			get
			{
				return baseClock;
			}
		}
		#endregion

		#region MTBRTCtrlScanJobManager
		/// <summary>
		/// Clears two base-class flags. The component starts with no wrapper reference and no
		/// selected scan job.
		/// </summary>
		public MTBRTCtrlScanJobManager(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29 = false;
			m_UseMonitoringThreads = false;
		}
		#endregion

		#region ~MTBRTCtrlScanJobManager
		/// <summary>
		/// The destructor.
		/// </summary>
		~MTBRTCtrlScanJobManager()
		{
			// Detaches Instance_OnMarkerReceived from the manager's marker event when a wrapper is
			// held or can be fetched now.
			if (IsInitialized())
			{
				MTBRTCtrlRTWrapperManager.Instance.OnMarkerReceivedEvent -= Instance_OnMarkerReceived;
			}
		}
		#endregion

		#region Members
		/// <summary>
		/// Shared zero-length array that SetScanLine puts in place of null coordinate arrays, so
		/// the length check and the interop call always get a non-null array.
		/// </summary>
		readonly double[] m_cDouble = new double[0];
		#endregion

		#region IsInitialized
		/// <summary>
		/// Tests whether this instance is initialized or not.
		/// </summary>
		/// <returns><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</returns>
		public bool IsInitialized()
		{
			// The wrapper is fetched lazily. If InitFromHardware never stored it, the manager's
			// current wrapper is taken here and kept for later calls. Each not-initialised call
			// logs at debug level, so this message can repeat often while the manager has no
			// wrapper.
			bool isInitialized = m_RTWrapper != null;
			if (!isInitialized)
			{
				log.Debug("MTBRTCtrlScanJobManager::IsInitialized() not intialised.");
				if(MTBRTCtrlRTWrapperManager.Instance.RTWrapper != null)
				{
					m_RTWrapper = MTBRTCtrlRTWrapperManager.Instance.RTWrapper;
				}
				isInitialized = m_RTWrapper != null;
			}
			return isInitialized;
		}
		#endregion

		#region SetScanTaskArraySize
		public void SetScanTaskArraySize( int iSize )
		{
			try
			{
				if (IsInitialized())
				{
					// Does nothing without a wrapper. Wrapper errors are logged and rethrown,
					// unlike GetScanTaskArraySize, which swallows them.
					m_RTWrapper.SetScanTaskArraySize( iSize );
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::SetScanTaskArraySize() caused exception: '" + ex.Message + "'!", ex);
				throw;
			}
		}
		#endregion

		#region GetScanTaskArraySize
		public int GetScanTaskArraySize()
		{
			try
			{
				if (IsInitialized())
				{
					// Returns 0 both when no wrapper is available and when the wrapper throws, so
					// a caller cannot tell an empty array from a failure.
					return m_RTWrapper.GetScanTaskArraySize();
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::GetScanTaskArraySize() caused exception: '" + ex.Message + "'!", ex);
			}
			return 0;
		}
		#endregion

		#region SetScanJobArraySize
		public void SetScanJobArraySize( int indexTask, int iSize )
		{
			try
			{
				if (IsInitialized())
				{
					// Sizes the job array of one task and follows the same rethrow rule as
					// SetScanTaskArraySize.
					m_RTWrapper.SetScanJobArraySize( indexTask, iSize );
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::SetScanJobArraySize() caused exception: '" + ex.Message + "'!", ex);
				throw;
			}
		}
		#endregion

		#region GetScanJobArraySize
		public int GetScanJobArraySize( int indexTask )
		{
			try
			{
				if (IsInitialized())
				{
					return m_RTWrapper.GetScanJobArraySize( indexTask );
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::GetScanJobArraySize() caused exception: '" + ex.Message + "'!", ex);
			}
			return 0;
		}
		#endregion

		#region GetScanJobInterface
		IAimRealtimeControllerScanJob GetScanJobInterface( int indexTask, int indexJob )
		{
			try
			{
				if (IsInitialized())
				{
					// The 'as' cast yields null if the returned object does not implement
					// IAimRealtimeControllerScanJob. Null is also returned without a wrapper or
					// after an exception, and SetScanJobInterface treats all three cases alike.
					return m_RTWrapper.GetScanJob( indexTask, indexJob ) as IAimRealtimeControllerScanJob;
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::GetScanJobInterface() caused exception: '" + ex.Message + "'!", ex);
			}
			return null;
		}
		#endregion

		#region TimeStamp
		public double TimeStamp
		{
			get
			{
				if (!IsInitialized())
				{
					// -1.0 means no wrapper is available. Otherwise the time is read from the
					// wrapper's asynchronous-control object.
					return -1.0;
				}
				var ctrl = m_RTWrapper.AsynchronControl() as MTBPALCOMM.IAimRealtimeControllerAsynchronControl;
				return ctrl.GetTime();
			}
		}
		#endregion

		#region InitFromXML
		public override void InitFromXML(XmlNode node,MTBCtrlIdent toCompare)
		{
			if( null == node )
			{
				// A null node returns before base.InitFromXML, so neither the base settings nor
				// BaseClock change.
				return;
			}

			if( log.IsDebugEnabled )
			{
				log.Debug( "InitFromXML - MTBRTCtrlScanJobManager" );
			}

			base.InitFromXML(node,toCompare);

			// A missing element keeps the current baseClock. '8000' gives 8000, and an unparsable
			// value such as '12a' gives 0.
			if (node["BaseClock"] != null && !long.TryParse(node["BaseClock"].InnerText, out baseClock))
			{
				baseClock = 0;
			}
		}
		#endregion

		#region InitFromHardware
		public override bool InitFromHardware()
		{
			if( log.IsDebugEnabled )
			{
				log.Debug( "InitFromHardware - MTBRTCtrlScanJobManager" );
			}

			bool ret = base.InitFromHardware();
			if (ret)
			{
				//only if interface device is available refresh UserData
				if ((m_Device.Accessibility & MTBApi.MTBAccessibility.Available) != 0)
				{
					// The wrapper is stored and the marker subscription made only when the base
					// init succeeded and the device's Accessibility has the Available flag. On
					// other paths IsInitialized can still fetch the wrapper later, but nothing
					// subscribes to markers then.
					m_RTWrapper = MTBRTCtrlRTWrapperManager.Instance.RTWrapper;
					MTBRTCtrlRTWrapperManager.Instance.OnMarkerReceivedEvent += Instance_OnMarkerReceived;
					return ret;
				}
			}
			else
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("MTBRTCtrlScanJobManager.InitFromHardware() failed!");
				}
			}
			// Every path returns the base result; the available-device branch differs only in its
			// side effects.
			return ret;
		}
		#endregion

		/// <summary>
		/// Occurs when [on marker received event].
		/// </summary>
		[field: NonSerialized]
		public event MTBApi.MarkerReceivedHandler OnMarkerReceivedEvent;

		/// <summary>
		/// Passes a marker number and its time from the manager to this object's subscribers. Each
		/// handler goes separately to AsyncHelper.FireAndForgetRaw with both arguments. If that
		/// call throws, only that handler is removed and the exception is traced. GetInvocationList
		/// returns an array, so removing a handler inside the loop does not disturb the iteration.
		/// </summary>
		private void Instance_OnMarkerReceived(int iMarker, double dTime)
		{
			if (OnMarkerReceivedEvent != null)
			{
				foreach (var handler in OnMarkerReceivedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForgetRaw(handler, iMarker, dTime);
					}
					catch (Exception ex)
					{
						OnMarkerReceivedEvent -= (handler as MTBApi.MarkerReceivedHandler);
						AsyncHelper.TraceEventException(ex, OnMarkerReceivedEvent);
					}
				}
			}
		}
        
		#region Dispose
		/// <summary>
		/// Releases the unmanaged resources used by the MTBRTCtrlScanJobManager and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Dispose - MTBRTCtrlScanJobManager");
				}
			}
			catch (Exception ex)
			{
				log.Debug("Dispose() caused exception: '" + ex.Message + "'!");
			}
			finally
			{
				// base.Dispose runs in finally, so a failure while logging cannot skip the base
				// cleanup.
				base.Dispose(disposing);
			}
		}
		#endregion

		#region MTBRTScanJob100kHz - IMTBRTCtrlScanJobManager
		/// <summary>
		/// -1 in both indexes means no scan job is selected. SetScanJobInterface is the only method
		/// that writes them.
		/// </summary>
		private int m_CurentScanTaskIndex = -1;

		private int m_CurrentScanJobIndex = -1;

		/// <summary>
		/// Reports the indexes of the last successful SetScanJobInterface call, or -1 and -1 if the
		/// last selection failed or none was made.
		/// </summary>
		public void GetCurrentIndexes(out int currentScanTaskIndex, out int currentScanJobIndex)
		{
			currentScanTaskIndex = this.m_CurentScanTaskIndex;
			currentScanJobIndex  = this.m_CurrentScanJobIndex;
		}
				
		public MTBApi.MTBRTScanJobStatus WaitForNextGrabBuffer(double timeout, out int validBytes, out byte[] grabBuffer, out int timestamps, out int marker )
		{
			// The outputs are preset so they are defined on every return path. Without a wrapper
			// the method returns Done with validBytes 0 and grabBuffer null, so Done alone does
			// not promise data.
			validBytes = 0;
			grabBuffer = null;
			timestamps = 0;
			marker     = 0;

			try
			{
				if (IsInitialized())
				{
					m_RTWrapper.WaitForNextGrabBuffer(timeout, out validBytes, out grabBuffer, out timestamps, out marker);
				}
			}
			catch( System.Runtime.InteropServices.COMException com )
			{
				// The timeout HRESULT is turned into Timeout without logging. Any other COM error,
				// and any other exception, is logged and reported as Error.
				if( com.ErrorCode == -2147483638)// 0x8000000A - The timeout has expired.
				{
					return MTBApi.MTBRTScanJobStatus.Timeout;
				}
				log.Error("MTBRTCtrlScanJobManager::WaitForNextGrabBuffer() caused com exception: '" + com.Message + "'!", com);
				return MTBApi.MTBRTScanJobStatus.Error;
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::WaitForNextGrabBuffer() caused exception: '" + ex.Message + "'!", ex);
				return MTBApi.MTBRTScanJobStatus.Error;
			}
			return MTBApi.MTBRTScanJobStatus.Done;
		}
		
		/// <summary>
		/// Errors are logged and swallowed, so the caller is never told that a release failed.
		/// </summary>
		public void ReleaseGrabBuffer(int bytes )
		{
			try
			{
				if (IsInitialized())
				{
					m_RTWrapper.ReleaseGrabBuffer(bytes);
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::ReleaseGrabBuffer() caused exception: '" + ex.Message + "'!", ex);
			}
		}
		
		public int GetNumberTimestamps()
		{
			try
			{
				if (IsInitialized())
				{
					// 0 is returned both without a wrapper and after an error.
					return m_RTWrapper.GetNumberTimestamps();
				}
				return 0;
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::GetNumberTimestamps() caused exception: '" + ex.Message + "'!", ex);
				return 0;
			}
		}
		
		public void GetNextTimestamp(out double timestamp)
		{
			try
			{
				if (IsInitialized())
				{
					// The language requires timestamp to be assigned on every path. The else
					// branch and the catch branch do this with -1.0, which marks no wrapper or a
					// failed read.
					m_RTWrapper.GetNextTimestamp(out timestamp);
				}
				else
				{
					timestamp = -1.0;
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::GetNextTimestamp() caused exception: '" + ex.Message + "'!", ex);
				timestamp = -1.0;
			}
		}
		
		/// <summary>
		/// The four Cleanup*Buffer methods share one pattern: they do nothing without a wrapper,
		/// and errors are logged, not passed on. None of them needs a selected scan job.
		/// </summary>
		public void CleanupTimestampBuffer()
		{			
			try
			{
				if (IsInitialized())
				{
					m_RTWrapper.CleanupTimestampBuffer();
				}
			}
			catch( Exception ex )
			{
				log.Error("MTBRTCtrlScanJobManager::CleanupTimestampBuffer() caused exception: '" + ex.Message + "'!", ex);
			}
		}
		
		public void CleanupAdcBuffers()
		{
			try
			{
				if (IsInitialized())
				{
					m_RTWrapper.CleanupAdcBuffers();
				}
			}
			catch (Exception ex)
			{
				log.Error("MTBRTCtrlScanJobManager::CleanupAdcBuffers() caused exception: '" + ex.Message + "'!", ex);
			}
		}
		
		public void CleanupGrabBuffers()
		{
			try
			{
				if (IsInitialized())
				{
					m_RTWrapper.CleanupGrabBuffers();
				}
			}
			catch (Exception ex)
			{
				log.Error("MTBRTCtrlScanJobManager::CleanupGrabBuffers() caused exception: '" + ex.Message + "'!", ex);
			}
		}
		
		public void CleanupMarkerBuffer()
		{
			try
			{
				if (IsInitialized())
				{
					m_RTWrapper.CleanupMarkerBuffer();
				}
			}
			catch (Exception ex)
			{
				log.Error("MTBRTCtrlScanJobManager::CleanupMarkerBuffer() caused exception: '" + ex.Message + "'!", ex);
			}
		}
		
		public void GetTimestamps(out double[] timestamps)
		{
			try
			{
				if (IsInitialized())
				{
					// Returns straight after a successful read, so the empty-array fallback below
					// applies only without a wrapper or after an exception.
					m_RTWrapper.GetTimestamps(out timestamps);
					return;
				}
			}
			catch (Exception ex)
			{
				log.Error("MTBRTCtrlScanJobManager::GetTimestamps() caused exception: '" + ex.Message + "'!", ex);
			}
			timestamps = new double[0];
		}

		public void ForceMarkerPolling()
		{
			try
			{
				if (IsInitialized())
				{
					// Polling is forced through the manager singleton, not the stored wrapper. The
					// wrapper check only decides whether the call is made.
					MTBRTCtrlRTWrapperManager.Instance.ForcePolling() ;
				}
			}
			catch (Exception ex)
			{
				log.Error("MTBRTCtrlScanJobManager::ForceMarkerPolling() caused exception: '" + ex.Message + "'!", ex);
			}
		}
		
		public bool SetScanJobInterface(int indexScanTask, int indexScanJob)
		{
			 // The selection is replaced even on failure. A null result clears m_RtScanJob and
			 // resets both indexes to -1, so every per-job method below does nothing until a later
			 // call succeeds.
			 m_RtScanJob = GetScanJobInterface(indexScanTask, indexScanJob);
			 if (m_RtScanJob == null)
			 {
				 m_CurentScanTaskIndex = -1;
				 m_CurrentScanJobIndex = -1;
				 return false;
			 }
			 m_CurentScanTaskIndex = indexScanTask;
			 m_CurrentScanJobIndex = indexScanJob;
			 return true;
		}

		public void ConfigureEvent( MTBApi.MTBRTScanJobEventSource EventSource, int Index, int StackNumber, int StackNumberRepeat, double TimeInterval, MTBApi.MTBRTScanJobEventAction EventActionFlags, double ActionTimeInterval, int ActionTriggerOutArraySize, int[] ActionTriggerOutArray, int TriggerPosition, int ActionReportMarker, int ScanJob, int Task, int lSoftwareTrigger, MTBApi.MTBRTScanJobInterruptMode InterruptMode, MTBApi.MTBRTScanJobTriggerPort eTriggerPort, string TriggerCommand )
		{
			// With no job selected, the configuration is dropped without an error. The MTBApi
			// enums are cast by numeric value to the interop enums, so their values must match,
			// and EventActionFlags is passed as a plain int.
			if (m_RtScanJob != null)
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("ConfigureEvent Source={0}, Index={1}", EventSource.ToString(), Index);
				}

				// ActionTriggerOutArray is passed by ref on the local parameter, so anything the
				// call writes back to that reference does not reach the caller's variable. The
				// same holds for the other methods here that pass arrays by ref.
				m_RtScanJob.ConfigureEvent((enumRtEventSource)EventSource, Index, StackNumber, StackNumberRepeat, TimeInterval, (int)EventActionFlags, ActionTimeInterval, ActionTriggerOutArraySize, ref ActionTriggerOutArray, TriggerPosition, ActionReportMarker, ScanJob, Task, lSoftwareTrigger, (enumRtScanJobInterruptMode)InterruptMode, (enumTriggerPort)eTriggerPort, TriggerCommand );
			}
		}

		public void EnableAttenuator( int ListIndex, int Track, int ArraySize, int[] Enable)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.EnableAttenuator(ListIndex, Track, ArraySize, ref Enable );
			}
		}

		public void EnableCamera( int Track, int Camera, int lPixels, Boolean Enabled)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.EnableCamera(Track, Camera, lPixels, Enabled);
			}
		}

		public void EnableDetector( int Track, int Detector, Boolean Enabled)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.EnableDetector(Track, Detector, Enabled);
			}
		}

		public void EnableTrack(int Track, Boolean Enabled)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.EnableTrack(Track, Enabled);
			}
		}		
		
		public void EndMultiPropertyTransfer( int Marker )
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.EndMultiPropertyTransfer(Marker);
			}
		}
		
		public void ScanDemand()
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.ScanDemand();
			}
		}

		public void SetAdcAcquisitionMode( int Adc, MTBApi.MTBRTScanJobAdcAcquisitionMode Mode )
		{
			if (m_RtScanJob != null)
			{
				// Mode is cast by numeric value to the interop enum, so both enums must keep
				// matching values.
				m_RtScanJob.SetAdcAcquisitionMode(Adc, (enumRtAdcAcquisitionMode)Mode);
			}
		}

		public void SetAmplifierGain(int Track, int Detector, double Gain)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAmplifierGain(Track, Detector, Gain);
			}
		}

		public void SetAmplifierGainIncrementZ(int Track, int Detector, double GainIncrement)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAmplifierGainIncrementZ(Track, Detector, GainIncrement);
			}
		}

		public void SetAmplifierGainZCorrection(int lTrackNo, int lDetectorNo, int lPlanesCount, float[] pfAmplifierGainMultiplicator)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAmplifierGainZCorrection(lTrackNo, lDetectorNo, lPlanesCount, ref pfAmplifierGainMultiplicator);
			}
		}

		public void SetAmplifierOffset(int Track, int Detector, double Offset)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAmplifierOffset(Track, Detector, Offset);
			}
		}

		public void SetAmplifierOffsetIncrementZ(int Track, int Detector, double OffsetIncrement)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAmplifierOffsetIncrementZ(Track, Detector, OffsetIncrement);
			}
		}

		public void SetAmplifierOffsetZCorrection(int lTrackNo, int lDetectorNo, int lPlanesCount, float[] pfAmplifierOffsetSummand)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAmplifierOffsetZCorrection(lTrackNo, lDetectorNo, lPlanesCount, ref pfAmplifierOffsetSummand);
			}
		}

		public void SetAttenuatorIncrementZ(int ListIndex, int Track, int ArraySize, double[] PowerIncrement)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAttenuatorIncrementZ(ListIndex, Track, ArraySize, ref PowerIncrement);
			}
		}

		public void SetAttenuatorListSize(int Size)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAttenuatorListSize(Size);
			}
		}

		public void SetAttenuatorPower(int ListIndex, int Track, int ArraySize, double[] Power)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAttenuatorPower(ListIndex, Track, ArraySize, ref Power);
			}
		}

		public void SetAttenuatorZCorrection(int lTrackNo, int lAttenuatorNo, int lRoiListIndex, int lPlanesCount, float[] pfIlluminationMultiplicator)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetAttenuatorZCorrection(lTrackNo, lAttenuatorNo, lRoiListIndex, lPlanesCount, ref pfIlluminationMultiplicator);
			}
		}

		public void SetInterleaveY(int Interleave)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetInterleaveY(Interleave);
			}
		}

		public void SetLineDataProcessing(MTBApi.MTBRTScanJobDataProcessingMode Mode, int BytesPerSample, int RightShift, int Count)
		{
			if (m_RtScanJob != null)
			{
				// Mode is cast by numeric value; BytesPerSample, RightShift and Count are passed
				// on unchecked.
				m_RtScanJob.SetLineDataProcessing((enumRtDataProcessingMode)Mode, BytesPerSample, RightShift, Count);
			}
		}

		public void SetLineThickness( double Thickness)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetLineThickness(Thickness);
			}
		}

		public void SetNumberTracks(int NumberTracks)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetNumberTracks(NumberTracks);
			}
		}

		public void SetPhotonCounting( int Track, int Detector, bool PhotonCounting)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetPhotonCounting(Track, Detector, PhotonCounting);
			}
		}

		public void SetRepeatT(int RepeatT)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetRepeatT(RepeatT);
			}
		}

		public void SetRepeatTElevationMap(int lRepeatT, double[] pdElevations)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetRepeatTElevationMap(lRepeatT, ref pdElevations);
			}
		}

		public void SetRepeatZ(int RepeatZ)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetRepeatZ(RepeatZ);
			}
		}

		public void SetResumeMarker( int Marker)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetResumeMarker(Marker);
			}
		}

		public void SetRoiMaskLine( int ListIndex, int ArraySize, int[] Pixels, int[] AttenuatorListIndexes)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetRoiMaskLine(ListIndex, ArraySize, ref Pixels, ref AttenuatorListIndexes);
			}
		}

		public void SetRoiMaskLineArraysSize(int Size)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetRoiMaskLineArraysSize(Size);
			}
		}

		public void SetRtScannerSuperSampling(int lSuperSampling, double dStep)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetRtScannerSuperSampling(lSuperSampling, dStep);
			}
		}
		
		public void SetSPIMultiplexer( int Track, int Detector, int InputChannels )
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetSPIMultiplexer(Track, Detector, InputChannels);
			}
		}

		public void SetScanAmplitude(double AmplitudeX, double AmplitudeY, double AmplitudeZ)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanAmplitude(AmplitudeX, AmplitudeY, AmplitudeZ);
			}
		}

		public void SetScanFieldSize(int PixelsX, int PixelsY, int PixelsZ, int PixelsT)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanFieldSize(PixelsX, PixelsY, PixelsZ, PixelsT);
			}
		}

		public void SetScanLine( MTBApi.MTBRTScanJobScanLineMode Mode, int ArraySize, double[] X, double[] Y, double[] Z )
		{
			if (m_RtScanJob != null)
			{
				// A null coordinate array becomes the shared empty array, so a null axis is
				// accepted only when ArraySize is 0. Example: ArraySize 3, with X and Z of length
				// 3 and Y null, gives Y length 0; since 0 != 3, ArgumentException is thrown before
				// the job is called.
				var tempX = X ?? m_cDouble;
				var tempY = Y ?? m_cDouble;
				var tempZ = Z ?? m_cDouble;
				if ((tempX.Length != ArraySize) || (tempY.Length != ArraySize) || (tempZ.Length != ArraySize))
				{
					throw new ArgumentException( "Size of all arrays must be equal to 'ArraySize'!" );
				}
				// tempX, tempY and tempZ are locals, so a reference written back through ref
				// changes neither the caller's arrays nor m_cDouble.
				m_RtScanJob.SetScanLine((enumRtScanLineMode)Mode, ArraySize, ref tempX, ref tempY, ref tempZ);
			}
		}

		public void SetScanNutation( double Nutation)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanNutation(Nutation);
			}
		}

		public void SetScanOffsetXY(double OffsetX, double OffsetY)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanOffsetXY(OffsetX, OffsetY);
			}
		}

		public void SetScanOffsetZ(double OffsetZ)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanOffsetZ(OffsetZ);
			}
		}

		public void SetScanPixelPeriod(double PixelPeriod)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanPixelPeriod(PixelPeriod);
			}
		}

		public void SetScanRotation( double Rotation)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanRotation(Rotation);
			}
		}

		public void SetScanner(int ScannerX, int ScannerY, int ScannerZ)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScanner(ScannerX, ScannerY, ScannerZ);
			}
		}

		public void SetScannerOnlineCalibration( Boolean Enable)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetScannerOnlineCalibration(Enable);
			}
		}

		public void Cleanup()
		{
			if (m_RtScanJob != null)
			{
				// Calls the selected job's own Cleanup. Unlike the Cleanup*Buffer methods, it
				// needs a selected job and has no exception handling.
				m_RtScanJob.Cleanup();
			}
		}

		public void SetSpeedOptimizationMode( MTBApi.MTBRTScanJobScanOptimizationMode ModeX, MTBApi.MTBRTScanJobScanOptimizationMode ModeY, MTBApi.MTBRTScanJobScanOptimizationMode ModeZ )
		{
			if (m_RtScanJob != null)
			{
				// Each axis mode is cast by numeric value to the interop optimisation enum.
				m_RtScanJob.SetSpeedOptimizationMode((enumRtScanOptimizationMode)ModeX, (enumRtScanOptimizationMode)ModeY, (enumRtScanOptimizationMode)ModeZ);
			}
		}

		public void SetStartMarker( int Marker)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetStartMarker(Marker);
			}
		}

		public void SetStopMarker( int Marker)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetStopMarker(Marker);
			}
		}

		public void SetSuspendMarker( int Marker)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetSuspendMarker(Marker);
			}
		}

		public void SetTimeSeriesInterval( double IntervalTime)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetTimeSeriesInterval(IntervalTime);
			}
		}

		public void StartMultiPropertyTransfer()
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.StartMultiPropertyTransfer();
			}
		}

		public void StartScan(MTBApi.MTBRTScanJobInterruptMode InterruptMode, int Marker)
		{
			if( m_RtScanJob != null )
			{
				// Like every per-job method, this does nothing when no job is selected, so after a
				// failed SetScanJobInterface a start request is ignored without notice.
				m_RtScanJob.StartScan( (enumRtScanJobInterruptMode)InterruptMode, Marker );
			}
		}

		public void StartScanOnDemand(MTBApi.MTBRTScanJobInterruptMode InterruptMode, int Marker)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.StartScanOnDemand((enumRtScanJobInterruptMode)InterruptMode, Marker);
			}

		}
		
		public void Stop( int Marker)
		{
			if (m_RtScanJob != null)
			{
				// Marker is forwarded unchanged. The stop is skipped without notice when no job is
				// selected.
				m_RtScanJob.Stop(Marker);
			}
		}

		public void SetZScannerMicroStepMode(short eSourceCoordinate, double StartOffset, double EndOffset)
		{
			if (m_RtScanJob != null)
			{
				m_RtScanJob.SetZScannerMicroStepMode(eSourceCoordinate, StartOffset, EndOffset);
			}
		}

		public void EnableTrackSwitchPerPlane(bool Enable)
		{
			if(m_RtScanJob != null)
			{
				m_RtScanJob.EnableTrackSwitchPerPlane(Enable);
			}
		}
		#endregion

		#region MTBApi.IMTBRTInterfaceBoardInformation Members
		/// <summary>
		/// Gets the type of the interface we are using.
		/// </summary>
		/// <value>The type of the interface.</value>
		public MTBApi.RtInterfaceType InterfaceType
		{
			get
			{
				MTBApi.RtInterfaceType lInterfaceType = 0;

				// Any device whose unique name contains 'hs' in any letter case reports CX7000HS;
				// for example 'RT-HS' lowers to 'rt-hs' and matches. Every other name reports
				// CX7000, so the initial 0 is always overwritten.
				if (((MTBCtrlIdent)Device).UniqueName.ToLower().Contains("hs"))
				{
					lInterfaceType = MTBApi.RtInterfaceType.CX7000HS;
				}
				else
				{
					lInterfaceType = MTBApi.RtInterfaceType.CX7000;
				}

				return lInterfaceType;
			}
		}
		#endregion

	}
}
