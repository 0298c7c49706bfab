/*
 * Find dialog for the main form's text. The constructor fills the combo box with the main form's
 * current search string and with the saved history and option flags. Each of the two buttons turns
 * the checkboxes into RichTextBoxFinds flags, stores the typed text back on the main form and asks
 * it to search. It then saves the history and options.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZENLELIO.MTB.MTBMonitor
{
    public class FindForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Main form that owns the searched text; it receives both the search string and the flags.
        /// </summary>
        Form1 m_MainForm;

        private System.ComponentModel.IContainer components = null;
        private UCComboBox ucComboBoxFind;
        private System.Windows.Forms.CheckBox checkBoxCaseSensitive;
        private System.Windows.Forms.Button buttonFind;
        private System.Windows.Forms.Button buttonFindRev;
        private System.Windows.Forms.CheckBox checkBoxWholeWord;

        public FindForm(Form1 mainForm)
        {
            m_MainForm = mainForm;
            InitializeComponent();
            // Must come after InitializeComponent, because the controls are created there; the
            // History assignment below replaces the collection the designer loaded from resources.
            ucComboBoxFind.Text = m_MainForm.SearchString;
            ucComboBoxFind.History = MTBMonitor.Default.FindHistory;
            checkBoxWholeWord.Checked = MTBMonitor.Default.FindWholeWord;
            checkBoxCaseSensitive.Checked = MTBMonitor.Default.FindMatchCase;

        }

        private void buttonFindRev_Click(object sender, System.EventArgs e)
        {
            // Starting from Reverse makes this button search backwards; the option flags are OR-ed
            // onto it.
            RichTextBoxFinds flags = RichTextBoxFinds.Reverse;

            if (checkBoxCaseSensitive.Checked)
                flags |= RichTextBoxFinds.MatchCase;

            if (checkBoxWholeWord.Checked)
                flags |= RichTextBoxFinds.WholeWord;

            // The text is stored before Find is called, so the main form searches with what is
            // typed now.
            m_MainForm.SearchString = ucComboBoxFind.Text;
            m_MainForm.Find(flags);
            SaveSettings();
        }

        /// <summary>
        /// Runs after every search; UpdateHistory comes first so the text just searched is in the
        /// history before History is copied into the settings and saved.
        /// </summary>
        private void SaveSettings()
        {
            // update settings
            ucComboBoxFind.UpdateHistory();
            MTBMonitor.Default.FindHistory = ucComboBoxFind.History;
            MTBMonitor.Default.FindWholeWord = checkBoxWholeWord.Checked;
            MTBMonitor.Default.FindMatchCase = checkBoxCaseSensitive.Checked;
            MTBMonitor.Default.Save();
        }
        private void buttonFind_Click(object sender, System.EventArgs e)
        {
            // Same steps as the reverse handler but starting from None, so the search runs
            // forward; the form's AcceptButton makes Enter trigger this handler.
            RichTextBoxFinds flags = RichTextBoxFinds.None;

            if (checkBoxCaseSensitive.Checked)
                flags |= RichTextBoxFinds.MatchCase;

            if (checkBoxWholeWord.Checked)
                flags |= RichTextBoxFinds.WholeWord;
            
            m_MainForm.SearchString = ucComboBoxFind.Text;
            m_MainForm.Find(flags);
            SaveSettings();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindForm));
            this.checkBoxCaseSensitive = new System.Windows.Forms.CheckBox();
            this.buttonFind = new System.Windows.Forms.Button();
            this.buttonFindRev = new System.Windows.Forms.Button();
            this.checkBoxWholeWord = new System.Windows.Forms.CheckBox();
            this.ucComboBoxFind = new UCComboBox();
            this.SuspendLayout();
            // 
            // checkBoxCaseSensitive
            // 
            this.checkBoxCaseSensitive.AutoSize = true;
            this.checkBoxCaseSensitive.Location = new System.Drawing.Point(27, 50);
            this.checkBoxCaseSensitive.Name = "checkBoxCaseSensitive";
            this.checkBoxCaseSensitive.Size = new System.Drawing.Size(83, 17);
            this.checkBoxCaseSensitive.TabIndex = 1;
            this.checkBoxCaseSensitive.Text = "Match Case";
            this.checkBoxCaseSensitive.UseVisualStyleBackColor = true;
            // 
            // buttonFind
            // 
            this.buttonFind.Location = new System.Drawing.Point(137, 106);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(113, 23);
            this.buttonFind.TabIndex = 2;
            this.buttonFind.Text = "Find";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // buttonFindRev
            // 
            this.buttonFindRev.Location = new System.Drawing.Point(12, 106);
            this.buttonFindRev.Name = "buttonFindRev";
            this.buttonFindRev.Size = new System.Drawing.Size(113, 23);
            this.buttonFindRev.TabIndex = 3;
            this.buttonFindRev.Text = "Find Reverse";
            this.buttonFindRev.UseVisualStyleBackColor = true;
            this.buttonFindRev.Click += new System.EventHandler(this.buttonFindRev_Click);
            // 
            // checkBoxWholeWord
            // 
            this.checkBoxWholeWord.AutoSize = true;
            this.checkBoxWholeWord.Location = new System.Drawing.Point(27, 73);
            this.checkBoxWholeWord.Name = "checkBoxWholeWord";
            this.checkBoxWholeWord.Size = new System.Drawing.Size(86, 17);
            this.checkBoxWholeWord.TabIndex = 4;
            this.checkBoxWholeWord.Text = "Whole Word";
            this.checkBoxWholeWord.UseVisualStyleBackColor = true;
            // 
            // ucComboBoxFind
            // 
            this.ucComboBoxFind.FormattingEnabled = true;
            this.ucComboBoxFind.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("ucComboBoxFind.History")));
            this.ucComboBoxFind.Location = new System.Drawing.Point(12, 12);
            this.ucComboBoxFind.Name = "ucComboBoxFind";
            this.ucComboBoxFind.Size = new System.Drawing.Size(237, 21);
            this.ucComboBoxFind.TabIndex = 0;
            this.ucComboBoxFind.TextChangedDelay = 1;
            this.ucComboBoxFind.TextHistoryDelay = 0;
            // 
            // FindForm
            // 
            this.AcceptButton = this.buttonFind;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(262, 140);
            this.Controls.Add(this.checkBoxWholeWord);
            this.Controls.Add(this.buttonFindRev);
            this.Controls.Add(this.buttonFind);
            this.Controls.Add(this.checkBoxCaseSensitive);
            this.Controls.Add(this.ucComboBoxFind);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Find";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
