/*
 * A newest-first list of paths stored in Settings.Default. A null setting is replaced by an empty
 * collection on first read, and Update trims the list to ten entries.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace SimpleMessageFilter
{
	using Properties;

	// The filter files opened or saved lately, most recent first, kept in the user settings.
	public static class RecentProjects {
		private const int MaxCount = 10;

		public static StringCollection Projects {
			get {
				if (Settings.Default.RecentProjects == null)
					Settings.Default.RecentProjects = new StringCollection();
				return Settings.Default.RecentProjects;
			}
		}

		public static int Count {
			get { return Projects.Count; }
		}

		public static string MostRecent {
			// Indexing an empty list throws, so read Count first.
			get { return Projects[0]; }
		}

		public static void Update(string name) {
			// Removing first keeps a path from being listed twice: saving a, b, a leaves a, b.
			Projects.Remove(name);
			Projects.Insert(0, name);
			while (Projects.Count > MaxCount) {
				Projects.RemoveAt(MaxCount);
			}
		}

		public static void RemoveInvalidItems() {
			foreach (string name in Projects.Cast<string>().Where(p => !File.Exists(p)).ToList()) {
				Projects.Remove(name);
			}
		}
	}
}
