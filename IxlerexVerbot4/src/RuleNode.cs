namespace Ixlerex.Verbot4
{
	using System.Data;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	/// <summary>
	/// An Rule represetned as a Node in the treeview.
	/// </summary>
	internal class RuleNode:TreeNode
	{
		public string id;

		/// <summary>
		/// Name is the node's Text, so setting it relabels the tree node.
		/// </summary>
		public string Name
		{
			get{ return base.Text; }
			set{ base.Text=value; }
		}
	}
}
