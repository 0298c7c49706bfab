using System;
using System.Windows.Forms;
using System.ComponentModel;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.Config
{
    partial class PropCfgFocus
    {
        private System.ComponentModel.IContainer components;

        #region Constructor/Destructor
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Initializes the components
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgFocus));
            this.checkBoxParfocal = new System.Windows.Forms.CheckBox();
            this.checkBoxHandwheel = new System.Windows.Forms.CheckBox();
            this.checkBoxSoftwareLimits = new System.Windows.Forms.CheckBox();
            this.checkBoxQuickdrop = new System.Windows.Forms.CheckBox();
            this.panelQuickdropDistance = new System.Windows.Forms.Panel();
            this.labelQuickdropMm = new System.Windows.Forms.Label();
            this.numericUpDownQuickdrop = new System.Windows.Forms.NumericUpDown();
            this.panelLoadWorkQuickdrop = new System.Windows.Forms.Panel();
            this.labelLoadWorkQuickdropMm = new System.Windows.Forms.Label();
            this.numericUpDownLoadWorkQuickdrop = new System.Windows.Forms.NumericUpDown();
            this.labelLoadWorkQuickdrop = new System.Windows.Forms.Label();
            this.groupBoxFocusSpeed = new System.Windows.Forms.GroupBox();
            this.labelSlow = new System.Windows.Forms.Label();
            this.panelObj7 = new System.Windows.Forms.Panel();
            this.labelSpeed7 = new System.Windows.Forms.Label();
            this.trackBarSpeed7 = new System.Windows.Forms.TrackBar();
            this.labelObj7 = new System.Windows.Forms.Label();
            this.panelObj6 = new System.Windows.Forms.Panel();
            this.labelSpeed6 = new System.Windows.Forms.Label();
            this.trackBarSpeed6 = new System.Windows.Forms.TrackBar();
            this.labelObj6 = new System.Windows.Forms.Label();
            this.panelObj5 = new System.Windows.Forms.Panel();
            this.labelSpeed5 = new System.Windows.Forms.Label();
            this.trackBarSpeed5 = new System.Windows.Forms.TrackBar();
            this.labelObj5 = new System.Windows.Forms.Label();
            this.panelObj4 = new System.Windows.Forms.Panel();
            this.labelSpeed4 = new System.Windows.Forms.Label();
            this.trackBarSpeed4 = new System.Windows.Forms.TrackBar();
            this.labelObj4 = new System.Windows.Forms.Label();
            this.panelObj3 = new System.Windows.Forms.Panel();
            this.labelSpeed3 = new System.Windows.Forms.Label();
            this.trackBarSpeed3 = new System.Windows.Forms.TrackBar();
            this.labelObj3 = new System.Windows.Forms.Label();
            this.panelObj2 = new System.Windows.Forms.Panel();
            this.labelSpeed2 = new System.Windows.Forms.Label();
            this.trackBarSpeed2 = new System.Windows.Forms.TrackBar();
            this.labelObj2 = new System.Windows.Forms.Label();
            this.labelFast = new System.Windows.Forms.Label();
            this.panelObj1 = new System.Windows.Forms.Panel();
            this.trackBarSpeed1 = new System.Windows.Forms.TrackBar();
            this.labelSpeed1 = new System.Windows.Forms.Label();
            this.labelObj1 = new System.Windows.Forms.Label();
            this.panelObj8 = new System.Windows.Forms.Panel();
            this.labelSpeed8 = new System.Windows.Forms.Label();
            this.trackBarSpeed8 = new System.Windows.Forms.TrackBar();
            this.labelObj8 = new System.Windows.Forms.Label();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.panelQuickdropDistance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuickdrop)).BeginInit();
            this.panelLoadWorkQuickdrop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).BeginInit();
            this.groupBoxFocusSpeed.SuspendLayout();
            this.panelObj7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed7)).BeginInit();
            this.panelObj6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed6)).BeginInit();
            this.panelObj5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed5)).BeginInit();
            this.panelObj4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed4)).BeginInit();
            this.panelObj3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed3)).BeginInit();
            this.panelObj2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed2)).BeginInit();
            this.panelObj1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed1)).BeginInit();
            this.panelObj8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed8)).BeginInit();
            this.SuspendLayout();
            // 
            // CfgRead
            // 
            resources.ApplyResources(this.CfgRead, "CfgRead");
            // 
            // CfgSave
            // 
            resources.ApplyResources(this.CfgSave, "CfgSave");
            // 
            // panelCfgControls
            // 
            resources.ApplyResources(this.panelCfgControls, "panelCfgControls");
            this.panelCfgControls.Controls.Add(this.checkBoxParfocal);
            this.panelCfgControls.Controls.Add(this.checkBoxHandwheel);
            this.panelCfgControls.Controls.Add(this.checkBoxSoftwareLimits);
            this.panelCfgControls.Controls.Add(this.checkBoxQuickdrop);
            this.panelCfgControls.Controls.Add(this.groupBoxFocusSpeed);
            this.panelCfgControls.Controls.Add(this.panelQuickdropDistance);
            this.panelCfgControls.Controls.Add(this.panelLoadWorkQuickdrop);
            // 
            // groupBoxBase
            // 
            resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
            // 
            // checkBoxParfocal
            // 
            resources.ApplyResources(this.checkBoxParfocal, "checkBoxParfocal");
            this.checkBoxParfocal.Name = "checkBoxParfocal";
            // 
            // checkBoxHandwheel
            // 
            resources.ApplyResources(this.checkBoxHandwheel, "checkBoxHandwheel");
            this.checkBoxHandwheel.Name = "checkBoxHandwheel";
            // 
            // checkBoxSoftwareLimits
            // 
            resources.ApplyResources(this.checkBoxSoftwareLimits, "checkBoxSoftwareLimits");
            this.checkBoxSoftwareLimits.Name = "checkBoxSoftwareLimits";
            // 
            // checkBoxQuickdrop
            // 
            resources.ApplyResources(this.checkBoxQuickdrop, "checkBoxQuickdrop");
            this.checkBoxQuickdrop.Name = "checkBoxQuickdrop";
            this.checkBoxQuickdrop.CheckedChanged += new System.EventHandler(this.checkBoxQuickdrop_CheckedChanged);
            // 
            // panelQuickdropDistance
            // 
            resources.ApplyResources(this.panelQuickdropDistance, "panelQuickdropDistance");
            this.panelQuickdropDistance.Controls.Add(this.labelQuickdropMm);
            this.panelQuickdropDistance.Controls.Add(this.numericUpDownQuickdrop);
            this.panelQuickdropDistance.Name = "panelQuickdropDistance";
            // 
            // labelQuickdropMm
            // 
            resources.ApplyResources(this.labelQuickdropMm, "labelQuickdropMm");
            this.labelQuickdropMm.Name = "labelQuickdropMm";
            // 
            // numericUpDownQuickdrop
            // 
            resources.ApplyResources(this.numericUpDownQuickdrop, "numericUpDownQuickdrop");
            this.numericUpDownQuickdrop.Name = "numericUpDownQuickdrop";
            // 
            // panelLoadWorkQuickdrop
            // 
            resources.ApplyResources(this.panelLoadWorkQuickdrop, "panelLoadWorkQuickdrop");
            this.panelLoadWorkQuickdrop.Controls.Add(this.labelLoadWorkQuickdropMm);
            this.panelLoadWorkQuickdrop.Controls.Add(this.numericUpDownLoadWorkQuickdrop);
            this.panelLoadWorkQuickdrop.Controls.Add(this.labelLoadWorkQuickdrop);
            this.panelLoadWorkQuickdrop.Name = "panelLoadWorkQuickdrop";
            // 
            // labelLoadWorkQuickdropMm
            // 
            resources.ApplyResources(this.labelLoadWorkQuickdropMm, "labelLoadWorkQuickdropMm");
            this.labelLoadWorkQuickdropMm.Name = "labelLoadWorkQuickdropMm";
            // 
            // numericUpDownLoadWorkQuickdrop
            // 
            resources.ApplyResources(this.numericUpDownLoadWorkQuickdrop, "numericUpDownLoadWorkQuickdrop");
            this.numericUpDownLoadWorkQuickdrop.Name = "numericUpDownLoadWorkQuickdrop";
            // 
            // labelLoadWorkQuickdrop
            // 
            resources.ApplyResources(this.labelLoadWorkQuickdrop, "labelLoadWorkQuickdrop");
            this.labelLoadWorkQuickdrop.Name = "labelLoadWorkQuickdrop";
            // 
            // groupBoxFocusSpeed
            // 
            resources.ApplyResources(this.groupBoxFocusSpeed, "groupBoxFocusSpeed");
            this.groupBoxFocusSpeed.Controls.Add(this.labelSlow);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj7);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj6);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj5);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj4);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj3);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj2);
            this.groupBoxFocusSpeed.Controls.Add(this.labelFast);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj1);
            this.groupBoxFocusSpeed.Controls.Add(this.panelObj8);
            this.groupBoxFocusSpeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxFocusSpeed.Name = "groupBoxFocusSpeed";
            this.groupBoxFocusSpeed.TabStop = false;
            // 
            // labelSlow
            // 
            resources.ApplyResources(this.labelSlow, "labelSlow");
            this.labelSlow.Name = "labelSlow";
            // 
            // panelObj7
            // 
            resources.ApplyResources(this.panelObj7, "panelObj7");
            this.panelObj7.Controls.Add(this.labelSpeed7);
            this.panelObj7.Controls.Add(this.trackBarSpeed7);
            this.panelObj7.Controls.Add(this.labelObj7);
            this.panelObj7.Name = "panelObj7";
            // 
            // labelSpeed7
            // 
            resources.ApplyResources(this.labelSpeed7, "labelSpeed7");
            this.labelSpeed7.Name = "labelSpeed7";
            // 
            // trackBarSpeed7
            // 
            resources.ApplyResources(this.trackBarSpeed7, "trackBarSpeed7");
            this.trackBarSpeed7.Name = "trackBarSpeed7";
            this.trackBarSpeed7.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed7.ValueChanged += new System.EventHandler(this.trackBarSpeed7_ValueChanged);
            // 
            // labelObj7
            // 
            resources.ApplyResources(this.labelObj7, "labelObj7");
            this.labelObj7.Name = "labelObj7";
            // 
            // panelObj6
            // 
            resources.ApplyResources(this.panelObj6, "panelObj6");
            this.panelObj6.Controls.Add(this.labelSpeed6);
            this.panelObj6.Controls.Add(this.trackBarSpeed6);
            this.panelObj6.Controls.Add(this.labelObj6);
            this.panelObj6.Name = "panelObj6";
            // 
            // labelSpeed6
            // 
            resources.ApplyResources(this.labelSpeed6, "labelSpeed6");
            this.labelSpeed6.Name = "labelSpeed6";
            // 
            // trackBarSpeed6
            // 
            resources.ApplyResources(this.trackBarSpeed6, "trackBarSpeed6");
            this.trackBarSpeed6.Name = "trackBarSpeed6";
            this.trackBarSpeed6.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed6.ValueChanged += new System.EventHandler(this.trackBarSpeed6_ValueChanged);
            // 
            // labelObj6
            // 
            resources.ApplyResources(this.labelObj6, "labelObj6");
            this.labelObj6.Name = "labelObj6";
            // 
            // panelObj5
            // 
            resources.ApplyResources(this.panelObj5, "panelObj5");
            this.panelObj5.Controls.Add(this.labelSpeed5);
            this.panelObj5.Controls.Add(this.trackBarSpeed5);
            this.panelObj5.Controls.Add(this.labelObj5);
            this.panelObj5.Name = "panelObj5";
            // 
            // labelSpeed5
            // 
            resources.ApplyResources(this.labelSpeed5, "labelSpeed5");
            this.labelSpeed5.Name = "labelSpeed5";
            // 
            // trackBarSpeed5
            // 
            resources.ApplyResources(this.trackBarSpeed5, "trackBarSpeed5");
            this.trackBarSpeed5.Name = "trackBarSpeed5";
            this.trackBarSpeed5.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed5.ValueChanged += new System.EventHandler(this.trackBarSpeed5_ValueChanged);
            // 
            // labelObj5
            // 
            resources.ApplyResources(this.labelObj5, "labelObj5");
            this.labelObj5.Name = "labelObj5";
            // 
            // panelObj4
            // 
            resources.ApplyResources(this.panelObj4, "panelObj4");
            this.panelObj4.Controls.Add(this.labelSpeed4);
            this.panelObj4.Controls.Add(this.trackBarSpeed4);
            this.panelObj4.Controls.Add(this.labelObj4);
            this.panelObj4.Name = "panelObj4";
            // 
            // labelSpeed4
            // 
            resources.ApplyResources(this.labelSpeed4, "labelSpeed4");
            this.labelSpeed4.Name = "labelSpeed4";
            // 
            // trackBarSpeed4
            // 
            resources.ApplyResources(this.trackBarSpeed4, "trackBarSpeed4");
            this.trackBarSpeed4.Name = "trackBarSpeed4";
            this.trackBarSpeed4.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed4.ValueChanged += new System.EventHandler(this.trackBarSpeed4_ValueChanged);
            // 
            // labelObj4
            // 
            resources.ApplyResources(this.labelObj4, "labelObj4");
            this.labelObj4.Name = "labelObj4";
            // 
            // panelObj3
            // 
            resources.ApplyResources(this.panelObj3, "panelObj3");
            this.panelObj3.Controls.Add(this.labelSpeed3);
            this.panelObj3.Controls.Add(this.trackBarSpeed3);
            this.panelObj3.Controls.Add(this.labelObj3);
            this.panelObj3.Name = "panelObj3";
            // 
            // labelSpeed3
            // 
            resources.ApplyResources(this.labelSpeed3, "labelSpeed3");
            this.labelSpeed3.Name = "labelSpeed3";
            // 
            // trackBarSpeed3
            // 
            resources.ApplyResources(this.trackBarSpeed3, "trackBarSpeed3");
            this.trackBarSpeed3.Name = "trackBarSpeed3";
            this.trackBarSpeed3.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed3.ValueChanged += new System.EventHandler(this.trackBarSpeed3_ValueChanged);
            // 
            // labelObj3
            // 
            resources.ApplyResources(this.labelObj3, "labelObj3");
            this.labelObj3.Name = "labelObj3";
            // 
            // panelObj2
            // 
            resources.ApplyResources(this.panelObj2, "panelObj2");
            this.panelObj2.Controls.Add(this.labelSpeed2);
            this.panelObj2.Controls.Add(this.trackBarSpeed2);
            this.panelObj2.Controls.Add(this.labelObj2);
            this.panelObj2.Name = "panelObj2";
            // 
            // labelSpeed2
            // 
            resources.ApplyResources(this.labelSpeed2, "labelSpeed2");
            this.labelSpeed2.Name = "labelSpeed2";
            // 
            // trackBarSpeed2
            // 
            resources.ApplyResources(this.trackBarSpeed2, "trackBarSpeed2");
            this.trackBarSpeed2.Name = "trackBarSpeed2";
            this.trackBarSpeed2.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed2.ValueChanged += new System.EventHandler(this.trackBarSpeed2_ValueChanged);
            // 
            // labelObj2
            // 
            resources.ApplyResources(this.labelObj2, "labelObj2");
            this.labelObj2.Name = "labelObj2";
            // 
            // labelFast
            // 
            resources.ApplyResources(this.labelFast, "labelFast");
            this.labelFast.Name = "labelFast";
            // 
            // panelObj1
            // 
            resources.ApplyResources(this.panelObj1, "panelObj1");
            this.panelObj1.Controls.Add(this.trackBarSpeed1);
            this.panelObj1.Controls.Add(this.labelSpeed1);
            this.panelObj1.Controls.Add(this.labelObj1);
            this.panelObj1.Name = "panelObj1";
            // 
            // trackBarSpeed1
            // 
            resources.ApplyResources(this.trackBarSpeed1, "trackBarSpeed1");
            this.trackBarSpeed1.Name = "trackBarSpeed1";
            this.trackBarSpeed1.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed1.ValueChanged += new System.EventHandler(this.trackBarSpeed1_ValueChanged);
            // 
            // labelSpeed1
            // 
            resources.ApplyResources(this.labelSpeed1, "labelSpeed1");
            this.labelSpeed1.Name = "labelSpeed1";
            // 
            // labelObj1
            // 
            resources.ApplyResources(this.labelObj1, "labelObj1");
            this.labelObj1.Name = "labelObj1";
            // 
            // panelObj8
            // 
            resources.ApplyResources(this.panelObj8, "panelObj8");
            this.panelObj8.Controls.Add(this.labelSpeed8);
            this.panelObj8.Controls.Add(this.trackBarSpeed8);
            this.panelObj8.Controls.Add(this.labelObj8);
            this.panelObj8.Name = "panelObj8";
            // 
            // labelSpeed8
            // 
            resources.ApplyResources(this.labelSpeed8, "labelSpeed8");
            this.labelSpeed8.Name = "labelSpeed8";
            // 
            // trackBarSpeed8
            // 
            resources.ApplyResources(this.trackBarSpeed8, "trackBarSpeed8");
            this.trackBarSpeed8.Name = "trackBarSpeed8";
            this.trackBarSpeed8.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarSpeed8.ValueChanged += new System.EventHandler(this.trackBarSpeed8_ValueChanged);
            // 
            // labelObj8
            // 
            resources.ApplyResources(this.labelObj8, "labelObj8");
            this.labelObj8.Name = "labelObj8";
            // 
            // PropCfgFocus
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "PropCfgFocus";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.panelQuickdropDistance.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuickdrop)).EndInit();
            this.panelLoadWorkQuickdrop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).EndInit();
            this.groupBoxFocusSpeed.ResumeLayout(false);
            this.panelObj7.ResumeLayout(false);
            this.panelObj7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed7)).EndInit();
            this.panelObj6.ResumeLayout(false);
            this.panelObj6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed6)).EndInit();
            this.panelObj5.ResumeLayout(false);
            this.panelObj5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed5)).EndInit();
            this.panelObj4.ResumeLayout(false);
            this.panelObj4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed4)).EndInit();
            this.panelObj3.ResumeLayout(false);
            this.panelObj3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed3)).EndInit();
            this.panelObj2.ResumeLayout(false);
            this.panelObj2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed2)).EndInit();
            this.panelObj1.ResumeLayout(false);
            this.panelObj1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed1)).EndInit();
            this.panelObj8.ResumeLayout(false);
            this.panelObj8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed8)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
