/*
 * Drives a slide scanner's tray changer over CAN29 messages: it sends working-state commands,
 * reads working state and tray information on request, and decodes incoming messages with the same
 * function numbers. Both paths, polling in InitFromHardware and incoming messages in
 * AnalyseMessage, feed the same per-tray elements through Update and UpdateWorkingState, which
 * notify clients only when values differ. Trays are numbered from 1 on the bus but stored from
 * index 0 in m_Elements, so each call adds or subtracts one. The last element is not read from
 * hardware but is set to a no-tray state with no slides.
 */
using System;
using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary for MTBCtrlTrayChangerPollux.
	/// </summary>
	public class MTBCtrlTrayChangerPollux : MTBCtrlCan29StandAloneChanger, IMTBSlideScannerTrayChanger
	{
		#region constructor and destructor

		/// <summary>Initializes a new instance of the MTBCtrlTrayChangerPollux class.</summary>
		/// <param name="device">The MTBCtrlDevice device.</param>
		public MTBCtrlTrayChangerPollux(MTBCtrlDevice device)
			: base(device)
		{
            // for the filter changers in fluorescence columns we have to use a special 
            // algorithm for the component monitoring because of the special hardware
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }

		#endregion constructor and destructor

		#region private/internal cmds

		/// <summary>
		/// Sends the tray number and new state as a two-byte payload, for example tray 2 with state
		/// value 3 gives {2, 3}; the casts keep only the low byte of each. The result is whatever
		/// SendMessage reports, not a confirmation that the tray changed state.
		/// </summary>
		internal bool SetWorkingStateCmd(int trayIndex, MTBSlideScannerTrayWorkingState state)
		{
			bool retVal = false;
			byte[] bytes = { (byte)trayIndex, (byte)state };
			retVal = m_Device.CanPort.SendMessage(
										CZCom_MessageType.CZCom_MessageType_CAN29,
										25,
										16,
                                        25,
										160,
										MTBApi_Defines.FUN_CHANGER_WORKSTATE_SA,
                                        m_Device.CanProcID,
										bytes);
			return retVal;
		}
		internal MTBSlideScannerTrayWorkingState ReadWorkingState(int trayIndex)
		{
			// Stays Unknown when the read fails, so callers get a defined value instead of an
			// exception.
			MTBSlideScannerTrayWorkingState state = MTBSlideScannerTrayWorkingState.Unknown;
			object message;
			byte[] request = { (byte)trayIndex };
			if (m_Device.CanPort.SendReadCan29Msg(
												25,
												16,
                                                MTBApi_Defines.CAN29_CMDCLASS_CTRLREQ,
												160,
												MTBApi_Defines.FUN_CHANGER_WORKSTATE_SA,
												request,
												out message,
                                                m_Device.CanProcID,
                                                0))
			{
				// Byte 1 of the reply holds the state, the same position AnalyseMessage reads from
				// incoming working-state messages.
				state = (MTBSlideScannerTrayWorkingState)((byte[])message)[1];
			}
			return state;
		}
		internal bool ReadTrayInfos(int trayIndex,
			out MTBSlideScannerTrayType type, out bool isLoaded, out Int16 maxNumOfSlides,
			out Int16 numOfSlides, out bool[] slidesAvailable)
		{
			// Every out value gets a default first so callers see defined values even when false
			// is returned; slidesAvailable stays null in that case.
			type = MTBSlideScannerTrayType.Unknown;
			isLoaded = false;
			maxNumOfSlides = 0;
			numOfSlides = 0;
			slidesAvailable = null;
			
			object message;
			byte[] request = { (byte)trayIndex };
			if (!m_Device.CanPort.SendReadCan29Msg(
												25,
												16,
                                                MTBApi_Defines.CAN29_CMDCLASS_CTRLREQ,
												160,
												MTBApi_Defines.FUN_CHANGER_Tray_INFO,
												request,
												out message,
                                                m_Device.CanProcID,
                                                0))
			{
				return false;
			}
			// Reply layout: byte 1 type, byte 2 maximum slides, byte 3 slide count, byte 4 bitmask
			// of available positions, byte 5 loaded flag.
			byte[] msgBytes = (byte[])message;
			type = (MTBSlideScannerTrayType)msgBytes[1];
			isLoaded = msgBytes[5] != 0 ? true : false;
			maxNumOfSlides = msgBytes[2];
			numOfSlides = msgBytes[3];
			slidesAvailable = new bool[maxNumOfSlides];
			for (int index=0; index<maxNumOfSlides; index++)
			{
				// Bit n of byte 4 marks position n; for example byte 4 = 0x05 with a maximum of 3
				// gives {true, false, true}. Because the mask is one byte, any position from 8
				// upward reads false.
				slidesAvailable[index] = (msgBytes[4] & (1<<index)) > 0;
			}

			return true;
		}

		#endregion private/internal cmds

        #region private/internal events

        protected override void AnalyseMessage(CZCom_MessageType msgType, Int16 destAddr, Int16 sourceAddr, Int16 cmdClass, Int16 cmdNr, Int16 cmdSubNr, Int16 PID, object message)
        {
            // The base class processes the message first; this override only adds tray handling on
            // top.
            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

            byte[] buffer = null;
            // A DBNull payload leaves buffer null and is treated like an empty message.
            if (!(message is DBNull))
                buffer = (byte[])message;
            if ((null == buffer) || (0 == buffer.Length))
            {
                // quit
                return;
            }

            // Only CAN29 messages from the same source address and command number that the read
            // requests target are handled.
            if (!((CZCom_MessageType.CZCom_MessageType_CAN29 == msgType)
                    && (25 == sourceAddr)
                    && (160 == cmdNr)))
            {
                // quit
                return;
            }

            switch (cmdClass)
            {
                case 7:
                    if ((MTBApi_Defines.FUN_CHANGER_WORKSTATE_SA == cmdSubNr))
                    {
                        // tray working state changed event
                        ((MTBCtrlSlideScannerTray)m_Elements[buffer[0] - 1]).UpdateWorkingState((MTBSlideScannerTrayWorkingState)buffer[1]);
                    }
                    else if (MTBApi_Defines.FUN_CHANGER_Tray_INFO == cmdSubNr)
                    {
                        // tray info changed event
                        MTBSlideScannerTrayType type = (MTBSlideScannerTrayType)buffer[1];
                        // Decoded with the same byte layout as ReadTrayInfos.
                        bool isLoaded = buffer[5] != 0;
                        Int16 maxNumOfSlides = buffer[2];
                        Int16 numOfSlides = buffer[3];
                        bool[] slidesAvailable = new bool[maxNumOfSlides];
                        for (int index=0; index<maxNumOfSlides; index++)
                        {
                            slidesAvailable[index] = (buffer[4] & (1<<index)) > 0;
                        }
                        ((MTBCtrlSlideScannerTray)m_Elements[buffer[0] - 1]).Update(type, isLoaded, maxNumOfSlides, numOfSlides, slidesAvailable);
                    }
                    break;

                default: 
                    break;
            }
            
        }

        #endregion private/internal events

        #region public methods

        /// <summary>
        /// Initializes components from hardware.
        /// </summary>
        /// <returns><c>true</c> initialization successful.</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }

            // Stops one short of the end because the last element is not a physical tray and is
            // set after the loop.
            for (int index = 0; index < this.m_Elements.Length-1; index++)
            {
                // read tray working state
                MTBSlideScannerTrayWorkingState state = ReadWorkingState(index + 1);
                ((MTBCtrlSlideScannerTray)m_Elements[index]).UpdateWorkingState(state);

                // read tray infos
                MTBSlideScannerTrayType type;
                bool isLoaded;
                Int16 maxNumOfSlides;
                Int16 numOfSlides;
                bool[] slidesAvailable;
                // If the info read fails the tray keeps its previous values, while its working
                // state has already been refreshed above.
                if (ReadTrayInfos(index + 1, out type, out isLoaded, out maxNumOfSlides, out numOfSlides, out slidesAvailable))
                {
                    ((MTBCtrlSlideScannerTray)m_Elements[index]).Update(type, isLoaded, maxNumOfSlides, numOfSlides, slidesAvailable);
                }
            }

            // special handling for last tray (this tray ins not physically present but of type "no tray"
            ((MTBCtrlSlideScannerTray)m_Elements[m_Elements.Length-1]).Update(MTBSlideScannerTrayType.NoTray, false, 0, 0, new bool[0]);
            // Returns true even when single tray reads failed; only a failed base initialization
            // returns false.
            return true;
        }

        #endregion public methods
    }
}
