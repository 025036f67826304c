/*
 * Checks that bounds, both splitter positions and stay-on-top, set on one form, are restored by
 * the next one after Close.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SimpleMessageFilter.Tests
{
	public class WindowTests {
		[Fact]
		public void BoundsSplittersAndStayTopComeBackAtTheNextStart() {
			MainForm form = Ui.Start();
			form.Bounds = new Rectangle(40, 50, 700, 500);
			Ui.Get<SplitContainer>(form, "splitContainer1").SplitterDistance = 200;
			Ui.Get<SplitContainer>(form, "splitContainer2").SplitterDistance = 150;
			Ui.Get<ToolStripMenuItem>(form, "stayTopToolStripMenuItem").PerformClick();
			form.Close();

			// Show is used rather than Start, so the settings saved on Close are not reset.
			MainForm next = Ui.Show();
			Assert.Equal(new Rectangle(40, 50, 700, 500), next.Bounds);
			Assert.Equal(200, Ui.Get<SplitContainer>(next, "splitContainer1").SplitterDistance);
			Assert.Equal(150, Ui.Get<SplitContainer>(next, "splitContainer2").SplitterDistance);
			Assert.True(next.TopMost);
			// A bold menu item marks stay-on-top as on.
			Assert.True(Ui.Get<ToolStripMenuItem>(next, "stayTopToolStripMenuItem").Font.Bold);
			next.Dispose();
		}
	}
}
