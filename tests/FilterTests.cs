/*
 * Drives the filter tree of a MainForm through its private handlers: turning result lines into
 * filters, the hover preview, new, indent, rename and pattern edits, hit counts with the Search
 * Invalid walk, copy drops and delete. Each test starts a form from default settings and checks
 * the tree, the result list or the title's dirty mark.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SimpleMessageFilter.Tests
{
	public class FilterTests {
		[Fact]
		public void SelectedResultLinesBecomeFiltersThatHideThemAtTheNextReload() {
			string syr = Path.Combine(Ui.Dir(), "top.syr");
			File.WriteAllLines(syr, new[] { "WARNING:Xst:737 - Latch <q> at line 12.", "WARNING:Xst:2 - kept." });
			MainForm form = Ui.Start();
			Ui.Report(form, syr);
			// Row 0 is the ---- header for the report, so row 1 is the latch warning.
			Ui.Get<ListBox>(form, "listBoxResult").SelectedIndex = 1;

			Ui.Call(form, "createFiltersFromSelectedToolStripMenuItem_Click", null, EventArgs.Empty);
			TreeNode filter = Ui.Nodes(form).Cast<TreeNode>().Single();
			// The name joins the message ID and the bracketed signal; the pattern anchors the
			// line, escapes the dot and turns the line number 12 into \d+.
			Assert.Equal("WARNING:Xst:737 <q>", filter.Text);
			Assert.Equal(@"^WARNING:Xst:737 - Latch <q> at line \d+\.$", filter.ToolTipText);
			Assert.True(filter.Checked);
			TabControl tabs = Ui.Get<TabControl>(form, "tabControl1");
			Assert.Equal(1, tabs.SelectedIndex);

			// On the result tab the new filter hides the latch line and keeps the other one.
			tabs.SelectedIndex = 0;
			Assert.Equal(new[] { "---- top.syr", "WARNING:Xst:2 - kept." }, Ui.Lines(form));
			form.Dispose();
		}

		[Fact]
		public void HoveringARowShowsTheWholeLineBelow() {
			MainForm form = Ui.Start();
			ListBox list = Ui.Get<ListBox>(form, "listBoxResult");
			for (int i = 0; i < 5; ++i)
				list.Items.Add("WARNING:Xst:" + i + " - a long line");

			Ui.Call(form, "listBoxResult_MouseMove", list,
				new MouseEventArgs(MouseButtons.None, 0, 5, 2 * list.ItemHeight + 1, 0));
			Assert.Equal("WARNING:Xst:2 - a long line", Ui.Get<TextBox>(form, "textBox2").Text);
			form.Dispose();
		}

		[Fact]
		public void NewIndentAndPatternEditsShapeTheTree() {
			MainForm form = Ui.Start();
			TreeView tree = Ui.Get<TreeView>(form, "treeView1");
			TreeNode a = tree.Nodes.Add("a");
			TreeNode b = tree.Nodes.Add("b");
			tree.SelectedNode = a;
			Ui.Call(form, "bFilterNew_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "a", "item", "b" }, Ui.Names(tree.Nodes));
			Assert.True(tree.Nodes[1].Checked);

			tree.SelectedNode = a;
			Ui.Call(form, "buttonIndent_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "a", "item", "b" }, Ui.Names(tree.Nodes));
			// Clearing the dirty mark first shows that the indent itself sets it.
			Ui.Call(form, "RemoveDirty");
			tree.SelectedNode = tree.Nodes[1];
			Ui.Call(form, "buttonIndent_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "a", "b" }, Ui.Names(tree.Nodes));
			Assert.Equal(new[] { "item" }, Ui.Names(a.Nodes));
			Assert.EndsWith("*", form.Text);

			Ui.Call(form, "RemoveDirty");
			Ui.Call(form, "treeView1_AfterLabelEdit", tree, new NodeLabelEditEventArgs(b, "renamed"));
			Assert.EndsWith("*", form.Text);

			tree.SelectedNode = b;
			// The pattern typed for b is stored in its ToolTipText once another node is selected.
			Ui.Get<TextBox>(form, "textBoxFilter").Text = "^WARNING";
			tree.SelectedNode = a;
			Assert.Equal("^WARNING", b.ToolTipText);
			form.Dispose();
		}

		[Fact]
		public void CountsShowTheHitsAndSearchInvalidFindsALeafThatHidNothing() {
			string syr = Path.Combine(Ui.Dir(), "top.syr");
			File.WriteAllLines(syr, new[] { "WARNING:Xst:1 - a.", "WARNING:Xst:1 - a." }
				.Concat(Enumerable.Range(0, 40).Select(i => "WARNING:Xst:2 - r" + i + ".")));
			MainForm form = Ui.Start();
			TreeView tree = Ui.Get<TreeView>(form, "treeView1");
			TreeNode parent = tree.Nodes.Add("parent");
			parent.Checked = true;
			foreach (string id in new[] { "1", "3" }) {
				TreeNode leaf = parent.Nodes.Add("Xst:" + id);
				leaf.ToolTipText = "^WARNING:Xst:" + id + " ";
				leaf.Checked = true;
			}
			for (int i = 0; i < 40; ++i) {
				TreeNode root = tree.Nodes.Add("r" + i);
				root.ToolTipText = @"^WARNING:Xst:2 - r" + i + @"\.";
				root.Checked = true;
			}
			Ui.Report(form, syr);
			// Each name gets its hit count in brackets; parent shows 2, the sum of its leaves' 2
			// and 0.
			Assert.Equal(new[] { "(2) parent", "(1) r0", "(1) r1" }, Ui.Names(tree.Nodes).Take(3));
			Assert.Equal(new[] { "(2) Xst:1", "(0) Xst:3" }, Ui.Names(parent.Nodes));

			// The walk starts above the shown part of the tree and wraps round to the first node.
			Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
			tree.SelectedNode = tree.Nodes[1];
			tree.TopNode = tree.Nodes[20];
			// The Task with a 10 second wait makes an endless walk fail instead of hanging the
			// test.
			Task search = Task.Run(() => Ui.Call(form, "button2_Click", null, EventArgs.Empty));
			Assert.True(search.Wait(10000), "Search Invalid did not return");
			// Xst:3 is the only leaf that hid nothing, so the walk must stop on it.
			Assert.Same(parent.Nodes[1], tree.SelectedNode);
			form.Dispose();
		}

		[Fact]
		public void ACopyDropOnARowAddsACloneAsItsChild() {
			MainForm form = Ui.Start();
			TreeView tree = Ui.Get<TreeView>(form, "treeView1");
			TreeNode dest = tree.Nodes.Add("dest");
			TreeNode src = tree.Nodes.Add("src");
			Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
			Point mid = tree.PointToScreen(new Point(dest.Bounds.Left + 2, dest.Bounds.Top + dest.Bounds.Height / 2));

			// Key state 8 is the Ctrl bit, matching the Copy effect.
			Ui.Call(form, "treeView1_DragDrop", tree, new DragEventArgs(new DataObject(src), 8, mid.X, mid.Y,
				DragDropEffects.All, DragDropEffects.Copy));
			// A copy leaves src at the root and adds a clone under dest.
			Assert.Equal(new[] { "dest", "src" }, Ui.Names(tree.Nodes));
			Assert.Equal(new[] { "src" }, Ui.Names(dest.Nodes));
			Assert.EndsWith("*", form.Text);
			form.Dispose();
		}

		[Fact]
		public void DeleteAnsweringNoPutsTheChildrenInPlaceOfTheNode() {
			MainForm form = Ui.Start();
			TreeView tree = Ui.Get<TreeView>(form, "treeView1");
			TreeNode parent = tree.Nodes.Add("parent");
			parent.Nodes.Add("c1");
			parent.Nodes.Add("c2");
			tree.Nodes.Add("after");
			tree.SelectedNode = parent;

			// Answering No removes the node and moves its children into its place, before after.
			Ui.Answer(DialogResult.No, () => Ui.Call(form, "bFilterDelete_Click", null, EventArgs.Empty));
			Assert.Equal(new[] { "c1", "c2", "after" }, Ui.Names(tree.Nodes));
			form.Dispose();
		}
	}
}
