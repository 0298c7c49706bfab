/*
 * Exposes one channel of a CAN29 ADC as a read-only position component. ReadPosition returns the
 * raw ADC value, GetPosition chooses between the raw value and a millivolt reading by unit, and
 * every setter returns false. Each read sends a request to the parent device, which must be an
 * MTBCtrlCanPortDevice, with the channel's CAN id as the only data byte, and decodes the answer by
 * its length. The constructor marks the component motorized, but gives it no trigger modes and no
 * position or trigger-mode commands. Further helpers read and set a transimpedance selection over
 * the same command number.
 */
using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    //------------------------------------------------------------------------
    public class MTBRTCtrlCan29StandAloneADC : MTBCtrlContinual
    {

        //------------------------------------------------------------------------
        public MTBRTCtrlCan29StandAloneADC(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
            m_AvailableTriggerModes = MTBTriggerMode.Undefined;
            // Declaring these two commands unavailable matches the SetPosition overloads below,
            // which all return false.
            m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.NotAvailable;
            m_AvailableCmdSetModes["SETTRIGGERMODE"] = MTBCmdSetModes.NotAvailable;
            m_Motorization = MTBMotorization.Motorized;
        }

        //------------------------------------------------------------------------
        /// <summary>Liest ADC vom Stromverbraucher-Controller aus.</summary>
        protected int ReadAdc()
        {
            object answer;
            // The cast throws InvalidCastException if the parent device is not a CAN port device.
            MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;

            // A failed send is reported as -1; the answer is not checked for null before it is
            // cast.
            if (canDevice.CanPort.SendReadCan29Msg((short)canDevice.CanNodeAddress, 16, 24, 86,
                2, /*nur den Wert ohne negativbit anfordern*/
                new byte[] { (byte)m_CanID }/* auszulesender ADC */, out answer, canDevice.CanProcID, 0) == false)
                return -1;
            byte[] adcValue = (byte[])answer;

            // The answer begins with the echoed channel byte. A 2- or 4-byte answer carries a
            // one-byte value at index 1, e.g. {id, 0x7F} gives 127. A 3- or 5-byte answer carries
            // a two-byte value from index 1. Any other length throws.
            if (adcValue.Length == 2 || adcValue.Length == 4)
                return adcValue[1];
            else if (adcValue.Length == 3 || adcValue.Length == 5)
                return (int)(MTBTool.ConvertCan29UShort((byte[])answer, 1));

            throw new MTBException("wrong sized answer");
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Liest den ADC-Wert in Millivolt aus.
        /// </summary>
        protected int ReadAdcValue()
        {
            object answer;
            MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;

            // Same request as ReadAdc with sub-number 32 instead of 2, and the answer is decoded
            // by length in the same way.
            if (canDevice.CanPort.SendReadCan29Msg((short)canDevice.CanNodeAddress, 16, 24, 86,
                32, /*nur den Wert millivolt anfordern*/
                new byte[] { (byte)m_CanID }/* auszulesender ADC */, out answer, canDevice.CanProcID, 0) == false)
                return -1;
            byte[] adcValue = (byte[])answer;

            if (adcValue.Length == 2 || adcValue.Length == 4)
                return adcValue[1];
            else if (adcValue.Length == 3 || adcValue.Length == 5)
                return (int)(MTBTool.ConvertCan29UShort((byte[])answer, 1));

            throw new MTBException("wrong sized answer");
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Liest aktuelle TIA sync über select: 0=1KOhm, 1=3KOhm, 2=10KOhm und 3=30KOhm
        /// </summary>
        protected int ReadTransimpedanz()
        {
            object answer;
            MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;

            if (canDevice.CanPort.SendReadCan29Msg((short)canDevice.CanNodeAddress, 16, 24, 86,
                4, /*nur den Transimpedanz selection wert anfordern*/
                new byte[] { (byte)m_CanID }/* auszulesender ADC */, out answer, canDevice.CanProcID, 0) == false)
                return -1;
            byte[] adcValue = (byte[])answer;
            // The selection is byte 1 of the answer, after the echoed channel id.
            return adcValue[1];
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Setzt TIA sync über select
        /// </summary>
        protected bool SetTransimpedanz(int transimpedanz, MTBCmdSetModes mode, int timeout)
        {
            // Values outside 1 to 4 are refused before anything is sent.
            if (transimpedanz<=0 || transimpedanz>4)
                return false;

            byte[] cmd = new byte[]{(byte)m_CanID,(byte)transimpedanz};
            MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;

            // No answer is read here, so true only reports that SendMessage succeeded.
            if (canDevice.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)canDevice.CanNodeAddress,
                16, 25, 86, 4, canDevice.CanProcID, cmd) == false)
            {
                return false;
            }
            return true;
        }
        
        //------------------------------------------------------------------------
        protected void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
            short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] range = null;

            // A DBNull payload is handled like an empty one and leaves the method at once.
            if (message != System.DBNull.Value)
                range = (byte[])message;
            if (range == null || range.Length == 0)
                return;

            // auf can29 Nachricht testen
            if (range[0] != m_CanID || msgType != CZCom_MessageType.CZCom_MessageType_CAN29
                || sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != 86)
                return;
        }

        //--------------------------------------------------------------------
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            return true;
        }

        #region IMTBPosition Implementierungen...

        //-----------------------------------------------------------------------
        /// <summary>liest den aktuellen ADC-Wert</summary>
        /// <returns>Position</returns>
        public override int ReadPosition()
        {
            // The position is the raw ADC reading, so -1 means the request failed.
            return ReadAdc();
        }

        //-----------------------------------------------------------------------
        public override int ReadTargetPosition()
        {
            // A measured value has no target, so -1 is returned.
            return -1;
        }

        //-----------------------------------------------------------------------
        /// <summary>Liest die derzeitige Position des Devices in der gewünschten Einheit aus.</summary>
        /// <param name="unit"><see cref="GL_MTB_POSUNIT_DEFINITION">Einheitendefinition</see></param>
        /// <returns>derzeitige Position</returns>
        public override double GetPosition(string unit)
        {
            // Only an available or simulated component may be read. Otherwise an exception with
            // NotControllable is thrown before any CAN traffic.
            if (((Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0))
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);

            int pos = -1;

            if (unit == null)
                return -1;
            // Only "direct" and "millivolt" are recognised; a null or any other unit returns -1
            // without sending a request.
            switch (unit)
            {
                case "direct":
                    pos = this.ReadAdc();
                    break;
                case "millivolt":
                    pos = this.ReadAdcValue();
                    break;
            }

            return pos;
        }
        
        //-----------------------------------------------------------------------
        public override bool SetPosition(double position, string unit, MTBCmdSetModes mode, int timeout)
        {
            // All setters return false, because the ADC channel can only be read.
            return false;
        }

        //-----------------------------------------------------------------------
        public override bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode, int timeout)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        public override bool SetPosition(double position, string unit, MTBCmdSetModes mode)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        public override bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        public override double GetTargetPosition(string unit)
        {
            return -1;
        }

        #endregion
    }
}
