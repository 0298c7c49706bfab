using System;
using System.Collections.Generic;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Component Communication Class for LEDArray.
    /// </summary>
    public class MTBCtrlComponentLEDArray : MTBCtrlComponent29Cmd
    {
        /// <summary>
        /// Component constructor.
        /// </summary>
        /// <param name="lamp">The lamp associated to this component.</param>
        public MTBCtrlComponentLEDArray(MTBCtrlLEDArray lamp)
            : base(lamp)
        {
        }

        /// <summary>
        /// Dictionary of all possible error messages.
        /// </summary>
        private Dictionary<UInt16, string> dictErrorMessages = new Dictionary<ushort, string>();

        /// <summary>
        /// Method to create a CAN Message from give parameters and send to the port.
        /// </summary>
        /// <param name="msgType">A CAN massage type.</param>
        /// <param name="destAddr">The address of the destination device.</param>
        /// <param name="sourceAddr">The address of the sending device.</param>
        /// <param name="cmdClass">The command class.</param>
        /// <param name="cmdNr">The command number.</param>
        /// <param name="cmdSubNr">The sub command number.</param>
        /// <param name="PID">The pipe identification.</param>
        /// <param name="message">Further message.</param>
        /// <param name="comPort">The communication port object.</param>
        /// <returns>True if successful, else false.</returns>
        protected override bool CreateAndSendMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message, BelbeNia.CZCanSndRcv29 comPort)
        {
            // Every send opens a fresh pipe on the port first, so the PID passed in is replaced by
            // the one StartPipe returns before any message is built.
            bool ret;
            object msg;
            ((MTBCommPort)comPort).StartPipe(out PID);

            // Only status (129), error text (160) and status monitoring (186) are sent from here;
            // any other command number throws instead of returning false.
            switch (cmdNr)
            {
                case 129: // status
                    ret = comPort.createMessage((BelbeNia.CZCom_MessageType)msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, null);
                    break;
                case 160://GetErrorMessage
                    // The error code is packed with ConvertCan29Data; status monitoring passes its
                    // payload unchanged and status sends none.
                    msg = ConvertCan29Data(new object[] { message });
                    ret = comPort.createMessage((BelbeNia.CZCom_MessageType)msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, msg);
                    break;
                case 186: // status monitoring
                    ret = comPort.createMessage((BelbeNia.CZCom_MessageType)msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
                    break;
                default:
                    throw new MTBException("Unsupported command sent to MTBCtrlComponentLEDArray", MTBExceptionCode.CAN_MES_NOT_FOUND);
            }
            return ret;
        }


        /// <summary>
        /// Reads the error message for an error code from the device.
        /// </summary>
        /// <param name="errorCode">A unsigned 16 bit Error code.</param>
        /// <returns>A error message against an error code.</returns>
        private string MTBSpecialCmd_GetErrorMessage(UInt16 errorCode)
        {

            // Error texts are fetched from the device once per code and then served from the
            // dictionary for the life of this component. The reply text starts at byte 2.
            if (!dictErrorMessages.ContainsKey(errorCode))
            {
                object msg;
                SendReadMessage((short)24, (short)198, (short)160, errorCode, out msg, -1);
                dictErrorMessages.Add(errorCode, MTBTool.ConvertCan29String((byte[])msg, 2));
            }
            if (dictErrorMessages.ContainsKey(errorCode))
            {
                string str = dictErrorMessages[errorCode];
                int pos = str.IndexOf('\0');
                // A terminator at index 0 is not cut, so such a reply is returned as received.
                if (pos > 0)
                {
                    // String<>Byte conversion adds a terminating '\0' in the received string. Find this character and cut message.
                    str = str.Substring(0, pos);
                }
                return str;
            }
            else
            {
                return string.Format("Device responded with error: {0}", (int)errorCode);
            }
        }

        public override bool Read29Cmd(short cmdClass, short cmdNr, short cmdSubNr, object message, out object respondMessage, int timeout)
        {
            return base.Read29Cmd(cmdClass, cmdNr, cmdSubNr, message, out respondMessage, timeout);
        }

    }
}
