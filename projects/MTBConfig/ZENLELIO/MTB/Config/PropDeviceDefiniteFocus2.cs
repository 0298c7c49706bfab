/*
 * Adds one button to the base property page that sends a user-chosen objective-list file to the
 * device. activate disables the button when the configuration's SimulationMode text is exactly
 * "true". On click, the handler reads a version number from the chosen file name and opens a CAN
 * port through a server cache. It then reads a value from the device. Only when the file's number
 * is greater, and the user does not answer No, does it download the file contents and reboot the
 * device. The port is released and the cursor restored in a finally block whatever the outcome.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text.RegularExpressions;

using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  public class PropDeviceDefiniteFocus2 : PropBase
  {
    #region designer section

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button buttonUpdateObjectiveList;

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(PropDeviceDefiniteFocus2));
      this.buttonUpdateObjectiveList = new System.Windows.Forms.Button();
      this.groupBoxBase.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxBase
      // 
      resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
      this.groupBoxBase.Controls.Add(this.buttonUpdateObjectiveList);
      // 
      // buttonUpdateObjectiveList
      // 
      resources.ApplyResources(this.buttonUpdateObjectiveList, "buttonUpdateObjectiveList");
      this.buttonUpdateObjectiveList.Name = "buttonUpdateObjectiveList";
      this.buttonUpdateObjectiveList.UseVisualStyleBackColor = true;
      this.buttonUpdateObjectiveList.Click += new System.EventHandler(this.buttonUpdateObjectiveList_Click);
      // 
      // PropDeviceDefiniteFocus2
      // 
      resources.ApplyResources(this, "$this");
      this.Name = "PropDeviceDefiniteFocus2";
      this.groupBoxBase.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion designer section

    public PropDeviceDefiniteFocus2()
    {
      InitializeComponent();
    }

    public PropDeviceDefiniteFocus2(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      // load up the user interface controls
      InitializeComponent();
    }

    public override void activate()
    {
      base.activate();
      // Any text other than exactly "true" leaves the button enabled, so "True" or "1" would not
      // disable it.
      buttonUpdateObjectiveList.Enabled = MTBConfigUtil.GetInnerText(this.configurationXmlNode, @"./SimulationMode") != @"true";
    }

    protected XmlNode[] deviceNodesForSimulationSettings;
    
    private void buttonUpdateObjectiveList_Click(object sender, System.EventArgs e)
    {
      // ask path to file and use update.exe
      OpenFileDialog openFileDialog1 = new OpenFileDialog();
      openFileDialog1.Filter = MTBConfigResource.GetResString(@"UpdateDF2ObjectiveListFilter");
      openFileDialog1.FilterIndex = 1;
      openFileDialog1.Multiselect = false;
      openFileDialog1.RestoreDirectory = true;
      openFileDialog1.Title = MTBConfigResource.GetResString(@"UpdateDF2ObjectiveList");
      if (openFileDialog1.ShowDialog() == DialogResult.OK)
      {
        // "DF2ObjectiveList_(\d+)" 1.zip
        Regex versionRegex = new Regex(@"DF2ObjectiveList_(\d+)");

        // Match searches the whole selected path, directory included, and takes the first
        // occurrence; for ...\DF2ObjectiveList_12.zip group 1 is "12", so versionOfNewFile becomes
        // 12.
        Match versionMatch = versionRegex.Match(openFileDialog1.FileName);
        // A name without the pattern gets the same not-new message used for old versions, and this
        // happens before any port is opened.
        if (!versionMatch.Success)
        {
          System.Windows.Forms.MessageBox.Show(MTBConfigResource.GetResString(@"Exception.DF2ObjectiveListNotNew"), ((System.Windows.Forms.Button)sender).Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
          return;
        }
        int versionOfNewFile = int.Parse(versionMatch.Groups[1].Value);
        MTBConfigCAN29FileDownload hDCan29Download = null;
        MTBConfigCanServerCache can = null;
        IPort porttoAccess = null;
        try
        {
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
          can = new MTBConfigCanServerCache();

          short mode = (short)0;  // 0: use ports from HW-Setup

          // GetPort fills mode through the out parameter, so the 0 assigned above is always
          // overwritten.
          porttoAccess = can.GetPort(configurationXmlNode, out mode);
          MTBConfigIOCAN29 iOCAN29 = new MTBConfigIOCAN29(porttoAccess, mode);

          int dF2ObjectiveListMinVersion = iOCAN29.ReadLong(0x60, 0x18, 0xB3, 0x41, new byte[1] { 0x0 }, 500, 1, 5);

          // Only a strictly greater file number proceeds: if the device reports 12, a file
          // numbered 12 is refused and one numbered 13 is offered for download.
          if (versionOfNewFile > dF2ObjectiveListMinVersion)
          {
            // The test is != No, so only an explicit No cancels; the download and reboot then run
            // in order on the same IO object.
            if (System.Windows.Forms.MessageBox.Show(MTBConfigResource.GetResString(@"UpdateDF2ObjectiveListAreYouSure"), ((System.Windows.Forms.Button)sender).Text, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.No)
            {

              hDCan29Download = new MTBConfigCAN29FileDownload(iOCAN29);

              using (Stream file = File.OpenRead(openFileDialog1.FileName))
              {
                // The whole file is loaded into memory and handed to SingleFileDownloadDF2 in one
                // call, together with a fixed target path string.
                byte[] fileContent = new byte[file.Length];
                file.Read(fileContent, 0, fileContent.Length);

                hDCan29Download.SingleFileDownloadDF2(0x16, fileContent, "c:\\flashdisk\\update.exe");
              }
              // Reboot runs only after the download call returns without throwing; an exception
              // skips it and is shown by ErrorMessageBox.Show.
              hDCan29Download.Reboot(0x16);
            }
          }
          else
          {
            System.Windows.Forms.MessageBox.Show(MTBConfigResource.GetResString(@"Exception.DF2ObjectiveListNotNew"), ((System.Windows.Forms.Button)sender).Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
          }
        }
        catch (System.Exception ex)
        {
          ErrorMessageBox.Show(ex);
        }
        finally
        {
          // The port is released on every path through the try, including errors and the
          // refused-version branch.
          can.ReleasePort(porttoAccess);
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
      }
    }

  }
}
