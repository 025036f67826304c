using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleMessageFilter.Tests
{
	// Drives the real MainForm: its private handlers and fields are reached through reflection.
	public static class Ui {
		private const BindingFlags Private = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

		static Ui() {
			// The settings and the recent list of the tests are kept apart from the user's own.
			string home = Dir();
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
		}

		public static ApplicationSettingsBase Settings {
			get {
				return (ApplicationSettingsBase) typeof(MainForm).Assembly
					.GetType("SimpleMessageFilter.Properties.Settings")
					.GetProperty("Default").GetValue(null);
			}
		}

		// A shown MainForm that starts from the default settings.
		public static MainForm Start() {
			Settings.Reset();
			return Show();
		}

		public static MainForm Show() {
			MainForm form = new MainForm();
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static T Get<T>(object o, string field) {
			return (T) o.GetType().GetField(field, Private).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args) {
			return o.GetType().GetMethod(method, Private).Invoke(o, args);
		}

		public static TreeNodeCollection Nodes(MainForm form) {
			return Get<TreeView>(form, "treeView1").Nodes;
		}

		public static string[] Names(TreeNodeCollection nodes) {
			return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		public static string[] Lines(MainForm form) {
			return Get<ListBox>(form, "listBoxResult").Items.Cast<object>().Select(i => i.ToString()).ToArray();
		}

		// Types the report path into the box and presses Enter.
		public static void Report(MainForm form, string path) {
			Get<TextBox>(form, "textBoxReportFile").Text = path;
			Call(form, "textBoxReportFile_KeyPress", null, new KeyPressEventArgs('\r'));
		}

		public static string Dir() {
			string dir = Path.Combine(Path.GetTempPath(), "smf-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Runs the action, answering the message box that it opens with the given button.
		public static void Answer(DialogResult answer, Action action) {
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => {
				Button button = Application.OpenForms.Cast<Form>()
					.SelectMany(f => f.Controls.OfType<Button>())
					.FirstOrDefault(b => b.Text == answer.ToString());
				if (button != null) {
					timer.Stop();
					button.PerformClick();
				}
			};
			timer.Start();
			action();
			timer.Dispose();
		}
	}
}
