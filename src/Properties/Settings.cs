/*
 * Each property casts the value that ApplicationSettingsBase keeps under its string key, and
 * Default hands out one Synchronized instance shared by the whole program.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace SimpleMessageFilter.Properties
{
	// The user settings that MainForm and RecentProjects read and write. They are kept by
	// ApplicationSettingsBase in the user's configuration file.
	internal sealed class Settings : ApplicationSettingsBase {
		private static Settings defaultInstance = (Settings) Synchronized(new Settings());

		public static Settings Default {
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0, 0, 0, 0")]
		public Rectangle MainFormBounds {
			get { return (Rectangle) this["MainFormBounds"]; }
			set { this["MainFormBounds"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int Spritter1Distance {
			get { return (int) this["Spritter1Distance"]; }
			set { this["Spritter1Distance"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int Spritter2Distance {
			get { return (int) this["Spritter2Distance"]; }
			set { this["Spritter2Distance"] = value; }
		}

		/// <summary>
		/// WindowTests expects this, the bounds and both splitter distances to come back when a new
		/// MainForm starts.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool TopMost {
			get { return (bool) this["TopMost"]; }
			set { this["TopMost"] = value; }
		}

		/// <summary>
		/// This setting has no default value, so it reads as null until assigned;
		/// RecentProjects.Projects then creates an empty collection.
		/// </summary>
		[UserScopedSetting]
		public StringCollection RecentProjects {
			get { return (StringCollection) this["RecentProjects"]; }
			set { this["RecentProjects"] = value; }
		}
	}
}
