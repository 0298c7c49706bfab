/*
 * Contract for scanning connections, returning the one used through the ref argument, and creating
 * or configuring tree nodes for a port and processor id.
 */
using BelbeNia;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	// Autoconfig

	public interface IAutoConfig
	{
		string Scan(System.Collections.ObjectModel.Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters);
		string CreateNode(MainForm mainForm, IPort port, short procId);
		void Configure(TreeNode n, IPort port, short procId);
		void ConfigureWithChildren(TreeNode n, IPort port, short procId);
	}
}
