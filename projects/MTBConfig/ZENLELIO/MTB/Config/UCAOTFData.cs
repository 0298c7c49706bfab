/*
 * User control with three numeric text fields (wavelength, frequency and power), exposed as raw
 * strings. Each box is given a pattern of digits with an optional single '.' or ',' separator.
 * Commas become dots when a box loses focus, and IsValid checks that all three values parse as
 * doubles and none is zero.
 */
using System;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
    public class UCAOTFData:UserControl
    {
        RegularExpressionTextbox wavelength;
        RegularExpressionTextbox frequency;
        RegularExpressionTextbox power;
        private System.ComponentModel.IContainer components;

        public UCAOTFData()
        {
            InitializeComponent();
        }


        public string Wavelength
        {
            // Returns the text as typed, which can still hold a comma until the box has been left.
            get { return this.wavelength.Text; }
            set { wavelength.Text = value; }
        }

        public string Frequency
        {
            get { return this.frequency.Text; }
            set { frequency.Text = value; }
        }

        public string Power
        {
            get { return this.power.Text; }
            set { power.Text = value; }
        }

        /// <summary>
        /// test wether the data values are correctly set
        /// </summary>
        /// <returns>true of all valus are set, false otherwise</returns>
        public bool IsValid()
        {
            double wavelength;
            // Parsing uses the current culture, and an empty box fails here and returns false.
            if (!Double.TryParse(this.wavelength.Text, out wavelength))
            {
                return false;
            }

            double frequency;
            if (!Double.TryParse(this.frequency.Text, out frequency))
            {
                return false;
            }

            double power;
            if (!Double.TryParse(this.power.Text, out power))
            {
                return false;
            }
            // Zero in any field counts as invalid, so "0" or "0.0" returns false even though it
            // parses.
            return (power != 0 && wavelength != 0 && frequency != 0);
        }

        private void ReplaceComma(object sender, EventArgs e)
        {
            RegularExpressionTextbox tb = (RegularExpressionTextbox)sender;
            // Runs on Leave for all three boxes, so "532,5" becomes "532.5".
            tb.Text = tb.Text.Replace(',', '.');
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UCAOTFData));
            this.power = new RegularExpressionTextbox();
            this.frequency = new RegularExpressionTextbox();
            this.wavelength = new RegularExpressionTextbox();
            this.SuspendLayout();
            // 
            // power
            // 
            resources.ApplyResources(this.power, "power");
            this.power.Name = "power";
            this.power.RegularExpression = "([0-9][0-9]*([.,][0-9]*)?)?";
            this.power.Leave += new System.EventHandler(this.ReplaceComma);
            // 
            // frequency
            // 
            resources.ApplyResources(this.frequency, "frequency");
            this.frequency.Name = "frequency";
            this.frequency.RegularExpression = "([0-9][0-9]*([.,][0-9]*)?)?";
            this.frequency.Leave += new System.EventHandler(this.ReplaceComma);
            // 
            // wavelength
            // 
            resources.ApplyResources(this.wavelength, "wavelength");
            this.wavelength.Name = "wavelength";
            this.wavelength.RegularExpression = "([0-9][0-9]*([.,][0-9]*)?)?";
            this.wavelength.Leave += new System.EventHandler(this.ReplaceComma);
            // 
            // UCAOTFData
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.power);
            this.Controls.Add(this.frequency);
            this.Controls.Add(this.wavelength);
            this.Name = "UCAOTFData";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
