using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Summary description for PropCfgTFT_Phx.
    /// </summary>
    public class PropCfgTFT_Phx : PropCfg
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Constructor for use by the forms designer.
        /// </summary>
        public PropCfgTFT_Phx()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on explicit Dispose, not from the finalizer.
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
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
