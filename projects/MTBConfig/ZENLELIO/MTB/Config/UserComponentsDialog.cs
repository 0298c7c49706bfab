/*
 * Lists the user-defined component nodes of one kind, lets the user add, rename or delete them,
 * and on OK writes the whole set back. The constructor reads the user components document from
 * IMTBConfiguration once; all edits change only that in-memory XmlDocument, and Cancel drops them.
 * Subclasses supply the Type to list, the markup of a new node and a base name. Entries are
 * matched to nodes through the name "User." + the list text. An entry whose name also appears in
 * the main configuration is locked against renaming and deleting.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Common part of the user component dialogs without a form of their own (NewReflector,
	/// NewDualCameraSplitter, NewGreyFilter, NewAuroxFilterSet), as NewPiezoFocus works: the user
	/// nodes of the chosen kind are listed; New adds one, Delete removes an unused one, the name
	/// renames it; OK writes UserComponents.xml on the server.
	/// </summary>
	public abstract class UserComponentsDialog : Form
	{
		protected ComboBox comboBoxType;
		protected ListBox listBoxComponents;
		protected TextBox textBoxName;
		private Label labelName;
		private Button buttonNew;
		private Button buttonDelete;
		private Button buttonOK;
		private Button buttonCancel;
		private IMTBConfiguration m_MTBConfiguration;
		private XmlDocument m_XmlConfiguration;
		/// <summary>
		/// Holds the user components loaded in the constructor. Every change is made here until OK
		/// sends it as one string.
		/// </summary>
		protected XmlDocument XmlUserComponents;

		protected UserComponentsDialog(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration, string title, object[] types)
		{
			m_MTBConfiguration = MTBConfiguration;
			m_XmlConfiguration = XmlConfiguration;
			XmlUserComponents = new XmlDocument();
			// The loaded document must have a UserComponents/Nodes element, because New and Delete
			// reach it through the indexers without a null check.
			XmlUserComponents.LoadXml(MTBConfiguration.ReadUserComponents());

			comboBoxType = new ComboBox();
			listBoxComponents = new ListBox();
			textBoxName = new TextBox();
			labelName = new Label();
			buttonNew = new Button();
			buttonDelete = new Button();
			buttonOK = new Button();
			buttonCancel = new Button();
			SuspendLayout();
			comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxType.SetBounds(12, 12, 200, 21);
			comboBoxType.Items.AddRange(types);
			comboBoxType.FormattingEnabled = true;
			comboBoxType.Format += new ListControlConvertEventHandler(comboBoxType_Format);
			// With a single type the combo box is hidden, but it still holds that type at index 0,
			// which the overrides read.
			comboBoxType.Visible = types.Length > 1;
			listBoxComponents.SetBounds(12, 40, 200, 160);
			labelName.SetBounds(220, 18, 200, 20);
			labelName.Text = "Name:";
			textBoxName.SetBounds(220, 40, 200, 20);
			buttonNew.SetBounds(220, 70, 95, 23);
			buttonNew.Text = "New";
			buttonDelete.SetBounds(325, 70, 95, 23);
			buttonDelete.Text = "Delete";
			buttonOK.SetBounds(240, 210, 85, 23);
			buttonOK.Text = "OK";
			buttonCancel.SetBounds(335, 210, 85, 23);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			// The handlers are attached before SelectedIndex is set at the end of the constructor,
			// so that assignment fills the list.
			comboBoxType.SelectedIndexChanged += new EventHandler(comboBoxType_SelectedIndexChanged);
			listBoxComponents.SelectedIndexChanged += new EventHandler(listBoxComponents_SelectedIndexChanged);
			textBoxName.Validating += new System.ComponentModel.CancelEventHandler(textBoxName_Validating);
			textBoxName.Validated += new EventHandler(textBoxName_Validated);
			buttonNew.Click += new EventHandler(buttonNew_Click);
			buttonDelete.Click += new EventHandler(buttonDelete_Click);
			buttonOK.Click += new EventHandler(buttonOK_Click);
			Controls.AddRange(new Control[] { comboBoxType, listBoxComponents, labelName, textBoxName, buttonNew, buttonDelete, buttonOK, buttonCancel });
			ClientSize = new Size(432, 245);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = buttonCancel;
			Text = title;
			ResumeLayout(false);
			// This must stay last. It raises SelectedIndexChanged, which calls the subclass's
			// GetMTBType and builds the list and the name box from the loaded document.
			comboBoxType.SelectedIndex = 0;
		}

		/// <summary>
		/// The Type attribute of the user nodes of the selected kind.
		/// </summary>
		protected abstract string GetMTBType();

		/// <summary>
		/// The markup of a new user node named "User." + name.
		/// </summary>
		protected abstract string GetNewNode(string name);

		/// <summary>
		/// Returns the base name for a new entry. New adds 1, 2, and so on to it when the name is
		/// already taken.
		/// </summary>
		protected abstract string GetNewName();

		/// <summary>
		/// Returns the node behind the selected list entry, or null when nothing is selected or no
		/// node of the current Type has that name. Delete, rename and the lock check all rely on
		/// it.
		/// </summary>
		private XmlNode CurrentNode
		{
			get
			{
				return listBoxComponents.SelectedIndex < 0 ? null : XmlUserComponents.SelectSingleNode(
					"/UserComponents/Nodes/Node[@Type='" + GetMTBType() + "' and @Name='User." + listBoxComponents.Text + "']");
			}
		}

		/// <summary>Shows a type by its name in the string table.</summary>
		private void comboBoxType_Format(object sender, ListControlConvertEventArgs e)
		{
			e.Value = MTBConfigResource.GetComponentName((string)e.ListItem);
		}

		private void comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
		{
			listBoxComponents.Items.Clear();
			// The list shows DisplayName, while CurrentNode later looks the node up by Name. The
			// two must differ only by the "User." prefix for the lookup to work.
			foreach (XmlNode node in XmlUserComponents.SelectNodes("/UserComponents/Nodes/Node[@Type='" + GetMTBType() + "']"))
			{
				listBoxComponents.Items.Add(MTBConfigUtil.GetInnerText(node.Attributes["DisplayName"]));
			}
			if (listBoxComponents.Items.Count > 0)
			{
				listBoxComponents.SelectedIndex = 0;
			}
			// This is called directly because setting SelectedIndex to 0 raises no event when it
			// is already 0 or the list is empty. The name box and buttons still need refreshing.
			listBoxComponents_SelectedIndexChanged(sender, e);
		}

		private void listBoxComponents_SelectedIndexChanged(object sender, EventArgs e)
		{
			textBoxName.Text = listBoxComponents.Text;
			// An entry in use by the configuration may be neither renamed nor deleted.
			bool unused = CurrentNode != null && m_XmlConfiguration.SelectSingleNode("//*[@Name='User." + textBoxName.Text + "']") == null;
			textBoxName.Enabled = unused;
			buttonDelete.Enabled = unused;
		}

		private void buttonNew_Click(object sender, EventArgs e)
		{
			string baseName = GetNewName();
			string name = baseName;
			// The search covers nodes of every Type, so names stay unique across kinds. For
			// example, if base and base1 exist, the new entry becomes base2.
			for (int index = 1; XmlUserComponents.SelectSingleNode("//Node[@Name='User." + name + "']") != null; index++)
			{
				name = baseName + index.ToString(CultureInfo.InvariantCulture);
			}
			XmlDocument newNode = new XmlDocument();
			newNode.LoadXml(GetNewNode(name));
			// ImportNode is needed because the new node belongs to a separate XmlDocument and
			// cannot be appended directly.
			XmlUserComponents["UserComponents"]["Nodes"].AppendChild(XmlUserComponents.ImportNode(newNode.DocumentElement, true));
			listBoxComponents.Items.Add(name);
			// Setting Text selects the matching item. This raises SelectedIndexChanged, which
			// fills the name box and enables renaming and deleting for the new, unused entry.
			listBoxComponents.Text = name;
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			// Delete is only enabled when CurrentNode is not null and unused, so the node removed
			// here always exists.
			XmlUserComponents["UserComponents"]["Nodes"].RemoveChild(CurrentNode);
			listBoxComponents.Items.Remove(listBoxComponents.SelectedItem);
			if (listBoxComponents.Items.Count > 0)
			{
				listBoxComponents.SelectedIndex = 0;
			}
			listBoxComponents_SelectedIndexChanged(sender, e);
		}

		private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (CurrentNode == null || textBoxName.Text == listBoxComponents.Text)
			{
				return;
			}
			// The check covers user nodes of every Type. Cancelling keeps the focus in the name
			// box, so Validated and OK do not proceed with a duplicate.
			if (XmlUserComponents.SelectSingleNode("//Node[@Name='User." + textBoxName.Text + "']") != null)
			{
				ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ComponentNameUsed"), textBoxName.Text)));
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Renames the node and every element of it that carries the old name.
		/// </summary>
		private void textBoxName_Validated(object sender, EventArgs e)
		{
			// This runs only after Validating passed. CurrentNode still resolves through the old
			// name, because the list item has not changed yet.
			XmlNode node = CurrentNode;
			if (node == null || textBoxName.Text == listBoxComponents.Text)
			{
				return;
			}
			string oldName = listBoxComponents.Text;
			foreach (XmlAttribute attribute in node.SelectNodes("descendant-or-self::*/@Name|descendant-or-self::*/@DisplayName|descendant-or-self::*/@AutoConfigID"))
			{
				// Only whole values are replaced, keeping the prefix. Renaming "A" to "B" turns
				// "User.A" into "User.B" and "A" into "B", but leaves "AX" unchanged.
				if (attribute.Value == oldName || attribute.Value == "User." + oldName)
				{
					attribute.Value = attribute.Value.Substring(0, attribute.Value.Length - oldName.Length) + textBoxName.Text;
				}
			}
			// Replacing the item updates the list text, so CurrentNode now resolves through the
			// new name.
			listBoxComponents.Items[listBoxComponents.SelectedIndex] = textBoxName.Text;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// ValidateChildren runs Validating and Validated for a name still being edited. A
			// pending rename is therefore applied, or blocks saving, before the document is
			// written.
			if (!ValidateChildren())
			{
				return;
			}
			Cursor.Current = Cursors.WaitCursor;
			// The whole document is written, including entries of other types that this dialog
			// left untouched.
			m_MTBConfiguration.WriteUserComponents(XmlUserComponents.OuterXml);
			Cursor.Current = Cursors.Default;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
