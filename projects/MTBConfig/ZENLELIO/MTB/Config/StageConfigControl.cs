/*
 * Edits stage axis settings held in XML. The control reads the InvertDirection element and the
 * optional LoadPosition element of an X axis node and a Y axis node into check boxes and radio
 * buttons. Each user click is written straight back into those same nodes. Init must run before
 * the user clicks anything, because the click handlers write through m_xAxis and m_yAxis.
 * CommonInit sets the widgets from the XML and then calls the handlers itself, so the XML text is
 * rewritten in normalized form as soon as it is loaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Summary description for StageConfigControl.
    /// </summary>
    public class StageConfigControl : System.Windows.Forms.UserControl
    {
        #region UI Controls
        private System.Windows.Forms.GroupBox groupBoxAxisDirection;
        private System.Windows.Forms.CheckBox checkBoxInvertXAxis;
        private System.Windows.Forms.CheckBox checkBoxInvertYAxis;
        private System.Windows.Forms.GroupBox groupBoxLoadPosition;
        private System.Windows.Forms.PictureBox pictureBoxAxis;
        /// <summary>
        /// The four buttons cover the four combinations of X and Y limit, and they all share
        /// radioButtonLoadPos_Click, which decodes the checked one.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButtonXPosYPos;
        private System.Windows.Forms.RadioButton radioButtonXNegYNeg;
        private System.Windows.Forms.RadioButton radioButtonXNegYPos;
        private System.Windows.Forms.RadioButton radioButtonXPosYNeg;
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;


        #region Properties
        /// <summary>
        /// XML configuration node of the X axis
        /// </summary>
        private XmlNode m_xAxis;
        /// <summary>
        /// XML configuration node of the Y axis
        /// </summary>
        private XmlNode m_yAxis;

        /// <summary>
        /// true, if the axes have load position parameter
        /// </summary>
        private bool m_HasLoadPosition;


        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public StageConfigControl()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// initializes the control
        /// </summary>
        /// <param name="configStageNode">XML configuration node of the stage</param>
        public void Init(XmlNode configStageNode)
        {
            // The .// query takes the first XAxis element found anywhere below the stage node, not
            // only a direct child; if none exists, the field is null.
            m_xAxis = configStageNode.SelectSingleNode(".//XAxis");
            m_yAxis = configStageNode.SelectSingleNode(".//YAxis");

            CommonInit(m_xAxis, m_yAxis);
        }//Init

        /// <summary>
        /// Initializes the control
        /// </summary>
        /// <param name="configXNode">XML configuration node of the X axis</param>
        /// <param name="configYNode">XML configuration node of the Y axis</param>
        public void Init(XmlNode configXNode, XmlNode configYNode)
        {
            // Stored in fields because the click handlers, including the ones CommonInit calls,
            // write to these nodes.
            m_xAxis = configXNode;
            m_yAxis = configYNode;
            CommonInit(m_xAxis, m_yAxis);
        }

        /// <summary>
        /// Initializes the control
        /// </summary>
        /// <param name="config">XML configuration node of the stage</param>
        public void InitFromConfig(XmlNode config)
        {
            XmlNode x = config.SelectSingleNode(".//XAxis");
            XmlNode y = config.SelectSingleNode(".//YAxis");
            CommonInit(x, y);
        }//InitFromConfig

        /// <summary>
        /// Initializes the control
        /// </summary>
        /// <param name="x">XML configuration node of the X axis</param>
        /// <param name="y">XML configuration node of the Y axis</param>
        public void InitFromConfig(XmlNode x, XmlNode y)
        {
            CommonInit(x, y);
        }//InitFromConfig

        /// <summary>
        /// common part of control initialization
        /// </summary>
        /// <param name="x">XML configuration node of the X axis</param>
        /// <param name="y">XML configuration node of the Y axis</param>
        private void CommonInit(XmlNode x, XmlNode y)
        {
            //process axes direction parameters
            this.checkBoxInvertXAxis.Checked = (x["InvertDirection"].InnerText == "true");
            // For both axes, only the exact lowercase text true checks the box, so True, 1 or an
            // empty element leave it unchecked. A missing InvertDirection child makes the indexer
            // return null, and the InnerText read then throws.
            this.checkBoxInvertYAxis.Checked = (y["InvertDirection"].InnerText == "true");
            // Calling the handlers writes the checked state back to the XML, so a stored True
            // becomes false from here on.
            this.checkBoxInvertXAxis_Click(null, null);
            this.checkBoxInvertYAxis_Click(null, null);

            //process axes load position parameters, if any
            this.m_HasLoadPosition = ((x["LoadPosition"] != null) && (y["LoadPosition"] != null));
            // The load position group is shown only when both axes carry a LoadPosition element;
            // with one or none, it stays hidden and that XML is left unread.
            this.groupBoxLoadPosition.Visible = this.m_HasLoadPosition;
            if (this.m_HasLoadPosition)
            {
                // Any text other than PositiveLimit counts as the negative side, so NegativeLimit,
                // a misspelling or an empty element all select a Neg button.
                bool xPos = (x["LoadPosition"].InnerText == "PositiveLimit");
                bool yPos = (y["LoadPosition"].InnerText == "PositiveLimit");
                // The four conditions exclude each other, so exactly one button ends up checked;
                // for example, X PositiveLimit with Y NegativeLimit checks only
                // radioButtonXPosYNeg.
                this.radioButtonXPosYPos.Checked = (xPos && yPos);
                this.radioButtonXPosYNeg.Checked = (xPos && !yPos);
                this.radioButtonXNegYPos.Checked = (!xPos && yPos);
                this.radioButtonXNegYNeg.Checked = (!xPos && !yPos);
                // Rewrites both LoadPosition texts as exactly PositiveLimit or NegativeLimit.
                this.radioButtonLoadPos_Click(null, null);
            }
        }//CommonInit

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose, not on the finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }//Dispose

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StageConfigControl));
            this.groupBoxAxisDirection = new System.Windows.Forms.GroupBox();
            this.checkBoxInvertYAxis = new System.Windows.Forms.CheckBox();
            this.checkBoxInvertXAxis = new System.Windows.Forms.CheckBox();
            this.groupBoxLoadPosition = new System.Windows.Forms.GroupBox();
            this.radioButtonXPosYNeg = new System.Windows.Forms.RadioButton();
            this.radioButtonXNegYPos = new System.Windows.Forms.RadioButton();
            this.radioButtonXNegYNeg = new System.Windows.Forms.RadioButton();
            this.radioButtonXPosYPos = new System.Windows.Forms.RadioButton();
            this.pictureBoxAxis = new System.Windows.Forms.PictureBox();
            this.groupBoxAxisDirection.SuspendLayout();
            this.groupBoxLoadPosition.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxAxisDirection
            // 
            this.groupBoxAxisDirection.AccessibleDescription = resources.GetString("groupBoxAxisDirection.AccessibleDescription");
            this.groupBoxAxisDirection.AccessibleName = resources.GetString("groupBoxAxisDirection.AccessibleName");
            this.groupBoxAxisDirection.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBoxAxisDirection.Anchor")));
            this.groupBoxAxisDirection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBoxAxisDirection.BackgroundImage")));
            this.groupBoxAxisDirection.Controls.Add(this.checkBoxInvertYAxis);
            this.groupBoxAxisDirection.Controls.Add(this.checkBoxInvertXAxis);
            this.groupBoxAxisDirection.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBoxAxisDirection.Dock")));
            this.groupBoxAxisDirection.Enabled = ((bool)(resources.GetObject("groupBoxAxisDirection.Enabled")));
            this.groupBoxAxisDirection.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxAxisDirection.Font = ((System.Drawing.Font)(resources.GetObject("groupBoxAxisDirection.Font")));
            this.groupBoxAxisDirection.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBoxAxisDirection.ImeMode")));
            this.groupBoxAxisDirection.Location = ((System.Drawing.Point)(resources.GetObject("groupBoxAxisDirection.Location")));
            this.groupBoxAxisDirection.Name = "groupBoxAxisDirection";
            this.groupBoxAxisDirection.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBoxAxisDirection.RightToLeft")));
            this.groupBoxAxisDirection.Size = ((System.Drawing.Size)(resources.GetObject("groupBoxAxisDirection.Size")));
            this.groupBoxAxisDirection.TabIndex = ((int)(resources.GetObject("groupBoxAxisDirection.TabIndex")));
            this.groupBoxAxisDirection.TabStop = false;
            this.groupBoxAxisDirection.Text = resources.GetString("groupBoxAxisDirection.Text");
            this.groupBoxAxisDirection.Visible = ((bool)(resources.GetObject("groupBoxAxisDirection.Visible")));
            // 
            // checkBoxInvertYAxis
            // 
            this.checkBoxInvertYAxis.AccessibleDescription = resources.GetString("checkBoxInvertYAxis.AccessibleDescription");
            this.checkBoxInvertYAxis.AccessibleName = resources.GetString("checkBoxInvertYAxis.AccessibleName");
            this.checkBoxInvertYAxis.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkBoxInvertYAxis.Anchor")));
            this.checkBoxInvertYAxis.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkBoxInvertYAxis.Appearance")));
            this.checkBoxInvertYAxis.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkBoxInvertYAxis.BackgroundImage")));
            this.checkBoxInvertYAxis.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxInvertYAxis.CheckAlign")));
            this.checkBoxInvertYAxis.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkBoxInvertYAxis.Dock")));
            this.checkBoxInvertYAxis.Enabled = ((bool)(resources.GetObject("checkBoxInvertYAxis.Enabled")));
            this.checkBoxInvertYAxis.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkBoxInvertYAxis.FlatStyle")));
            this.checkBoxInvertYAxis.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxInvertYAxis.Font")));
            this.checkBoxInvertYAxis.Image = ((System.Drawing.Image)(resources.GetObject("checkBoxInvertYAxis.Image")));
            this.checkBoxInvertYAxis.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxInvertYAxis.ImageAlign")));
            this.checkBoxInvertYAxis.ImageIndex = ((int)(resources.GetObject("checkBoxInvertYAxis.ImageIndex")));
            this.checkBoxInvertYAxis.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkBoxInvertYAxis.ImeMode")));
            this.checkBoxInvertYAxis.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxInvertYAxis.Location")));
            this.checkBoxInvertYAxis.Name = "checkBoxInvertYAxis";
            this.checkBoxInvertYAxis.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkBoxInvertYAxis.RightToLeft")));
            this.checkBoxInvertYAxis.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxInvertYAxis.Size")));
            this.checkBoxInvertYAxis.TabIndex = ((int)(resources.GetObject("checkBoxInvertYAxis.TabIndex")));
            this.checkBoxInvertYAxis.Text = resources.GetString("checkBoxInvertYAxis.Text");
            this.checkBoxInvertYAxis.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxInvertYAxis.TextAlign")));
            this.checkBoxInvertYAxis.Visible = ((bool)(resources.GetObject("checkBoxInvertYAxis.Visible")));
            this.checkBoxInvertYAxis.Click += new System.EventHandler(this.checkBoxInvertYAxis_Click);
            // 
            // checkBoxInvertXAxis
            // 
            this.checkBoxInvertXAxis.AccessibleDescription = resources.GetString("checkBoxInvertXAxis.AccessibleDescription");
            this.checkBoxInvertXAxis.AccessibleName = resources.GetString("checkBoxInvertXAxis.AccessibleName");
            this.checkBoxInvertXAxis.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkBoxInvertXAxis.Anchor")));
            this.checkBoxInvertXAxis.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkBoxInvertXAxis.Appearance")));
            this.checkBoxInvertXAxis.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkBoxInvertXAxis.BackgroundImage")));
            this.checkBoxInvertXAxis.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxInvertXAxis.CheckAlign")));
            this.checkBoxInvertXAxis.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkBoxInvertXAxis.Dock")));
            this.checkBoxInvertXAxis.Enabled = ((bool)(resources.GetObject("checkBoxInvertXAxis.Enabled")));
            this.checkBoxInvertXAxis.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkBoxInvertXAxis.FlatStyle")));
            this.checkBoxInvertXAxis.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxInvertXAxis.Font")));
            this.checkBoxInvertXAxis.Image = ((System.Drawing.Image)(resources.GetObject("checkBoxInvertXAxis.Image")));
            this.checkBoxInvertXAxis.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxInvertXAxis.ImageAlign")));
            this.checkBoxInvertXAxis.ImageIndex = ((int)(resources.GetObject("checkBoxInvertXAxis.ImageIndex")));
            this.checkBoxInvertXAxis.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkBoxInvertXAxis.ImeMode")));
            this.checkBoxInvertXAxis.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxInvertXAxis.Location")));
            this.checkBoxInvertXAxis.Name = "checkBoxInvertXAxis";
            this.checkBoxInvertXAxis.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkBoxInvertXAxis.RightToLeft")));
            this.checkBoxInvertXAxis.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxInvertXAxis.Size")));
            this.checkBoxInvertXAxis.TabIndex = ((int)(resources.GetObject("checkBoxInvertXAxis.TabIndex")));
            this.checkBoxInvertXAxis.Text = resources.GetString("checkBoxInvertXAxis.Text");
            this.checkBoxInvertXAxis.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkBoxInvertXAxis.TextAlign")));
            this.checkBoxInvertXAxis.Visible = ((bool)(resources.GetObject("checkBoxInvertXAxis.Visible")));
            this.checkBoxInvertXAxis.Click += new System.EventHandler(this.checkBoxInvertXAxis_Click);
            // 
            // groupBoxLoadPosition
            // 
            this.groupBoxLoadPosition.AccessibleDescription = resources.GetString("groupBoxLoadPosition.AccessibleDescription");
            this.groupBoxLoadPosition.AccessibleName = resources.GetString("groupBoxLoadPosition.AccessibleName");
            this.groupBoxLoadPosition.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBoxLoadPosition.Anchor")));
            this.groupBoxLoadPosition.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBoxLoadPosition.BackgroundImage")));
            this.groupBoxLoadPosition.Controls.Add(this.radioButtonXPosYNeg);
            this.groupBoxLoadPosition.Controls.Add(this.radioButtonXNegYPos);
            this.groupBoxLoadPosition.Controls.Add(this.radioButtonXNegYNeg);
            this.groupBoxLoadPosition.Controls.Add(this.radioButtonXPosYPos);
            this.groupBoxLoadPosition.Controls.Add(this.pictureBoxAxis);
            this.groupBoxLoadPosition.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBoxLoadPosition.Dock")));
            this.groupBoxLoadPosition.Enabled = ((bool)(resources.GetObject("groupBoxLoadPosition.Enabled")));
            this.groupBoxLoadPosition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxLoadPosition.Font = ((System.Drawing.Font)(resources.GetObject("groupBoxLoadPosition.Font")));
            this.groupBoxLoadPosition.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBoxLoadPosition.ImeMode")));
            this.groupBoxLoadPosition.Location = ((System.Drawing.Point)(resources.GetObject("groupBoxLoadPosition.Location")));
            this.groupBoxLoadPosition.Name = "groupBoxLoadPosition";
            this.groupBoxLoadPosition.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBoxLoadPosition.RightToLeft")));
            this.groupBoxLoadPosition.Size = ((System.Drawing.Size)(resources.GetObject("groupBoxLoadPosition.Size")));
            this.groupBoxLoadPosition.TabIndex = ((int)(resources.GetObject("groupBoxLoadPosition.TabIndex")));
            this.groupBoxLoadPosition.TabStop = false;
            this.groupBoxLoadPosition.Text = resources.GetString("groupBoxLoadPosition.Text");
            this.groupBoxLoadPosition.Visible = ((bool)(resources.GetObject("groupBoxLoadPosition.Visible")));
            // 
            // radioButtonXPosYNeg
            // 
            this.radioButtonXPosYNeg.AccessibleDescription = resources.GetString("radioButtonXPosYNeg.AccessibleDescription");
            this.radioButtonXPosYNeg.AccessibleName = resources.GetString("radioButtonXPosYNeg.AccessibleName");
            this.radioButtonXPosYNeg.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("radioButtonXPosYNeg.Anchor")));
            this.radioButtonXPosYNeg.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("radioButtonXPosYNeg.Appearance")));
            this.radioButtonXPosYNeg.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButtonXPosYNeg.BackgroundImage")));
            this.radioButtonXPosYNeg.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXPosYNeg.CheckAlign")));
            this.radioButtonXPosYNeg.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("radioButtonXPosYNeg.Dock")));
            this.radioButtonXPosYNeg.Enabled = ((bool)(resources.GetObject("radioButtonXPosYNeg.Enabled")));
            this.radioButtonXPosYNeg.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("radioButtonXPosYNeg.FlatStyle")));
            this.radioButtonXPosYNeg.Font = ((System.Drawing.Font)(resources.GetObject("radioButtonXPosYNeg.Font")));
            this.radioButtonXPosYNeg.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonXPosYNeg.Image")));
            this.radioButtonXPosYNeg.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXPosYNeg.ImageAlign")));
            this.radioButtonXPosYNeg.ImageIndex = ((int)(resources.GetObject("radioButtonXPosYNeg.ImageIndex")));
            this.radioButtonXPosYNeg.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("radioButtonXPosYNeg.ImeMode")));
            this.radioButtonXPosYNeg.Location = ((System.Drawing.Point)(resources.GetObject("radioButtonXPosYNeg.Location")));
            this.radioButtonXPosYNeg.Name = "radioButtonXPosYNeg";
            this.radioButtonXPosYNeg.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("radioButtonXPosYNeg.RightToLeft")));
            this.radioButtonXPosYNeg.Size = ((System.Drawing.Size)(resources.GetObject("radioButtonXPosYNeg.Size")));
            this.radioButtonXPosYNeg.TabIndex = ((int)(resources.GetObject("radioButtonXPosYNeg.TabIndex")));
            this.radioButtonXPosYNeg.Text = resources.GetString("radioButtonXPosYNeg.Text");
            this.radioButtonXPosYNeg.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXPosYNeg.TextAlign")));
            this.radioButtonXPosYNeg.Visible = ((bool)(resources.GetObject("radioButtonXPosYNeg.Visible")));
            this.radioButtonXPosYNeg.Click += new System.EventHandler(this.radioButtonLoadPos_Click);
            // 
            // radioButtonXNegYPos
            // 
            this.radioButtonXNegYPos.AccessibleDescription = resources.GetString("radioButtonXNegYPos.AccessibleDescription");
            this.radioButtonXNegYPos.AccessibleName = resources.GetString("radioButtonXNegYPos.AccessibleName");
            this.radioButtonXNegYPos.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("radioButtonXNegYPos.Anchor")));
            this.radioButtonXNegYPos.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("radioButtonXNegYPos.Appearance")));
            this.radioButtonXNegYPos.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButtonXNegYPos.BackgroundImage")));
            this.radioButtonXNegYPos.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXNegYPos.CheckAlign")));
            this.radioButtonXNegYPos.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("radioButtonXNegYPos.Dock")));
            this.radioButtonXNegYPos.Enabled = ((bool)(resources.GetObject("radioButtonXNegYPos.Enabled")));
            this.radioButtonXNegYPos.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("radioButtonXNegYPos.FlatStyle")));
            this.radioButtonXNegYPos.Font = ((System.Drawing.Font)(resources.GetObject("radioButtonXNegYPos.Font")));
            this.radioButtonXNegYPos.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonXNegYPos.Image")));
            this.radioButtonXNegYPos.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXNegYPos.ImageAlign")));
            this.radioButtonXNegYPos.ImageIndex = ((int)(resources.GetObject("radioButtonXNegYPos.ImageIndex")));
            this.radioButtonXNegYPos.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("radioButtonXNegYPos.ImeMode")));
            this.radioButtonXNegYPos.Location = ((System.Drawing.Point)(resources.GetObject("radioButtonXNegYPos.Location")));
            this.radioButtonXNegYPos.Name = "radioButtonXNegYPos";
            this.radioButtonXNegYPos.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("radioButtonXNegYPos.RightToLeft")));
            this.radioButtonXNegYPos.Size = ((System.Drawing.Size)(resources.GetObject("radioButtonXNegYPos.Size")));
            this.radioButtonXNegYPos.TabIndex = ((int)(resources.GetObject("radioButtonXNegYPos.TabIndex")));
            this.radioButtonXNegYPos.Text = resources.GetString("radioButtonXNegYPos.Text");
            this.radioButtonXNegYPos.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXNegYPos.TextAlign")));
            this.radioButtonXNegYPos.Visible = ((bool)(resources.GetObject("radioButtonXNegYPos.Visible")));
            this.radioButtonXNegYPos.Click += new System.EventHandler(this.radioButtonLoadPos_Click);
            // 
            // radioButtonXNegYNeg
            // 
            this.radioButtonXNegYNeg.AccessibleDescription = resources.GetString("radioButtonXNegYNeg.AccessibleDescription");
            this.radioButtonXNegYNeg.AccessibleName = resources.GetString("radioButtonXNegYNeg.AccessibleName");
            this.radioButtonXNegYNeg.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("radioButtonXNegYNeg.Anchor")));
            this.radioButtonXNegYNeg.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("radioButtonXNegYNeg.Appearance")));
            this.radioButtonXNegYNeg.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButtonXNegYNeg.BackgroundImage")));
            this.radioButtonXNegYNeg.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXNegYNeg.CheckAlign")));
            this.radioButtonXNegYNeg.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("radioButtonXNegYNeg.Dock")));
            this.radioButtonXNegYNeg.Enabled = ((bool)(resources.GetObject("radioButtonXNegYNeg.Enabled")));
            this.radioButtonXNegYNeg.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("radioButtonXNegYNeg.FlatStyle")));
            this.radioButtonXNegYNeg.Font = ((System.Drawing.Font)(resources.GetObject("radioButtonXNegYNeg.Font")));
            this.radioButtonXNegYNeg.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonXNegYNeg.Image")));
            this.radioButtonXNegYNeg.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXNegYNeg.ImageAlign")));
            this.radioButtonXNegYNeg.ImageIndex = ((int)(resources.GetObject("radioButtonXNegYNeg.ImageIndex")));
            this.radioButtonXNegYNeg.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("radioButtonXNegYNeg.ImeMode")));
            this.radioButtonXNegYNeg.Location = ((System.Drawing.Point)(resources.GetObject("radioButtonXNegYNeg.Location")));
            this.radioButtonXNegYNeg.Name = "radioButtonXNegYNeg";
            this.radioButtonXNegYNeg.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("radioButtonXNegYNeg.RightToLeft")));
            this.radioButtonXNegYNeg.Size = ((System.Drawing.Size)(resources.GetObject("radioButtonXNegYNeg.Size")));
            this.radioButtonXNegYNeg.TabIndex = ((int)(resources.GetObject("radioButtonXNegYNeg.TabIndex")));
            this.radioButtonXNegYNeg.Text = resources.GetString("radioButtonXNegYNeg.Text");
            this.radioButtonXNegYNeg.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXNegYNeg.TextAlign")));
            this.radioButtonXNegYNeg.Visible = ((bool)(resources.GetObject("radioButtonXNegYNeg.Visible")));
            this.radioButtonXNegYNeg.Click += new System.EventHandler(this.radioButtonLoadPos_Click);
            // 
            // radioButtonXPosYPos
            // 
            this.radioButtonXPosYPos.AccessibleDescription = resources.GetString("radioButtonXPosYPos.AccessibleDescription");
            this.radioButtonXPosYPos.AccessibleName = resources.GetString("radioButtonXPosYPos.AccessibleName");
            this.radioButtonXPosYPos.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("radioButtonXPosYPos.Anchor")));
            this.radioButtonXPosYPos.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("radioButtonXPosYPos.Appearance")));
            this.radioButtonXPosYPos.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButtonXPosYPos.BackgroundImage")));
            this.radioButtonXPosYPos.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXPosYPos.CheckAlign")));
            this.radioButtonXPosYPos.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("radioButtonXPosYPos.Dock")));
            this.radioButtonXPosYPos.Enabled = ((bool)(resources.GetObject("radioButtonXPosYPos.Enabled")));
            this.radioButtonXPosYPos.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("radioButtonXPosYPos.FlatStyle")));
            this.radioButtonXPosYPos.Font = ((System.Drawing.Font)(resources.GetObject("radioButtonXPosYPos.Font")));
            this.radioButtonXPosYPos.Image = ((System.Drawing.Image)(resources.GetObject("radioButtonXPosYPos.Image")));
            this.radioButtonXPosYPos.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXPosYPos.ImageAlign")));
            this.radioButtonXPosYPos.ImageIndex = ((int)(resources.GetObject("radioButtonXPosYPos.ImageIndex")));
            this.radioButtonXPosYPos.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("radioButtonXPosYPos.ImeMode")));
            this.radioButtonXPosYPos.Location = ((System.Drawing.Point)(resources.GetObject("radioButtonXPosYPos.Location")));
            this.radioButtonXPosYPos.Name = "radioButtonXPosYPos";
            this.radioButtonXPosYPos.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("radioButtonXPosYPos.RightToLeft")));
            this.radioButtonXPosYPos.Size = ((System.Drawing.Size)(resources.GetObject("radioButtonXPosYPos.Size")));
            this.radioButtonXPosYPos.TabIndex = ((int)(resources.GetObject("radioButtonXPosYPos.TabIndex")));
            this.radioButtonXPosYPos.Text = resources.GetString("radioButtonXPosYPos.Text");
            this.radioButtonXPosYPos.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("radioButtonXPosYPos.TextAlign")));
            this.radioButtonXPosYPos.Visible = ((bool)(resources.GetObject("radioButtonXPosYPos.Visible")));
            this.radioButtonXPosYPos.Click += new System.EventHandler(this.radioButtonLoadPos_Click);
            // 
            // pictureBoxAxis
            // 
            this.pictureBoxAxis.AccessibleDescription = resources.GetString("pictureBoxAxis.AccessibleDescription");
            this.pictureBoxAxis.AccessibleName = resources.GetString("pictureBoxAxis.AccessibleName");
            this.pictureBoxAxis.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pictureBoxAxis.Anchor")));
            this.pictureBoxAxis.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBoxAxis.BackgroundImage")));
            this.pictureBoxAxis.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pictureBoxAxis.Dock")));
            this.pictureBoxAxis.Enabled = ((bool)(resources.GetObject("pictureBoxAxis.Enabled")));
            this.pictureBoxAxis.Font = ((System.Drawing.Font)(resources.GetObject("pictureBoxAxis.Font")));
            this.pictureBoxAxis.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxAxis.Image")));
            this.pictureBoxAxis.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pictureBoxAxis.ImeMode")));
            this.pictureBoxAxis.Location = ((System.Drawing.Point)(resources.GetObject("pictureBoxAxis.Location")));
            this.pictureBoxAxis.Name = "pictureBoxAxis";
            this.pictureBoxAxis.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pictureBoxAxis.RightToLeft")));
            this.pictureBoxAxis.Size = ((System.Drawing.Size)(resources.GetObject("pictureBoxAxis.Size")));
            this.pictureBoxAxis.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pictureBoxAxis.SizeMode")));
            this.pictureBoxAxis.TabIndex = ((int)(resources.GetObject("pictureBoxAxis.TabIndex")));
            this.pictureBoxAxis.TabStop = false;
            this.pictureBoxAxis.Text = resources.GetString("pictureBoxAxis.Text");
            this.pictureBoxAxis.Visible = ((bool)(resources.GetObject("pictureBoxAxis.Visible")));
            // 
            // StageConfigControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.groupBoxLoadPosition);
            this.Controls.Add(this.groupBoxAxisDirection);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "StageConfigControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.groupBoxAxisDirection.ResumeLayout(false);
            this.groupBoxLoadPosition.ResumeLayout(false);
            this.ResumeLayout(false);

        }//InitializeComponent

        /// <summary>
        /// By the time Click fires, the check box has already toggled, so Checked holds the new
        /// state, which is mirrored into the X node as true or false.
        /// </summary>
        private void checkBoxInvertXAxis_Click(object sender, System.EventArgs e)
        {
            if (this.checkBoxInvertXAxis.Checked)
            {
                this.m_xAxis["InvertDirection"].InnerText = "true";
            }
            else
            {
                this.m_xAxis["InvertDirection"].InnerText = "false";
            }
        }

        /// <summary>
        /// Same as the X handler, for the Y node.
        /// </summary>
        private void checkBoxInvertYAxis_Click(object sender, System.EventArgs e)
        {
            if (this.checkBoxInvertYAxis.Checked)
            {
                this.m_yAxis["InvertDirection"].InnerText = "true";
            }
            else
            {
                this.m_yAxis["InvertDirection"].InnerText = "false";
            }
        }

        private void radioButtonLoadPos_Click(object sender, System.EventArgs e)
        {
            // Skips axes without LoadPosition elements, whose indexer would return null.
            if (this.m_HasLoadPosition)
            {
                // X is on the negative limit when either XNeg button is checked; otherwise,
                // including when no button is checked, it is set to PositiveLimit.
                if (this.radioButtonXNegYPos.Checked || this.radioButtonXNegYNeg.Checked)
                {
                    this.m_xAxis["LoadPosition"].InnerText = "NegativeLimit";
                }
                else
                {
                    this.m_xAxis["LoadPosition"].InnerText = "PositiveLimit";
                }
                // Y follows the same rule through the two YNeg buttons; for example,
                // radioButtonXPosYNeg yields X PositiveLimit and Y NegativeLimit.
                if (this.radioButtonXNegYNeg.Checked || this.radioButtonXPosYNeg.Checked)
                {
                    this.m_yAxis["LoadPosition"].InnerText = "NegativeLimit";
                }
                else
                {
                    this.m_yAxis["LoadPosition"].InnerText = "PositiveLimit";
                }
            }
        }


   }//StageConfigControl
}//ZENLELIO.MTB.Config
