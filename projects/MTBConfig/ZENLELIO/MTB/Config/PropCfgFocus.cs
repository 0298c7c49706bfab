/*
 * A focus property page built on PropCfg that shows option check boxes, two quickdrop distance
 * inputs and eight speed track bars, one per objective slot. Both constructors build the controls
 * first and then gather the eight track bars into m_speeds in slot order, so they can be handled
 * by index. Each track bar's ValueChanged handler writes a converted speed into its matching label
 * through ConvertSpeed, which maps the raw track value linearly using m_SpeedOffset and
 * m_SpeedGain. Toggling the quickdrop check box enables or disables the distance panel.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Focus properties
    /// </summary>
    public partial class PropCfgFocus : PropCfg
    {
        #region Form elements

        protected CheckBox checkBoxParfocal;
        protected CheckBox checkBoxHandwheel;
        protected CheckBox checkBoxSoftwareLimits;
        protected CheckBox checkBoxQuickdrop;

        protected Panel panelQuickdropDistance;
        protected NumericUpDown numericUpDownQuickdrop;
        protected Label labelQuickdropMm;

        protected Panel panelLoadWorkQuickdrop;
        protected Label labelLoadWorkQuickdrop;
        protected NumericUpDown numericUpDownLoadWorkQuickdrop;
        protected Label labelLoadWorkQuickdropMm;

        protected GroupBox groupBoxFocusSpeed;
        protected Label labelSlow;
        protected Label labelFast;

        protected Panel panelObj1;
        protected TrackBar trackBarSpeed1;
        protected Label labelSpeed1;
        protected Label labelObj1;

        protected Panel panelObj2;
        protected Label labelSpeed2;
        protected TrackBar trackBarSpeed2;
        protected Label labelObj2;

        protected Panel panelObj3;
        protected Label labelSpeed3;
        protected TrackBar trackBarSpeed3;
        protected Label labelObj3;

        protected Panel panelObj4;
        protected Label labelSpeed4;
        protected TrackBar trackBarSpeed4;
        protected Label labelObj4;

        protected Panel panelObj5;
        protected Label labelSpeed5;
        protected TrackBar trackBarSpeed5;
        protected Label labelObj5;

        protected Panel panelObj6;
        protected Label labelSpeed6;
        protected TrackBar trackBarSpeed6;
        protected Label labelObj6;

        protected Panel panelObj7;
        protected Label labelSpeed7;
        protected TrackBar trackBarSpeed7;
        protected Label labelObj7;

        protected Panel panelObj8;
        protected Label labelSpeed8;
        protected TrackBar trackBarSpeed8;
        protected Label labelObj8;
        #endregion

        /// <summary>
        /// Index i holds trackBarSpeed(i+1); it can only be filled after InitializeComponent, since
        /// the track bar fields are null before that call.
        /// </summary>
        protected TrackBar[] m_speeds;

        /// <summary>
        /// Unlike the configuration constructor, this one leaves the track bars at the values
        /// applied from resources and does not reset them to 10.
        /// </summary>
        public PropCfgFocus()
        {
            InitializeComponent();

            this.m_speeds = new TrackBar[8];
            m_speeds[0] = trackBarSpeed1;
            m_speeds[1] = trackBarSpeed2;
            m_speeds[2] = trackBarSpeed3;
            m_speeds[3] = trackBarSpeed4;
            m_speeds[4] = trackBarSpeed5;
            m_speeds[5] = trackBarSpeed6;
            m_speeds[6] = trackBarSpeed7;
            m_speeds[7] = trackBarSpeed8;
        }

        /// <summary>
        /// The base constructor receives the tree node, XML nodes and configuration before this
        /// class creates its own controls.
        /// </summary>
        public PropCfgFocus(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            //The speed trackbars
            this.m_speeds = new TrackBar[8];
            m_speeds[0] = trackBarSpeed1;
            m_speeds[1] = trackBarSpeed2;
            m_speeds[2] = trackBarSpeed3;
            m_speeds[3] = trackBarSpeed4;
            m_speeds[4] = trackBarSpeed5;
            m_speeds[5] = trackBarSpeed6;
            m_speeds[6] = trackBarSpeed7;
            m_speeds[7] = trackBarSpeed8;

            // The TrackBar Value setter throws if 10 lies outside the Minimum/Maximum range from
            // resources; when the value actually changes, ValueChanged fires and, with the default
            // offset 0 and gain 1, the label shows "10.0".
            foreach (TrackBar speed in m_speeds)
                speed.Value = 10;
        }

        #region Event handlers for check box changed setting panel enable

        /// <summary>
        /// Enabling the panel enables its up-down and mm label together, so the distance can be
        /// edited only while quickdrop is checked.
        /// </summary>
        private void checkBoxQuickdrop_CheckedChanged(object sender, EventArgs e)
        {
            this.panelQuickdropDistance.Enabled = this.checkBoxQuickdrop.Checked;
        }

        #endregion

        /// <summary>
        /// With the default offset 0 and gain 1, the shown speed equals the raw track value.
        /// </summary>
        protected double m_SpeedOffset;
        protected double m_SpeedGain = 1;
        /// <summary>
        /// Example: offset 0.5, gain 2 and track value 7 give 14.5, shown as "14.5". The invariant
        /// culture always uses a dot, and "####.0" drops a zero integer part, so 0 shows as ".0"
        /// and -0.3 as "-.3".
        /// </summary>
        private String ConvertSpeed(int trackBarSpeed)
        {
            return (this.m_SpeedOffset + this.m_SpeedGain * trackBarSpeed).ToString("####.0", CultureInfo.InvariantCulture);
        }


        #region Event handlers for all speed track bars for value changed

        /// <summary>
        /// Each handler pairs track bar N with label N, so the indices must match if slots are
        /// added or reordered.
        /// </summary>
        private void trackBarSpeed1_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed1.Text = ConvertSpeed(this.trackBarSpeed1.Value);
        }

        private void trackBarSpeed2_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed2.Text = ConvertSpeed(this.trackBarSpeed2.Value);
        }

        private void trackBarSpeed3_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed3.Text = ConvertSpeed(this.trackBarSpeed3.Value);
        }

        private void trackBarSpeed4_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed4.Text = ConvertSpeed(this.trackBarSpeed4.Value);
        }

        private void trackBarSpeed5_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed5.Text = ConvertSpeed(this.trackBarSpeed5.Value);
        }

        private void trackBarSpeed6_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed6.Text = ConvertSpeed(this.trackBarSpeed6.Value);
        }

        private void trackBarSpeed7_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed7.Text = ConvertSpeed(this.trackBarSpeed7.Value);
        }

        /// <summary>
        /// Labels refresh only on a value change, so a new m_SpeedOffset or m_SpeedGain does not
        /// reach any label until its track bar moves.
        /// </summary>
        private void trackBarSpeed8_ValueChanged(object sender, EventArgs e)
        {
            this.labelSpeed8.Text = ConvertSpeed(this.trackBarSpeed8.Value);
        }

        #endregion
    }
}
