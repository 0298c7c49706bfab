/*
 * Shows and edits focus settings for a focus drive on a configuration page built on PropCfgFocus.
 * Init first checks the device's project id, reads the objective count and shows one speed panel
 * per objective. ReadSettings then loads three switches and the speed track bars from the device,
 * and SaveSettings writes the same values back in the same layout. Both loops are bounded by the
 * count that Init stores, so before Init runs they touch only the base speed at m_speeds[7].
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config {
    public class PropCfgFocus_Axioplan2 : PropCfgFocus {
        #region [Member Variables]
        /// <summary>
        /// Objective count set by Init, from 0 to 7; it bounds the speed loops and sets which
        /// objective panels are visible.
        /// </summary>
        private int m_numObjectives;
        private System.ComponentModel.IContainer components;
        #endregion

        #region [Constructor]
        //--------------------------------------------------------------------
        // Function   : Constructor
        // Parameters : None
        // Return     : None
        //--------------------------------------------------------------------
        public PropCfgFocus_Axioplan2() {
            // Unlike the other constructor, this one leaves the speed ranges, offset and gain at
            // their existing values.
            InitializeComponent();
        }
        public PropCfgFocus_Axioplan2(System.Windows.Forms.TreeNode configTreeNode,
                                      System.Xml.XmlNode configurationXmlNode,
                                      System.Xml.XPath.XPathNavigator componentsXmlNode,
                                      System.Xml.XmlNode userComponentsXmlNode,
                                      ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode,
                   componentsXmlNode, userComponentsXmlNode, MTBConfiguration) {
            InitializeComponent();

            // Every speed track bar, including the base speed at index 7, accepts only 1 to 40.
            for (int i = 0; i < m_speeds.Length; i++) {
                m_speeds[i].Minimum = 1;
                m_speeds[i].Maximum = 40;
            }
            m_SpeedOffset = 0;
            m_SpeedGain = 1;

        }
        #endregion

        /// <summary>
        /// Disposes the components container only on an explicit dispose, then lets the base class
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Sets only names and localized resource values on inherited controls. The BeginInit and
        /// EndInit pairs bracket the track bar and numeric controls so their settings are applied
        /// together.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PropCfgFocus_Axioplan2));
            ((ISupportInitialize)(this.numericUpDownQuickdrop)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed1)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed2)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed3)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed4)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed5)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed6)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed7)).BeginInit();
            ((ISupportInitialize)(this.trackBarSpeed8)).BeginInit();
            // 
            // checkBoxParfocal
            // 
            this.checkBoxParfocal.Name = "checkBoxParfocal";
            // 
            // checkBoxHandwheel
            // 
            this.checkBoxHandwheel.Name = "checkBoxHandwheel";
            // 
            // checkBoxSoftwareLimits
            // 
            this.checkBoxSoftwareLimits.Name = "checkBoxSoftwareLimits";
            // 
            // checkBoxQuickdrop
            // 
            this.checkBoxQuickdrop.Name = "checkBoxQuickdrop";
            this.checkBoxQuickdrop.Visible = ((bool)(resources.GetObject("checkBoxQuickdrop.Visible")));
            // 
            // panelQuickdropDistance
            // 
            this.panelQuickdropDistance.Name = "panelQuickdropDistance";
            this.panelQuickdropDistance.Visible = ((bool)(resources.GetObject("panelQuickdropDistance.Visible")));
            // 
            // numericUpDownQuickdrop
            // 
            this.numericUpDownQuickdrop.Name = "numericUpDownQuickdrop";
            // 
            // labelQuickdropMm
            // 
            this.labelQuickdropMm.Name = "labelQuickdropMm";
            // 
            // panelLoadWorkQuickdrop
            // 
            this.panelLoadWorkQuickdrop.Name = "panelLoadWorkQuickdrop";
            this.panelLoadWorkQuickdrop.Visible = ((bool)(resources.GetObject("panelLoadWorkQuickdrop.Visible")));
            // 
            // labelLoadWorkQuickdrop
            // 
            this.labelLoadWorkQuickdrop.Name = "labelLoadWorkQuickdrop";
            // 
            // numericUpDownLoadWorkQuickdrop
            // 
            this.numericUpDownLoadWorkQuickdrop.Name = "numericUpDownLoadWorkQuickdrop";
            // 
            // labelLoadWorkQuickdropMm
            // 
            this.labelLoadWorkQuickdropMm.Name = "labelLoadWorkQuickdropMm";
            // 
            // groupBoxFocusSpeed
            // 
            this.groupBoxFocusSpeed.Name = "groupBoxFocusSpeed";
            // 
            // labelSlow
            // 
            this.labelSlow.Name = "labelSlow";
            // 
            // labelFast
            // 
            this.labelFast.Name = "labelFast";
            // 
            // panelObj1
            // 
            this.panelObj1.Name = "panelObj1";
            // 
            // trackBarSpeed1
            // 
            this.trackBarSpeed1.Name = "trackBarSpeed1";
            // 
            // labelSpeed1
            // 
            this.labelSpeed1.Name = "labelSpeed1";
            // 
            // labelObj1
            // 
            this.labelObj1.Name = "labelObj1";
            // 
            // panelObj2
            // 
            this.panelObj2.Name = "panelObj2";
            // 
            // labelSpeed2
            // 
            this.labelSpeed2.Name = "labelSpeed2";
            // 
            // trackBarSpeed2
            // 
            this.trackBarSpeed2.Name = "trackBarSpeed2";
            // 
            // labelObj2
            // 
            this.labelObj2.Name = "labelObj2";
            // 
            // panelObj3
            // 
            this.panelObj3.Name = "panelObj3";
            // 
            // labelSpeed3
            // 
            this.labelSpeed3.Name = "labelSpeed3";
            // 
            // trackBarSpeed3
            // 
            this.trackBarSpeed3.Name = "trackBarSpeed3";
            // 
            // labelObj3
            // 
            this.labelObj3.Name = "labelObj3";
            // 
            // panelObj4
            // 
            this.panelObj4.Name = "panelObj4";
            // 
            // labelSpeed4
            // 
            this.labelSpeed4.Name = "labelSpeed4";
            // 
            // trackBarSpeed4
            // 
            this.trackBarSpeed4.Name = "trackBarSpeed4";
            // 
            // labelObj4
            // 
            this.labelObj4.Name = "labelObj4";
            // 
            // panelObj5
            // 
            this.panelObj5.Name = "panelObj5";
            // 
            // labelSpeed5
            // 
            this.labelSpeed5.Name = "labelSpeed5";
            // 
            // trackBarSpeed5
            // 
            this.trackBarSpeed5.Name = "trackBarSpeed5";
            // 
            // labelObj5
            // 
            this.labelObj5.Name = "labelObj5";
            // 
            // panelObj6
            // 
            this.panelObj6.Name = "panelObj6";
            // 
            // labelSpeed6
            // 
            this.labelSpeed6.Name = "labelSpeed6";
            // 
            // trackBarSpeed6
            // 
            this.trackBarSpeed6.Name = "trackBarSpeed6";
            // 
            // labelObj6
            // 
            this.labelObj6.Name = "labelObj6";
            // 
            // panelObj7
            // 
            this.panelObj7.Name = "panelObj7";
            // 
            // labelSpeed7
            // 
            this.labelSpeed7.Name = "labelSpeed7";
            // 
            // trackBarSpeed7
            // 
            this.trackBarSpeed7.Name = "trackBarSpeed7";
            // 
            // labelObj7
            // 
            this.labelObj7.Name = "labelObj7";
            // 
            // panelObj8
            // 
            this.panelObj8.Name = "panelObj8";
            // 
            // labelSpeed8
            // 
            this.labelSpeed8.Name = "labelSpeed8";
            // 
            // trackBarSpeed8
            // 
            this.trackBarSpeed8.Name = "trackBarSpeed8";
            // 
            // labelObj8
            // 
            this.labelObj8.Name = "labelObj8";
            this.labelObj8.Text = resources.GetString("labelObj8.Text");
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Name = "panelCfgControls";
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Name = "groupBoxBase";
            // 
            // PropCfgFocus_Axioplan2
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "PropCfgFocus_Axioplan2";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            ((ISupportInitialize)(this.numericUpDownQuickdrop)).EndInit();
            ((ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed1)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed2)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed3)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed4)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed5)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed6)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed7)).EndInit();
            ((ISupportInitialize)(this.trackBarSpeed8)).EndInit();

        }
        #endregion

        #region [abstract member implementation]
        protected override void Init() {
            base.Init();

            // Each of Init, ReadSettings and SaveSettings creates its own IO object from m_port
            // and m_procID, so no IO object is kept between calls.
            MTBConfigIOAxioplan2 cIO = new MTBConfigIOAxioplan2(m_port, m_procID);
            string Proj;
            cIO.GetFirmwareVersion((short)8,out Proj);
            // Any project id other than "SF" stops the page before any settings are read.
            if (Proj != "SF") {
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                     MTBConfigResource.GetResString("Exception.WrongDevice"), "Axioplan 2"));
            }

            // If this reads zero or less, the count stays 0, so every objective panel and the
            // parfocal box are hidden.
            if (cIO.ReadDec((short)8,  "Cr2,0") > 0) {
                m_numObjectives = cIO.ReadDec((short)8, "Cr2,2");
                // More than seven objectives is rejected because there are only seven objective
                // panels, and m_speeds[7] holds the base speed rather than an eighth objective.
                if (m_numObjectives > 7) {
                    throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                        MTBConfigResource.GetResString("Exception.InvalidChangerPos"),
                                        MTBConfigResource.GetResString("Comp.Nosepiece")));
                }
            } else {
                m_numObjectives = 0;
            }
            // Panels open in order, so a count of 3 shows panelObj1 to panelObj3 and hides panels
            // 4 to 7.
            panelObj1.Visible = (m_numObjectives > 0);
            panelObj2.Visible = (m_numObjectives > 1);
            panelObj3.Visible = (m_numObjectives > 2);
            panelObj4.Visible = (m_numObjectives > 3);
            panelObj5.Visible = (m_numObjectives > 4);
            panelObj6.Visible = (m_numObjectives > 5);
            panelObj7.Visible = (m_numObjectives > 6);

            // Parfocal needs at least two objectives, and SaveSettings applies the same check.
            checkBoxParfocal.Visible = (m_numObjectives > 1);
        }
        protected override void ReadSettings() {
            base.ReadSettings();
            MTBConfigIOAxioplan2 cIO = new MTBConfigIOAxioplan2(m_port, m_procID);

            // The connection is checked before any value is read.
            cIO.CheckConnection();

            // Each switch is checked when the device returns a positive value.
            checkBoxHandwheel.Checked = (cIO.ReadDec((short)6, "Zm4") > 0);
            checkBoxSoftwareLimits.Checked = (cIO.ReadDec((short)6, "Zm5") > 0);
            checkBoxParfocal.Checked = (cIO.ReadDec((short)6, "Zm6") > 0);

            for (int i = 0; i < m_numObjectives; i++) {
                // Reads one value of parameter 3 for objective i + 1; for example, i = 0 reads
                // index 1 into m_speeds[0].
                ulong[] param = cIO.ReadParam((short)6, i + 1, (short)3, 1);
                // A device value outside 1 to 40 makes the TrackBar Value setter throw
                // ArgumentOutOfRangeException.
                m_speeds[i].Value = (int)param[0];
            }
            // Parameter index 0 holds the base speed, which goes to m_speeds[7]. Objective speeds
            // use indices 1 to seven, so m_speeds[i] pairs with index i + 1.
            ulong[] paramZ = cIO.ReadParam((short)6, 0, (short)19, 1);
            m_speeds[7].Value = (int)paramZ[0];
        }
        protected override void SaveSettings() {
            base.SaveSettings();
            MTBConfigIOAxioplan2 cIO = new MTBConfigIOAxioplan2(m_port, m_procID);

            cIO.CheckConnection();

            // Each switch is written as 0 or 1 with invariant formatting, so a checked handwheel
            // box sends "ZM4,1".
            cIO.Write((short)6, String.Format(System.Globalization.CultureInfo.InvariantCulture, "ZM4,{0:D}", checkBoxHandwheel.Checked ? 1 : 0));
            cIO.Write((short)6, String.Format(System.Globalization.CultureInfo.InvariantCulture, "ZM5,{0:D}", checkBoxSoftwareLimits.Checked ? 1 : 0));
            // ZM6 is written only when the parfocal box is shown, so a hidden box never overwrites
            // the device setting.
            if (m_numObjectives > 1) {
                cIO.Write((short)6, String.Format(System.Globalization.CultureInfo.InvariantCulture, "ZM6,{0:D}", checkBoxParfocal.Checked ? 1 : 0));
            }
            
            // One single-element buffer is reused for every WriteParam call, with its value
            // replaced before each write.
            ulong[] dValues = new ulong[1];
            for (int i = 0; i < m_numObjectives; i++) {
                dValues[0] = (ulong)m_speeds[i].Value;
                // Uses the same layout as ReadSettings: objective i goes to parameter 3 at index i
                // + 1, and the base speed goes to parameter 19 at index 0.
                cIO.WriteParam((short)6, i + 1, 3, 1, dValues, 3);
            }
            dValues[0] = (ulong)m_speeds[7].Value;
            cIO.WriteParam((short)6, 0, 19, 1, dValues, 3);
            // Called once, after every WriteParam call on device 6.
            cIO.FixWrittenParam((short)6);
        }
        #endregion
    }
}
