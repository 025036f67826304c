using System;
using System.Collections.Generic;
using System.IO;

namespace SimpleMessageFilter
{
	public class WatcherEventArgs : EventArgs {
		public string path;

		public WatcherEventArgs(string path) {
			this.path = path;
		}
	}

	// Watches the reports that share the name of one .syr file, one FileSystemWatcher for each
	// ending, and raises ItemChanged when one of them is written or created.
	public class Watchers {
		private string[] extentions;
		private List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
		private string path = "";

		public event EventHandler<WatcherEventArgs> ItemChanged;

		public Watchers(string[] extentions) {
			this.extentions = extentions;
		}

		public string Path {
			get { return this.path; }
			set {
				foreach (FileSystemWatcher w in this.watchers) {
					w.Dispose();
				}
				this.watchers.Clear();
				this.path = string.IsNullOrWhiteSpace(value) ? "" : System.IO.Path.GetFullPath(value);
				// An empty path, or one whose folder does not exist, is kept, but nothing is watched.
				string dir = (this.path == "") ? null : System.IO.Path.GetDirectoryName(this.path);
				if (!Directory.Exists(dir))
					return;
				for (int i = 0; i < this.extentions.Length; ++i) {
					FileSystemWatcher w = new FileSystemWatcher(dir, System.IO.Path.GetFileName(this.ReportFileName(i)));
					w.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
					w.Changed += this.OnChanged;
					w.Created += this.OnChanged;
					this.watchers.Add(w);
				}
			}
		}

		public bool EnableRaisingEvents {
			set {
				foreach (FileSystemWatcher w in this.watchers) {
					w.EnableRaisingEvents = value;
				}
			}
		}

		public string ReportFileName(int i) {
			if (this.path == "")
				return "";
			return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.path),
					System.IO.Path.GetFileNameWithoutExtension(this.path) + this.extentions[i]);
		}

		private void OnChanged(object sender, FileSystemEventArgs e) {
			if (this.ItemChanged != null)
				this.ItemChanged(this, new WatcherEventArgs(e.FullPath));
		}
	}
}
