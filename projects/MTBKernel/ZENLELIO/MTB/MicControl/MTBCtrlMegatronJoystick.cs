/*
 * Drives a two-axis HID joystick that comes in two product variants with different report layouts
 * and value ranges. IsTargetDevice accepts only these two product IDs and, as a side effect, sets
 * the threshold, the maximum value and the step scale for the matched variant. ProcessInputCommand
 * centres the raw axis values by subtracting the maximum and forwards motion and buttons to the
 * base class. MergeDeviceToMTBCoordinates snaps the deflection to discrete steps. The first button
 * toggles a speed multiplier that GetSpeed applies.
 */
using System;
using System.Linq;

using HidLibrary;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlMegatronJoystick : MTBCtrlHIDJoystick
	{
        private const int MEGATRON_VID = 0x68E;
        private const int MEGATRON_TRY10_DEVID = 0xE9;
        private const int MEGATRON_TRY100_DEVID = 0x105;

        /// <summary>
        /// Set in IsTargetDevice as round(max / 18): 128 / 18 = 7.11 gives 7, and 512 / 18 = 28.44
        /// gives 28.
        /// </summary>
        private int m_DeflectionStepsScale;
        private int m_NumOfDeflectionSteps = 18;

        /// <summary>
        /// Either 1 or 5; it is flipped by the first button in HandleButton.
        /// </summary>
        private int m_SpeedFactor = 1;

        public MTBCtrlMegatronJoystick(MTBCtrlDevice device) : base(device)
		{
		}

        protected override bool IsTargetDevice(HidDevice hidDevice)
        {
            if (hidDevice == null)
                return false;
            // is Megatron device - check VendorID (GMC), check UsagePage (0x01 - Device Controls) & Usage (0x04 - Joystick)
            bool isMegatronDevice = hidDevice.Attributes.VendorId == MEGATRON_VID && hidDevice.Capabilities.UsagePage == 1 &&
                hidDevice.Capabilities.Usage == 0x04;

            if (isMegatronDevice)
            {
                // Each known product sets its own threshold and its own centre or maximum value;
                // an unknown product under the same vendor ID is rejected.
                switch (hidDevice.Attributes.ProductId)
                {
                    case MEGATRON_TRY10_DEVID:
                        m_JoystickValueThreshold = 4;
                        m_MaxJoystickValue = 128;
                        break;
                    case MEGATRON_TRY100_DEVID:
                        m_JoystickValueThreshold = 10;
                        m_MaxJoystickValue = 512;
                        break;
                    default:
                        isMegatronDevice = false;
                        break;
                }
                if (isMegatronDevice)
                    m_DeflectionStepsScale = (int)Math.Round((double)m_MaxJoystickValue / m_NumOfDeflectionSteps);
            }

            return isMegatronDevice;
        }

        protected override void ProcessInputCommand(byte[] dataBytes)        
        {
            base.ProcessInputCommand(dataBytes);

            int tx, ty;
            int buttonIndex;

            switch (m_USBProductIDUsed)
            {
                case MEGATRON_TRY10_DEVID:
                    // The length checks also guarantee that the button byte read later (index 3 or
                    // 7) exists.
                    if (dataBytes.Length < 4) return;
                    // One unsigned byte per axis minus 128 gives a range of -128 to 127.
                    tx = dataBytes[1] - m_MaxJoystickValue;
                    ty = dataBytes[2] - m_MaxJoystickValue;
                    buttonIndex = 3;
                    break;
                case MEGATRON_TRY100_DEVID:
                    if (dataBytes.Length < 8) return;
                    // A 16-bit signed value at offsets 1 and 3, read in the platform's byte order,
                    // is centred by subtracting 512.
                    tx = BitConverter.ToInt16(dataBytes, 1) - m_MaxJoystickValue;
                    ty = BitConverter.ToInt16(dataBytes, 3) - m_MaxJoystickValue;
                    buttonIndex = 7;
                    break;
                default:
                    return;
            }

            TranslationVector translation = new TranslationVector(tx, ty, 0);

            Vector.HighPass(m_JoystickValueThreshold, translation);

            HandleMotion(translation, null);

            // button(s)?
            ButtonMask buttonMask = new ButtonMask(dataBytes[buttonIndex], 0x00, 0x00, 0x00);
            HandleButton(buttonMask);
        }

        /// <summary>
        /// Each axis is rounded to the nearest multiple of m_DeflectionStepsScale using
        /// Math.Round's default round-half-to-even; with a scale of 28, 100 becomes 112, 42 (1.5
        /// steps) becomes 56, and 14 (0.5 steps) becomes 0.
        /// </summary>
        protected override Vector MergeDeviceToMTBCoordinates(Vector translation, Vector rotation, out bool fineFocus)
        {
            fineFocus = false;
            int tx, ty;

            // Discretization - Megatron forwards 512 different positions, where we have only m_NumOfDeflectionSteps movement steps 
            // along each single axis. Thus we have to map several joystick movements to one MTB movement step.
            // Criterium is simply the amount of deviation from the center.
            tx = (int)Math.Round(Math.Round((double)translation.X / m_DeflectionStepsScale) * m_DeflectionStepsScale);
            ty = (int)Math.Round(Math.Round((double)translation.Y / m_DeflectionStepsScale) * m_DeflectionStepsScale);

            return new Vector(tx, ty, 0);
        }

        protected override long GetSpeed(int deflectionVal, int speedScale, double magnificationFactor)
        {
            // Speed grows with the deflection beyond the threshold; e.g. deflection 112, threshold
            // 10, speedScale 2, magnification 1 and speed factor 5 give 102 * 2 * 5 = 1020.
            return (long)Math.Round((Math.Abs(deflectionVal) - m_JoystickValueThreshold) * speedScale * magnificationFactor * m_SpeedFactor);
        }

        protected override bool HandleButton(ButtonMask buttonMask)
        {
            // The speed factor is toggled before the base class handles the mask, so the new
            // factor already applies to the next GetSpeed call.
            byte[] buttonClicked = buttonMask.Clicked(m_LastButtonMask);
            if (buttonClicked != null && buttonClicked.Contains((byte)0x01))    // first button clicked
            {
                m_SpeedFactor = m_SpeedFactor == 5 ? 1 : 5;
            }
            return base.HandleButton(buttonMask);
        }

	}
}
