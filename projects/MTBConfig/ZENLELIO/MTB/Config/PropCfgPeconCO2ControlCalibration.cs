/*
 * Runs a calibration display for a CO2 control module. On Load it saves the current fan speeds and
 * control state, then switches them off and starts a 200 ms timer. Each tick reads a 16-bit value
 * and shows it on a progress bar, colored by the band it falls in. FormClosing stops the timer and
 * writes the saved values back. All three handlers go through the IO object passed to the
 * constructor, and the Paint handler draws a colored scale behind the bar at the same thresholds
 * the timer uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Provides methods to calibrate the Pecon CO2 control module
    /// </summary>
    public partial class PropCfgPeconCO2ControlCalibration : Form
    {

        #region Members

        /// <summary>
        /// Device access used by Load, every timer tick and FormClosing; only the constructor that
        /// takes an IO object sets it.
        /// </summary>
        private MTBConfigIOCAN29 m_io;
        /// <summary>
        /// Values read in Load before they are overwritten and written back in FormClosing; the air
        /// heater value stays zero if its read in Load fails.
        /// </summary>
        private byte m_orgFanSpeed;
        private byte m_orgControlOn;
        private byte m_orgFanSpeedAirHeater;

        /// <summary>
        /// Pixels the painted scale extends above and below the progress bar, so its colored bands
        /// frame the bar.
        /// </summary>
        private const int ScaleHeight = 5;

        #endregion

        #region Constructors

        public PropCfgPeconCO2ControlCalibration()
        {
            InitializeComponent();
            timer1.Stop();
        }

        public PropCfgPeconCO2ControlCalibration(MTBConfigIOCAN29 io)
        {
            InitializeComponent();
            m_io = io;
        }

        #endregion

        #region Control events

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Colors the bar by band: at or below 3488 it is red and clamped to 3488; 3489–3616 is
        /// yellow; 3617–3744 is chartreuse; 3745–3968 is yellow; 3969 or more is red and clamped to
        /// 3969. The clamps keep Value inside the bar's Minimum 3458 and Maximum 3999. For example,
        /// a reading of 3700 reaches the third branch and shows chartreuse.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // A failed read is swallowed, so the bar keeps its previous value and color until the
            // next tick.
            try
            {
                byte[] InstanceID = new byte[1] { 0x0 };
                Int16 state = m_io.ReadShort(74, 24, 176, 39, InstanceID, 0, 1, -1);

                if (state <= 3488)
                {
                    state = 3488;
                    colorProgressBar1.BarColor = Color.Red;
                }
                else if (state < 3617)
                {
                    colorProgressBar1.BarColor = Color.Yellow;
                }
                else if (state < 3745)
                {
                    colorProgressBar1.BarColor = Color.Chartreuse;
                }
                else if (state < 3969)
                {
                    colorProgressBar1.BarColor = Color.Yellow;
                }
                else
                {
                    state = 3969;
                    colorProgressBar1.BarColor = Color.Red;
                }
                colorProgressBar1.Value = state;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps each threshold linearly onto the bar's width, using integer division. With Minimum
        /// 3458 and Maximum 3999 the range is 541, so on a bar 541 pixels wide the edges fall 30,
        /// 159, 287 and 511 pixels from its left side.
        /// </summary>
        private void PropCfgPeconCO2ControlCalibration_Paint(object sender, PaintEventArgs e)
        {
            int range = (colorProgressBar1.Maximum - colorProgressBar1.Minimum);
            int start = colorProgressBar1.Left;
            int end1 = colorProgressBar1.Left + (((int)3488 - colorProgressBar1.Minimum) * (colorProgressBar1.Width) / range);
            int end2 = colorProgressBar1.Left + (((int)3617 - colorProgressBar1.Minimum) * (colorProgressBar1.Width) / range);
            int end3 = colorProgressBar1.Left + (((int)3745 - colorProgressBar1.Minimum) * (colorProgressBar1.Width) / range);
            int end4 = colorProgressBar1.Left + (((int)3969 - colorProgressBar1.Minimum) * (colorProgressBar1.Width) / range);
            int end = colorProgressBar1.Right;

            // The middle band is painted LimeGreen, while the timer uses Chartreuse for the same
            // range.
            e.Graphics.FillRectangle(new SolidBrush(Color.Red), new Rectangle(start, colorProgressBar1.Top - ScaleHeight, end1 - start, (2 * ScaleHeight) + colorProgressBar1.Height));
            e.Graphics.FillRectangle(new SolidBrush(Color.Yellow), new Rectangle(end1, colorProgressBar1.Top - ScaleHeight, end2 - end1, (2 * ScaleHeight) + colorProgressBar1.Height));
            e.Graphics.FillRectangle(new SolidBrush(Color.LimeGreen), new Rectangle(end2, colorProgressBar1.Top - ScaleHeight, end3 - end2, (2 * ScaleHeight) + colorProgressBar1.Height));
            e.Graphics.FillRectangle(new SolidBrush(Color.Yellow), new Rectangle(end3, colorProgressBar1.Top - ScaleHeight, end4 - end3, (2 * ScaleHeight) + colorProgressBar1.Height));
            e.Graphics.FillRectangle(new SolidBrush(Color.Red), new Rectangle(end4, colorProgressBar1.Top - ScaleHeight, end - end4, (2 * ScaleHeight) + colorProgressBar1.Height));
        }

        /// <summary>
        /// Each original value is read before the matching set, so FormClosing can restore it. The
        /// timer starts only after the fans and the control are off.
        /// </summary>
        private void PropCfgPeconCO2ControlCalibration_Load(object sender, EventArgs e)
        {

            try
            {
                // set air heater fan speed to zero
                byte[] InstanceID = new byte[1] { 0x0 };
                m_orgFanSpeedAirHeater = m_io.ReadByte(76, 24, 176, 35, InstanceID, 0, 1, -1);
                byte[] fanSpeed0 = new byte[2] { 0x0, 9 }; //fan speed off
                // The payload is the instance byte followed by the new value. Calls with 24 as the
                // second argument fetch values; per the comments here, calls with 25 set them.
                m_io.ReadByte(76, 25, 176, 35, fanSpeed0, 0, 1, -1);
            }
            catch (Exception)
            {
                // nothing connected to that port
            }

            // store original fan speed
            byte[] InstanceID0 = new byte[1] { 0x0 };
            // Unlike the air heater calls, these are outside any try, so a failure here ends Load
            // before the timer starts.
            m_orgFanSpeed = m_io.ReadByte(74, 24, 176, 35, InstanceID0, 0, 1, -1);

            // store original CO2 control state
            byte[] InstanceID1 = new byte[1] { 0x1 };
            m_orgControlOn = m_io.ReadByte(74, 24, 177, 3, InstanceID1, 0, 1, -1);

            // set fan speed to zero
            byte[] fan = new byte[2] { 0x0, 9 };  //fan speed off
            m_io.ReadByte(74, 25, 176, 35, fan, 0, 1, -1);
            // set on/off CO2 control off
            byte[] co2c = new byte[2] { 0x1, 0x0 };   //CO2 control off
            m_io.ReadByte(74, 25, 177, 3, co2c, 0, 1, -1);

            // start calibration control timer
            timer1.Start();
        }

        /// <summary>
        /// Stops the timer first, so no tick reads the device while the saved values are written
        /// back.
        /// </summary>
        private void PropCfgPeconCO2ControlCalibration_FormClosing(object sender, FormClosingEventArgs e)
        {
            // stop calibration control timer
            timer1.Stop();

            // restore original fan speed
            byte[] fan = new byte[2] { 0x0, m_orgFanSpeed };
            m_io.ReadByte(74, 25, 176, 35, fan, 0, 1, -1);
            // restore original CO2 control state
            byte[] co2c = new byte[2] { 0x1, m_orgControlOn };
            m_io.ReadByte(74, 25, 177, 3, co2c, 0, 1, -1);

            // restore original air heater fan speed
            try
            {
                byte[] fan0 = new byte[2] { 0x0, m_orgFanSpeedAirHeater };
                m_io.ReadByte(76, 25, 176, 35, fan0, 0, 1, -1);
            }
            catch (Exception)
            {
                // nothing connected to that port
            }
        }
        #endregion
    }
}
