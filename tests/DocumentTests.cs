/*
 * Checks the file round trip and the prompts around it by driving real MainForm instances through
 * Ui: saving and reopening a tree, the recent list across restarts, rejecting files that are not
 * filter files, and the save-changes prompt on Open and New.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SimpleMessageFilter.Tests
{
	public class DocumentTests {
		/// <summary>
		/// Flattens a tree into text, with children in brackets, so two trees compare as one
		/// string.
		/// </summary>
		private static string Describe(TreeNodeCollection nodes) {
			return string.Join(",", nodes.Cast<TreeNode>().Select(n =>
				n.Text + "|" + n.ToolTipText + "|" + n.Checked + "[" + Describe(n.Nodes) + "]"));
		}

		[Fact]
		public void ASavedFilterFileOpensAsTheSameTreeAndReport() {
			string dir = Ui.Dir();
			string file = Path.Combine(dir, "a.filter");
			MainForm form = Ui.Start();
			Ui.Report(form, Path.Combine(dir, "top.syr"));
			TreeNode parent = Ui.Nodes(form).Add("(2) parent");
			parent.Checked = true;
			TreeNode child = parent.Nodes.Add("(2) child");
			child.ToolTipText = @"^WARNING:Xst:1 - a\.$";
			child.Checked = true;
			Ui.Nodes(form).Add("(0) off").ToolTipText = "^INFO";
			Ui.Call(form, "MarkDirty");
			Assert.EndsWith("*", form.Text);

			Ui.Call(form, "Save", file);
			Assert.Equal("a.filter", form.Text);
			// The (2) count prefixes shown on the node names must not reach the file.
			Assert.DoesNotContain("(2)", File.ReadAllText(file));

			MainForm other = Ui.Start();
			Ui.Call(other, "OpenDocument", file);
			Ui.Call(other, "RemoveMatchCounts", (object) null);
			Assert.Equal(Describe(Ui.Nodes(form)), Describe(Ui.Nodes(other)));
			Assert.Equal(Path.Combine(dir, "top.syr"), Ui.Get<TextBox>(other, "textBoxReportFile").Text);
			Assert.Equal("a.filter", other.Text);

			// Opening over unsaved changes asks first, and Cancel keeps them.
			Ui.Nodes(other).Clear();
			Ui.Call(other, "MarkDirty");
			Ui.Answer(DialogResult.Cancel, () => Ui.Call(other, "OpenDocument", file));
			// The tree cleared before Cancel is still empty, so the file was not read over it.
			Assert.Empty(Ui.Nodes(other));
			form.Dispose();
			other.Dispose();
		}

		[Fact]
		public void RecentListPutsTheNewestFirstAndTheStartOpensTheNewestThatExists() {
			string dir = Ui.Dir();
			string a = Path.Combine(dir, "a.filter"), b = Path.Combine(dir, "b.filter"), c = Path.Combine(dir, "c.filter");
			MainForm form = Ui.Start();
			Ui.Nodes(form).Add("kept");
			Ui.Call(form, "Save", a);
			Ui.Call(form, "Save", b);
			// Saving a again moves it to the front rather than adding a second entry.
			Ui.Call(form, "Save", a);
			Assert.Equal(new[] { a, b }, RecentProjects.Projects.Cast<string>());
			Ui.Call(form, "Save", c);
			// Deleting c lets the next start drop it from the list and open a, the newest file
			// left.
			File.Delete(c);
			form.Close();

			// Show is used rather than Start, so the settings written by the closed form are kept.
			MainForm next = Ui.Show();
			Assert.Equal(new[] { a, b }, RecentProjects.Projects.Cast<string>());
			Assert.Equal("a.filter", next.Text);
			Assert.Equal(new[] { "(0) kept" }, Ui.Names(Ui.Nodes(next)));
			next.Dispose();
		}

		[Fact]
		public void AFileThatIsNotAFilterFileOpensAsNothing() {
			string dir = Ui.Dir();
			MainForm form = Ui.Start();
			Ui.Nodes(form).Add("kept");
			// Neither text that is not XML nor XML with another root replaces the tree or enters
			// the recent list.
			foreach (string text in new[] { "not xml", "<other/>" }) {
				string file = Path.Combine(dir, "x.filter");
				File.WriteAllText(file, text);
				Ui.Call(form, "OpenDocument", file);
				Assert.Equal(new[] { "kept" }, Ui.Names(Ui.Nodes(form)));
				Assert.Empty(RecentProjects.Projects);
			}
			form.Dispose();
		}

		[Fact]
		public void NewAsksToSaveChangesAndEmptiesTheDocumentOnlyWhenAllowed() {
			MainForm form = Ui.Start();
			Ui.Nodes(form).Add("item");
			Ui.Call(form, "MarkDirty");
			Action clickNew = () => Ui.Call(form, "newToolStripMenuItem1_Click", null, EventArgs.Empty);

			Ui.Answer(DialogResult.Cancel, clickNew);
			Assert.Equal(new[] { "item" }, Ui.Names(Ui.Nodes(form)));
			Ui.Answer(DialogResult.Cancel, form.Close);
			Assert.True(form.Visible);

			Ui.Answer(DialogResult.No, clickNew);
			Assert.Empty(Ui.Nodes(form));
			// New also resets the report path to noname.syr and clears the dirty mark.
			Assert.Equal("noname.syr", Ui.Get<TextBox>(form, "textBoxReportFile").Text);
			Assert.DoesNotContain("*", form.Text);
			form.Dispose();
		}
	}
}
