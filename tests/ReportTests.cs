/*
 * Checks how MainForm lists a report: each file sharing the report's base name gets a ---- header,
 * filtered lines are left out, tags and continuations are added, and writes to a shown report are
 * picked up.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SimpleMessageFilter.Tests
{
	public class ReportTests {
		[Fact]
		public void ReportsListTheirUnfilteredLinesWithTagsAndJoinedContinuations() {
			string dir = Ui.Dir();
			File.WriteAllLines(Path.Combine(dir, "top.syr"), new[] {
				"Analyzing top module <top>.",
				"WARNING:Xst:737 - Found 1-bit latch for signal <q>.",
				"Module <top> is correct for synthesis.",
				"Synthesizing Unit <sub>.",
				"    Related source file is \"/d/sub.v\".",
				"INFO:Xst:1767 - Continuous assignment.",
				"WARNING:Xst:646 - Signal <x> is never used.",
				"Unit <sub> synthesized.",
			});
			File.WriteAllLines(Path.Combine(dir, "top.bld"), new[] {
				"WARNING:NgdBuild:443 - SFF primitive 'q' has",
				"   unconnected output pin.",
			});
			MainForm form = Ui.Start();
			TreeNode filter = Ui.Nodes(form).Add("hide");
			filter.ToolTipText = "^INFO:Xst:1767 ";
			filter.Checked = true;

			// The ./ in the typed path comes back as the full path.
			Ui.Report(form, dir + "/./top.syr");
			Assert.Equal(Path.Combine(dir, "top.syr"), Ui.Get<TextBox>(form, "textBoxReportFile").Text);
			// The INFO line matched by the checked filter is gone, warnings carry module and
			// source tags from the preceding module lines, and the indented .bld line is joined to
			// its warning with one space.
			Assert.Equal(new[] {
				"---- top.syr",
				"WARNING:Xst:737 - Found 1-bit latch for signal <q>. <module=top>",
				"WARNING:Xst:646 - Signal <x> is never used. <module=sub> <source=/d/sub.v>",
				"---- top.bld",
				"WARNING:NgdBuild:443 - SFF primitive 'q' has unconnected output pin.",
			}, Ui.Lines(form));

			Ui.Report(form, "");
			Assert.Empty(Ui.Lines(form));
			Ui.Report(form, Path.Combine(dir, "missing", "top.syr"));
			Assert.Empty(Ui.Lines(form));
			form.Dispose();
		}

		[Fact]
		public void AWarningWrittenToAShownReportIsListedByItself() {
			string syr = Path.Combine(Ui.Dir(), "top.syr");
			File.WriteAllText(syr, "WARNING:Xst:1 - first.\n");
			MainForm form = Ui.Start();
			Ui.Report(form, syr);

			File.AppendAllText(syr, "WARNING:Xst:2 - second.\n");
			// Polls for up to 10 seconds, pumping messages so the watcher's notice can reach the
			// form.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!Ui.Lines(form).Contains("WARNING:Xst:2 - second.") && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			// Exactly three lines: the header and the first warning are not listed again.
			Assert.Equal(new[] { "---- top.syr", "WARNING:Xst:1 - first.", "WARNING:Xst:2 - second." }, Ui.Lines(form));
			form.Dispose();
		}
	}
}
