/*
 * Scan walks the tree below a node depth-first. ScanChildren tries each child slot's types in
 * order, creates the named IAutoConfig class by reflection, and lets it scan the connections from
 * baseIndex. The first type that yields an ID wins: SelectNode looks it up in the catalogue or the
 * class creates a node, then MainForm.ReplaceNode swaps it in. The class configures the new node,
 * and its slots are scanned next. Afterwards Scan releases every connected port in the CAN server
 * cache and closes unused ports, even when an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Auto configuration of a tree node: every child slot whose types name an AutoConfigClass is
	/// scanned on the given ports; the found AutoConfigID picks the catalogue node that replaces
	/// the slot's node, which is then configured from the device and scanned in turn.
	/// </summary>
	public static class MTBConfigAutoConfig
	{
		public static void Scan(TreeNode node, Collection<AutoConfigConnection> connections, int baseIndex, MainForm mainForm, bool inquireUser)
		{
			MTBConfigStatusBar.ShowAction("statusBarAction.AutoConfig");
			try
			{
				// inquireUser is passed by ref, so a "don't ask again" answer in one dialog holds
				// for the rest of this scan.
				if (!ScanChildren(node, connections, baseIndex, mainForm, ref inquireUser))
				{
					MessageBox.Show(MTBConfigResource.GetResString("AutoConfig.NothingFound"), Application.ProductName);
				}
			}
			finally
			{
				// Runs in finally, so ports opened during the scan are released even if a dialog
				// or a scan throws. IsConnected is reset so the same connections can be scanned
				// again.
				MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
				foreach (AutoConfigConnection connection in connections)
				{
					if (connection.IsConnected)
					{
						cache.ReleasePort(connection.Port);
						connection.IsConnected = false;
					}
				}
				cache.CloseUnusedPorts();
				MTBConfigStatusBar.ShowAction("statusBarAction.Ready");
			}
		}

		private static bool ScanChildren(TreeNode node, Collection<AutoConfigConnection> connections, int baseIndex, MainForm mainForm, ref bool inquireUser)
		{
			bool found = false;
			foreach (Child child in ((IHierarchy)node.Tag).children)
			{
				TreeNode childNode = null;
				// If several tree nodes carry this child's childId, the last one wins. Without
				// any, every type of this slot is skipped.
				foreach (TreeNode n in node.Nodes)
				{
					if (((IHierarchy)n.Tag).myChildId == child.childId)
					{
						childNode = n;
					}
				}
				foreach (ChildType type in child.Types)
				{
					if (childNode == null || type.AutoConfigClassName.Length == 0)
					{
						continue;
					}
					IAutoConfig autoConfig;
					try
					{
						// throwOnError true makes an unknown class name throw. The error is
						// reported and the next type is tried.
						autoConfig = (IAutoConfig)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + type.AutoConfigClassName, true));
					}
					catch (Exception e)
					{
						ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.AutoConfigClassNotFound"), type.AutoConfigClassName), e));
						continue;
					}
					// Scan may change used through ref, and the result then indexes connections.
					// For example, if used ends at 2, connections[2] supplies Port and ProcID, and
					// the children's scan starts at 2.
					int used = baseIndex;
					// Parameters are slash-separated, so "a/b" gives two strings, while an empty
					// string gives one empty element.
					string id = autoConfig.Scan(connections, ref used, type.AutoConfigParameters.Split('/'));
					if (string.IsNullOrEmpty(id))
					{
						continue;
					}
					AutoConfigConnection connection = connections[used];
					string name = SelectNode(type.Type, id, childNode, mainForm, ref inquireUser);
					// With no catalogue match, the class may build a node itself. If that name is
					// empty too, the ID is reported and the next type is tried.
					if (name.Length == 0)
					{
						name = autoConfig.CreateNode(mainForm, connection.Port, connection.ProcID);
					}
					if (name.Length == 0)
					{
						ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.AutoConfigIDnotFound"), id)));
						continue;
					}
					childNode = mainForm.ReplaceNode(childNode, name);
					autoConfig.ConfigureWithChildren(childNode, connection.Port, connection.ProcID);
					ScanChildren(childNode, connections, used, mainForm, ref inquireUser);
					found = true;
					// Once a type succeeds, break stops trying further types for this slot. found
					// tells only whether this level matched; the recursive call's result is
					// ignored.
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// The catalogue node of the type with the AutoConfigID; of several, the user chooses
		/// (unless told not to ask again, then the first). Empty if there is none.
		/// </summary>
		private static string SelectNode(string type, string id, TreeNode childNode, MainForm mainForm, ref bool inquireUser)
		{
			List<XPathNavigator> nodes = new List<XPathNavigator>();
			XPathNodeIterator it = mainForm.XMTBComponents.Select("/MTBComponents/Nodes/Node[@Type='" + type + "' and @AutoConfigID='" + id + "']");
			while (it.MoveNext())
			{
				// Clone keeps each match, because the iterator's Current moves on with MoveNext.
				nodes.Add(it.Current.Clone());
			}
			if (nodes.Count == 0)
			{
				return "";
			}
			XPathNavigator selection = nodes[0];
			// With a single match, or once the user has asked not to be asked again, the first
			// match is taken without a dialog.
			if (nodes.Count > 1 && inquireUser)
			{
				using (AutoConfigComponentSelection dialog = new AutoConfigComponentSelection(nodes, childNode, mainForm))
				{
					dialog.ShowDialog(mainForm);
					selection = dialog.Selection;
					inquireUser = dialog.InquireUser;
				}
			}
			return selection.GetAttribute("Name", "");
		}
	}
}
