/*
 * Exposes the real-time hardware channels known to the wrapper manager singleton (IO ports, ADCs,
 * DACs, switches and triggers) as index-addressed lookups for callers of IMTBRTHardwareAdmin. Once
 * base initialization succeeds, FinishInitialization takes one name list per channel kind from the
 * manager. Every later call checks its index against the matching cached list, resolves the name
 * back to an object through GetRtIoObject, and reads or writes one property of that object. The
 * lists are assigned only in the constructor and in FinishInitialization. The channel object
 * itself is looked up by name on every call rather than kept between calls.
 */
using System;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;
using System.Diagnostics;
namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTCtrlHardwareAdmin : MTBCtrlComponent, IMTBRTHardwareAdmin
	{
		/// <summary>
		/// Names of the IO ports, in the order the wrapper manager reported them. A caller's index
		/// is a position in this list, not a hardware index, and each port accessor resolves the
		/// name again on every call.
		/// </summary>
		private List<string> m_IoPortNames;
		/// <summary>
		/// Plays the same role as m_IoPortNames, but for ADCs. The DAC, switch and trigger lists
		/// below follow the same rule, and each one bounds only its own group of accessors.
		/// </summary>
		private List<string> m_AdcNames;
		private List<string> m_DacNames;
		private List<string> m_SwitchNames;
		private List<string> m_TriggerNames;
		/// <summary>
		/// Starts with empty lists, so every count is 0 and every index lookup returns false until
		/// FinishInitialization fills them.
		/// </summary>
		public MTBRTCtrlHardwareAdmin(MTBCtrlDevice device)
			: base(device)
		{
            // Both flags are declared outside this class and are set to false for this component
            // before any list is created.
            m_IsCan29 = false;
            m_UseMonitoringThreads = false;
			//initialize object
			m_IoPortNames = new List<string>();
            m_AdcNames = new List<string>();
            m_DacNames = new List<string>();
            m_SwitchNames = new List<string>();
            m_TriggerNames = new List<string>();
		}
		/// <summary>
		/// Order matters: the name lists are only fetched after the base initialization has
		/// returned true. If it returns false, the constructor's empty lists stay in place, every
		/// count stays 0 and each accessor returns false. The base result is passed through
		/// unchanged.
		/// </summary>
		public override bool FinishInitialization()
		{
			bool fReturn = base.FinishInitialization();
			if (fReturn)
			{
				//populate objects
				MTBRTCtrlRTWrapperManager.Instance.GetNameRtIoPorts(out m_IoPortNames);
				MTBRTCtrlRTWrapperManager.Instance.GetNameRtAdcs(out m_AdcNames);
				MTBRTCtrlRTWrapperManager.Instance.GetNameRtDacs(out m_DacNames);
				MTBRTCtrlRTWrapperManager.Instance.GetNameRtSwitches(out m_SwitchNames);
				MTBRTCtrlRTWrapperManager.Instance.GetNameRtTriggers(out m_TriggerNames);
			}
			return fReturn;
		}
		#region Port Management
		/// <summary>
		/// This is the count of the cached port list, so valid indices for every port accessor run
		/// from 0 to this value minus 1.
		/// </summary>
		public int GetNumberOfRtIoPorts()
		{
			
			return m_IoPortNames.Count;
		}
		/// <summary>
		/// Reads the cached name only and touches no wrapper object. With three ports, index 2
		/// yields the third name, while index 3 yields false and an empty string.
		/// </summary>
		public bool GetNameOfRtIoPort(int index, out string Name)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				Name = "";
				return false;
			}
		    Name = m_IoPortNames[index];
			return true;
		}
		/// <summary>
		/// This shape repeats throughout the class: a bounds check on the cached list, a lookup by
		/// name, then an as-cast to the expected channel type. Both failures give RtIndex -1 and
		/// false. On success RtIndex is the object's own Index, which need not equal the list
		/// position passed in.
		/// </summary>
		public bool GetRtIndexOfRtIoPort(int index, out int RtIndex)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				RtIndex = -1;
				return false;
			}
			// The as-cast yields null when GetRtIoObject returns null or returns an object of
			// another channel type. Either case ends in the failure branch instead of throwing.
			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				RtIndex = -1;
				return false;
			}
			else
			{
				RtIndex = (int)rtIoPort.Index;
				return true;
			}
		}
		/// <summary>
		/// Reports the port's DeviceAddress, with -1 as the failure marker, the same as the index
		/// accessor.
		/// </summary>
		public bool GetRtAddressOfRtIoPort(int index, out int RtAddress)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				RtAddress = -1;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				RtAddress = -1;
				return false;
			}
			else
			{
				RtAddress = (int)rtIoPort.DeviceAddress;
				return true;
			}
		}
		/// <summary>
		/// Reports the port's LinkNumber; -1 with false on either failure path.
		/// </summary>
		public bool GetIFLinkOfRtIoPort(int index, out int IFLink)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				IFLink = -1;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				IFLink = -1;
				return false;
			}
			else
			{
				IFLink = (int)rtIoPort.LinkNumber;
				return true;
			}
		}
		/// <summary>
		/// Reports the port's InterfaceBoardNumber; -1 with false on either failure path.
		/// </summary>
		public bool GetIFBoardOfRtIoPort(int index, out int IFBoard)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				IFBoard = -1;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				IFBoard = -1;
				return false;
			}
			else
			{
				IFBoard = (int)rtIoPort.InterfaceBoardNumber;
				return true;
			}
		}
		/// <summary>
		/// The mode is returned as the enum member's name string, not its number. Both failure
		/// paths report the name of eRtIOPortMode_Invalid, so a caller can compare against that
		/// text as well as check the bool.
		/// </summary>
		public bool GetModeOfRtIoPort(int index, out string IoMode)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				IoMode = Interop.RTWrapperLib.enumRtIOPortMode.eRtIOPortMode_Invalid.ToString();
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				IoMode = Interop.RTWrapperLib.enumRtIOPortMode.eRtIOPortMode_Invalid.ToString();
				return false;
			}
			else
			{
				IoMode = rtIoPort.PortMode.ToString();
				return true;
			}
		}
		/// <summary>
		/// A Value of 0 on failure can also be a real reading, so callers must rely on the returned
		/// bool, not on the value.
		/// </summary>
		public bool GetValueOfRtIoPort(int index, out uint Value)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				Value = 0;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				Value = 0;
				return false;
			}
			else
			{
				Value = rtIoPort.Value;
				return true;
			}
		}
		/// <summary>
		/// Writes through the wrapper object's Value property, and true means only that the
		/// assignment ran without an exception. An out-of-range index or an unresolved name leaves
		/// everything untouched and returns false.
		/// </summary>
		public bool SetValueOfRtIoPort(int index, uint Value)
		{
			
			if (index < 0 || index >= m_IoPortNames.Count)
			{
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_IoPortNames[index]) as MTBRTCtrlRTWrapperManager.RtIoPort;
			if (rtIoPort == null)
			{
				return false;
			}
			else
			{
				rtIoPort.Value = Value;
				return true;
			}
		}
		#endregion
		#region ADC Management
		/// <summary>
		/// The ADC group mirrors the port accessors, but it bounds-checks against m_AdcNames and
		/// casts to RtIoAdc.
		/// </summary>
		public int GetNumberOfRtAdcs()
		{
			return m_AdcNames.Count;
		}
		public bool GetNameOfRtAdc(int index, out string Name)
		{
			
			if (index < 0 || index >= m_AdcNames.Count)
			{
				Name = "";
				return false;
			}
		    Name = m_AdcNames[index];
			return true;
		}
		/// <summary>
		/// RtIndex is the wrapper's Index for the channel and is independent of its position in
		/// m_AdcNames.
		/// </summary>
		public bool GetRtIndexOfRtAdc(int index, out int RtIndex)
		{
			
			if (index < 0 || index >= m_AdcNames.Count)
			{
				RtIndex = -1;
				return false;
			}
			
            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
			if (rtIoAdc == null)
			{
				RtIndex = -1;
				return false;
			}
			RtIndex = (int)rtIoAdc.Index;
			return true;
		}
		/// <summary>
		/// Reports the ADC's LinkNumber; -1 with false when the index is out of range or the name
		/// does not resolve to an RtIoAdc.
		/// </summary>
		public bool GetIFLinkOfRtAdc(int index, out int IFLink)
		{
		
			if (index < 0 || index >= m_AdcNames.Count)
			{
				IFLink = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
			if (rtIoAdc == null)
			{
				IFLink = -1;
				return false;
			}
			else
			{
				IFLink = (int)rtIoAdc.LinkNumber;
				return true;
			}
		}
        /// <summary>
        /// Reports the ADC's InterfaceBoardNumber, with the same -1 failure marker.
        /// </summary>
        public bool GetIFBoardOfRtAdc(int index, out int IFBoard)
		{

			if (index < 0 || index >= m_AdcNames.Count)
			{
				IFBoard = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
			if (rtIoAdc == null)
			{
				IFBoard = -1;
				return false;
			}
			else
			{
				IFBoard = (int)rtIoAdc.InterfaceBoardNumber;
				return true;
			}
		}
		/// <summary>
		/// Reports the ADC's DeviceAddress, with the same -1 failure marker.
		/// </summary>
		public bool GetRtAddressOfRtAdc(int index, out int RtAddress)
		{
			
			if (index < 0 || index >= m_AdcNames.Count)
			{
				RtAddress = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
			if (rtIoAdc == null)
			{
				RtAddress = -1;
				return false;
			}
			else
			{
				RtAddress = (int)rtIoAdc.DeviceAddress;
				return true;
			}
		}
		/// <summary>
		/// Both limits are written together from one lookup. On any failure both are 0, which gives
		/// a 0..0 range, so check the bool before using them.
		/// </summary>
		public bool GetMinMaxValuesOfRtAdc(int index, out double MinValue, out double MaxValue)
		{
			
			if (index < 0 || index >= m_AdcNames.Count)
			{
				MinValue = 0;
                MaxValue = 0;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
			if (rtIoAdc == null)
			{
				MinValue = 0;
                MaxValue = 0;
				return false;
			}
			else
			{
				MinValue = rtIoAdc.MinValue;
                MaxValue = rtIoAdc.MaxValue;
				return true;
			}
		}
        /// <summary>
        /// As for ports, the mode is reported by name. Failure gives the name of
        /// enumRtAdcMode_Invalid.
        /// </summary>
        public bool GetModeOfRtAdc(int index, out string AdcMode)
		{
			
			if (index < 0 || index >= m_AdcNames.Count)
			{
				AdcMode = Interop.RTWrapperLib.enumRtAdcMode.enumRtAdcMode_Invalid.ToString();
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
			if (rtIoAdc == null)
			{
                AdcMode = Interop.RTWrapperLib.enumRtAdcMode.enumRtAdcMode_Invalid.ToString();
				return false;
			}
			else
			{
                AdcMode = rtIoAdc.AdcMode.ToString();
				return true;
			}      
		}
		/// <summary>
		/// This group has no matching setter, unlike ports, DACs and switches, which each offer
		/// SetValue here. A 0 on failure is indistinguishable from a real 0 reading.
		/// </summary>
		public bool GetValueOfRtAdc(int index, out double Value)
        {

            if (index < 0 || index >= m_AdcNames.Count)
            {
                Value = 0;
                return false;
            }

            MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_AdcNames[index]) as MTBRTCtrlRTWrapperManager.RtIoAdc;
            if (rtIoAdc == null)
            {
                Value = 0;
                return false;
            }
            else
            {
                Value = rtIoAdc.Value;
                return true;
            }
        }
		#endregion
		#region DAC Management
		/// <summary>
		/// The DAC group follows the same pattern, bounded by m_DacNames and cast to RtIoDac.
		/// </summary>
		public int GetNumberOfRtDacs()
		{
			return m_DacNames.Count;
		}
		public bool GetNameOfRtDac(int index, out string Name)
		{
		
			if (index < 0 || index >= m_DacNames.Count)
			{
				Name = "";
				return false;
			}
            Name = m_DacNames[index];
			return true;
		}
		/// <summary>
		/// Reports the DAC's DeviceAddress; -1 with false on either failure path.
		/// </summary>
		public bool GetRtAddressOfRtDac(int index, out int RtAddress)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				RtAddress = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				RtAddress = -1;
				return false;
			}
			else
			{
                RtAddress = (int)rtIoDac.DeviceAddress;
				return true;
			}
		}
		/// <summary>
		/// Reports the DAC's own Index, not the list position; -1 on failure.
		/// </summary>
		public bool GetRtIndexOfRtDac(int index, out int RtIndex)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				RtIndex = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				RtIndex = -1;
				return false;
			}
			else
			{
                RtIndex = (int)rtIoDac.Index;
				return true;
			}
		}
		/// <summary>
		/// Reports the DAC's LinkNumber; -1 with false on either failure path.
		/// </summary>
		public bool GetIFLinkOfRtDac(int index, out int IFLink)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				IFLink = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				IFLink = -1;
				return false;
			}
			else
			{
                IFLink = (int)rtIoDac.LinkNumber;
				return true;
			}
		}

		/// <summary>
		/// Reports the DAC's InterfaceBoardNumber; -1 with false on either failure path.
		/// </summary>
		public bool GetIFBoardOfRtDac(int index, out int IFBoard)
		{

			if (index < 0 || index >= m_DacNames.Count)
			{
				IFBoard = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				IFBoard = -1;
				return false;
			}
			else
			{
                IFBoard = (int)rtIoDac.InterfaceBoardNumber;
				return true;
			}
		}
		/// <summary>
		/// The limits are converted to double explicitly here, unlike the ADC version. On failure
		/// both limits are 0.
		/// </summary>
		public bool GetMinMaxValuesOfRtDac(int index, out double MinValue, out double MaxValue)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				MinValue = 0;
                MaxValue = 0;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				MinValue = 0;
                MaxValue = 0;
				return false;
			}
			else
			{
                MinValue = (double)rtIoDac.MinValue;
                MaxValue = (double)rtIoDac.MaxValue;
				return true;
			}
		}
		/// <summary>
		/// The failure value here is 0, not -1 as in the address and index accessors. A 0 together
		/// with false means the lookup failed.
		/// </summary>
		public bool GetResolutionOfRtDac(int index, out int Resolution)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				Resolution = 0;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				Resolution = 0;
				return false;
			}
			else
			{
                Resolution = (int)rtIoDac.Resolution;
				return true;
			}
		}
		/// <summary>
		/// false is both the failure value and a legitimate setting, so only the returned bool
		/// tells them apart.
		/// </summary>
		public bool GetChangeDirectionOfRtDac(int index, out bool ChangeDirection)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				ChangeDirection = false;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				ChangeDirection = false;
				return false;
			}
			else
			{
                ChangeDirection = rtIoDac.ChangeDirection;
				return true;
			}
		}
		/// <summary>
		/// Both outputs come from the same object and are set on every path: false and 0 on
		/// failure, the object's PostInit and PostInitValue on success.
		/// </summary>
		public bool GetPostInitOfRtDac(int index, out bool PostInit, out double PostInitValue)
		{
		
			if (index < 0 || index >= m_DacNames.Count)
			{
				PostInit = false;
				PostInitValue = 0;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
				PostInit = false;
				PostInitValue = 0;
				return false;
			}
			else
			{
                PostInit = rtIoDac.PostInit;
                PostInitValue = (double)rtIoDac.PostInitValue;
				return true;
			}
		}
		/// <summary>
		/// Reads the DAC's current Value through the wrapper; 0 on failure, so check the bool.
		/// </summary>
		public bool GetValueOfRtDac(int index, out double Value)
		{
			
			if (index < 0 || index >= m_DacNames.Count)
			{
				Value = 0;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
			    Value = 0;
				return false;
			}
			else
			{
                Value = rtIoDac.Value;
				return true;
			}
		}
		/// <summary>
		/// Passes the requested value straight to the wrapper's Value property. This method does no
		/// check against the limits from GetMinMaxValuesOfRtDac, and true means only that the
		/// assignment ran.
		/// </summary>
		public bool SetValueOfRtDac(int index, double Value)
		{
			if (index < 0 || index >= m_DacNames.Count)
			{
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacNames[index]) as MTBRTCtrlRTWrapperManager.RtIoDac;
			if (rtIoDac == null)
			{
                return false;
			}
			else
			{
                rtIoDac.Value = Value;
				return true;
			}
		}
		#endregion
		#region Switch Management
		/// <summary>
		/// The switch group is bounded by m_SwitchNames and casts to RtIoSwitch.
		/// </summary>
		public int GetNumberOfRtSwitches()
		{
			return m_SwitchNames.Count;
		}
		/// <summary>
		/// Reads the cached name only; an empty string with false when the index is out of range.
		/// </summary>
		public bool GetNameOfRtSwitch(int index, out string Name)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
        		Name = "";
				return false;
			}
            Name = m_SwitchNames[index];
			return true;
		}
		/// <summary>
		/// Reports the switch's DeviceAddress; -1 with false on either failure path.
		/// </summary>
		public bool GetRtAddressOfRtSwitch(int index, out int RtAddress)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				RtAddress = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				RtAddress = -1;
				return false;
			}
			else
			{
                RtAddress = (int)rtIoSwitch.DeviceAddress;
				return true;
			}
		}
		/// <summary>
		/// Reports the switch's own Index, not its list position; -1 on failure.
		/// </summary>
		public bool GetRtIndexOfRtSwitch(int index, out int RtIndex)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				RtIndex = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				RtIndex = -1;
				return false;
			}
			else
			{
                RtIndex = (int)rtIoSwitch.Index;
				return true;
			}
		}
		/// <summary>
		/// Reports the switch's LinkNumber; -1 on failure.
		/// </summary>
		public bool GetIFLinkOfRtSwitch(int index, out int IFLink)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				IFLink = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				IFLink = -1;
				return false;
			}
			else
			{
                IFLink = (int)rtIoSwitch.LinkNumber;
				return true;
			}
		}
		/// <summary>
		/// Reports the switch's InterfaceBoardNumber; -1 on failure.
		/// </summary>
		public bool GetIFBoardOfRtSwitch(int index, out int IFBoard)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				IFBoard = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				IFBoard = -1;
				return false;
			}
			else
			{
                IFBoard = (int)rtIoSwitch.InterfaceBoardNumber;
				return true;
			}
		}
		/// <summary>
		/// false is both the failure value and a valid polarity, so only the returned bool
		/// distinguishes them.
		/// </summary>
		public bool GetPolarityOfRtSwitch(int index, out bool Polarity)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				Polarity = false;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				Polarity = false;
				return false;
			}
			else
			{
                Polarity = rtIoSwitch.Polarity;
				return true;
			}
		}
		/// <summary>
		/// Failure gives -1, matching the other integer accessors. Success returns the object's Bit
		/// cast to int.
		/// </summary>
		public bool GetBitOfRtSwitch(int index, out int Bit)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				Bit = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				Bit = -1;
				return false;
			}
			else
			{
                Bit = (int)rtIoSwitch.Bit;
				return true;
			}
		}
        /// <summary>
        /// Unlike the DAC version, PostInitValue here is a bool. Both outputs are false on failure.
        /// </summary>
        public bool GetPostInitOfRtSwitch(int index, out bool PostInit, out bool PostInitValue)
		{
		
			if (index < 0 || index >= m_SwitchNames.Count)
			{
			
				PostInit = false;
				PostInitValue = false;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
			
				PostInit = false;
                PostInitValue = false;
				return false;
			}
			else
			{
                PostInit = rtIoSwitch.PostInit;
                PostInitValue = rtIoSwitch.PostInitValue;
				return true;
			}
		}
		/// <summary>
		/// Reads the switch's current Value; false on failure is also a valid state, so check the
		/// bool.
		/// </summary>
		public bool GetValueOfRtSwitch(int index, out bool Value)
		{
			
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				Value = false;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				Value = false;
				return false;
			}
			else
			{
                Value = rtIoSwitch.Value;
				return true;
			}
		}
		/// <summary>
		/// Assigns the boolean straight to the switch's Value property. When the index is out of
		/// range or the name does not resolve to an RtIoSwitch, it touches nothing and returns
		/// false.
		/// </summary>
		public bool SetValueOfRtSwitch(int index, bool Value)
		{
			if (index < 0 || index >= m_SwitchNames.Count)
			{
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_SwitchNames[index]) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
			if (rtIoSwitch == null)
			{
				return false;
			}
			else
			{
                rtIoSwitch.Value = Value;
				return true;
			}
		}
		#endregion
		#region Trigger Management
		/// <summary>
		/// The trigger group is bounded by m_TriggerNames and casts to RtIoTrigger.
		/// </summary>
		public int GetNumberOfRtTriggers()
		{
			return m_TriggerNames.Count;
		}
		/// <summary>
		/// Reads the cached list name, which is also the key used for GetRtIoObject. It differs
		/// from the UiName returned by GetUiNameOfRtTrigger.
		/// </summary>
		public bool GetNameOfRtTrigger(int index, out string Name)
		{
		
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				Name = "";
				return false;
			}
			Name = m_TriggerNames[index];
			return true;
		}
		/// <summary>
		/// For a trigger, address, link and interface board are read from its Port object rather
		/// than from the trigger itself, so they describe that port. Index, bit, polarity, value
		/// and mode come from the trigger.
		/// </summary>
		public bool GetRtAddressOfRtTrigger(int index, out int RtAddress)
		{
		
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				RtAddress = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				RtAddress = -1;
				return false;
			}
			else
			{
                RtAddress = (int)rtTrigger.Port.DeviceAddress;
				return true;
			}
		}
		/// <summary>
		/// Index is read from the trigger itself, not from its Port; -1 on failure.
		/// </summary>
		public bool GetRtIndexOfRtTrigger(int index, out int RtIndex)
		{
			
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				RtIndex = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				RtIndex = -1;
				return false;
			}
			else
			{
                RtIndex = (int)rtTrigger.Index;
				return true;
			}
		}
		/// <summary>
		/// LinkNumber comes from the trigger's Port; -1 on failure.
		/// </summary>
		public bool GetIFLinkOfRtTrigger(int index, out int IFLink)
		{
			
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				IFLink = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				IFLink = -1;
				return false;
			}
			else
			{
                IFLink = (int)rtTrigger.Port.LinkNumber;
				return true;
			}
		}
		/// <summary>
		/// InterfaceBoardNumber comes from the trigger's Port; -1 on failure.
		/// </summary>
		public bool GetIFBoardOfRtTrigger(int index, out int IFBoard)
		{
		
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				IFBoard = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				IFBoard = -1;
				return false;
			}
			else
			{
                IFBoard = (int)rtTrigger.Port.InterfaceBoardNumber;
				return true;
			}
		}
		/// <summary>
		/// Polarity is read from the trigger; false on failure is also a valid value.
		/// </summary>
		public bool GetPolarityOfRtTrigger(int index, out bool Polarity)
		{
			
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				Polarity = false;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				Polarity = false;
				return false;
			}
			else
			{
                Polarity = rtTrigger.Polarity;
				return true;
			}
		}
		/// <summary>
		/// Bit is read from the trigger and cast to int; -1 on failure.
		/// </summary>
		public bool GetBitOfRtTrigger(int index, out int Bit)
		{
			
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				Bit = -1;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				Bit = -1;
				return false;
			}
			else
			{
                Bit = (int)rtTrigger.Bit;
				return true;
			}
		}
		/// <summary>
		/// Reads the trigger's Value. This group has no matching setter, so triggers are read-only
		/// through this class.
		/// </summary>
		public bool GetValueOfRtTrigger(int index, out bool Value)
		{
			
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				Value = false;
				return false;
			}

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				Value = false;
				return false;
			}
			else
			{
                Value = rtTrigger.Value;
				return true;
			}
		}
		/// <summary>
		/// Returns the IsUsedForScanJobs flag. false is also the failure value, so check the bool.
		/// </summary>
		public bool GetScanjobUsabilityOfRtTrigger(int index, out bool IsForScanjobs)
		{
			
			if (index < 0 || index >= m_TriggerNames.Count)
			{
				IsForScanjobs = false;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				IsForScanjobs = false;
				return false;
			}
			else
			{
				IsForScanjobs = rtTrigger.IsUsedForScanJobs;
				return true;
			}
		}
        /// <summary>
        /// Unlike the other name accessors, failure here yields the text "Invalid" rather than an
        /// empty string. An empty result can therefore only come from the trigger's own UiName.
        /// </summary>
        public bool GetUiNameOfRtTrigger(int index, out string UiName)
        {
          
            if (index < 0 || index >= m_TriggerNames.Count)
            {
                UiName = "Invalid";
                return false;
            }

            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
            if (rtTrigger == null)
            {
                UiName = "Invalid";
                return false;
            }
            else
            {
                UiName = rtTrigger.UiName;
                return true;
            }
        }
		/// <summary>
		/// The position is a double read straight from the trigger, and 0.0 is the failure value.
		/// </summary>
		public bool GetPositionToFirstPixelOfRtTrigger(int index, out double positionToFirstPixel)
		{

			if (index < 0 || index >= m_TriggerNames.Count)
			{
				positionToFirstPixel = 0.0;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				
				positionToFirstPixel = 0.0;
				return false;
			}
            else
            {
                positionToFirstPixel = rtTrigger.PositionToFirstPixel;
                return true;
            }
		}
		/// <summary>
		/// Returns the typed MTBRTTriggerMode rather than a name string, unlike the port and ADC
		/// mode accessors. Failure yields MTBRTTriggerMode.Invalid.
		/// </summary>
		public bool GetModeOfRtTrigger(int index, out MTBRTTriggerMode mode)
		{
			if (index < 0 || index >= m_TriggerNames.Count)
			{
			
				mode = MTBRTTriggerMode.Invalid;
				return false;
			}

			MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_TriggerNames[index]) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
			if (rtTrigger == null)
			{
				
				mode = MTBRTTriggerMode.Invalid;
				return false;
			}
			else
			{
				mode = rtTrigger.TriggerMode;
				return true;
			}
		}
		#endregion
	}
}
