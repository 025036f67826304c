/*
 * Reads and writes filter files through LINQ to XML. Load parses the whole file and builds every
 * TreeNode before it clears the caller's collection, so a file that fails to parse leaves the
 * tree, the report path and FileName unchanged. Save writes the tree recursively and records the
 * name it used.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SimpleMessageFilter
{
	// A filter file: the report path and the filter tree, kept as XML with one nested "node"
	// element for each tree node.
	public class Document {
		public string FileName = "";
		public bool Dirty = false;

		/// <summary>
		/// Returns false on any parse error, on a root not named filter, or on a node without a
		/// checked attribute, because the bool cast throws when that attribute is missing.
		/// </summary>
		public bool Load(string name, ref string reportFileName, TreeNodeCollection nodes) {
			XElement root;
			TreeNode[] loaded;
			try {
				root = XDocument.Load(name).Root;
				if (root.Name != "filter")
					return false;
				loaded = ReadNodes(root);
			} catch (Exception) {
				return false;
			}
			nodes.Clear();
			nodes.AddRange(loaded);
			reportFileName = (string) root.Attribute("report") ?? "";
			this.FileName = name;
			return true;
		}

		public void Save(string name, string reportFileName, TreeNodeCollection nodes) {
			// An empty name saves over FileName.
			if (name == "")
				name = this.FileName;
			new XDocument(new XElement("filter",
					new XAttribute("report", reportFileName),
					WriteNodes(nodes))).Save(name);
			this.FileName = name;
		}

		private static TreeNode[] ReadNodes(XElement parent) {
			return parent.Elements("node").Select(e => {
				TreeNode n = new TreeNode((string) e.Attribute("text"), ReadNodes(e));
				n.ToolTipText = (string) e.Attribute("pattern");
				n.Checked = (bool) e.Attribute("checked");
				return n;
			}).ToArray();
		}

		private static XElement[] WriteNodes(TreeNodeCollection nodes) {
			return nodes.Cast<TreeNode>().Select(n => new XElement("node",
					new XAttribute("text", n.Text),
					new XAttribute("pattern", n.ToolTipText),
					new XAttribute("checked", n.Checked),
					WriteNodes(n.Nodes))).ToArray();
		}
	}
}
