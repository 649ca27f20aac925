using System;

using Sage.Configuration;
using Sage.Diagnostics;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// Hosted application settings. 
	/// </summary>
	/// <remarks>
	///		This class encapsulates hosted application settings. It assumes hosted applications
	///		have a dependency on tsConfig and known data registry locations.
	/// </remarks>
	public class HostedAppSettings
	{
        private const string LAST_CRYSTAL_REPORT_LOCATION_KEY   = "LastCrystalReport";
        private const string LAST_EXTERNAL_FILE_LOCATION_KEY    = "LastExternalFile";

		IAppShell _appshell = null;

		/// <summary>
		/// Prevents construction without an appshell.
		/// </summary>
		private HostedAppSettings() { }

		/// <summary>
		/// Constructs an instance of HostedAppSettings. 
		/// </summary>
		/// <param name="appshell">AppShell instance</param>
		public HostedAppSettings(IAppShell appshell)
		{
			ArgumentValidator.ValidateNonNullReference(appshell, "appshell", "HostedAppSettings");

			_appshell = appshell;
		}

		/// <summary>
		/// The last accessed crystal report.
		/// </summary>
		public string LastCrystalReportLocation
		{
			get
			{
				return GetLastPath(LAST_CRYSTAL_REPORT_LOCATION_KEY);
			}
			set
			{
				SetLastPath(LAST_CRYSTAL_REPORT_LOCATION_KEY, value);
			}
		}

        /// <summary>
        /// The last accessed external file.
        /// </summary>
        public string LastExternalFileLocation
        {
            get
            {
                return GetLastPath(LAST_EXTERNAL_FILE_LOCATION_KEY);
            }
            set
            {
                SetLastPath(LAST_EXTERNAL_FILE_LOCATION_KEY, value);
            }
        }

        /// <summary>
		/// Gets a value from the accessed paths registry location.
		/// </summary>
		string GetLastPath(string key)
		{
			// Returns an empty string, never null, when nothing has been stored for the key.
			string value = String.Empty;
			// Per-user settings for the configuration named by ConfigName. Both paths share the
			// "AccessedPaths" section and differ only by key.
			IKeyedValues kv = DataRegistry.CreateKeyedValueSet(DataScope.User, _appshell.ApplicationInfo.GetPropertyValue("ConfigName") as  string, "Settings");
			if (kv.Contains("AccessedPaths", key))
				value = kv.GetValue("AccessedPaths", key);
			return value;
		}

		/// <summary>
		/// Sets a value in the accessed paths registry location.
		/// </summary>
		void SetLastPath(string key, string path)
		{
			// A fresh keyed value set is opened on each write; nothing is cached between calls.
			IKeyedValues kv = DataRegistry.CreateKeyedValueSet(DataScope.User, _appshell.ApplicationInfo.GetPropertyValue("ConfigName") as string, "Settings");
			kv.SetValue("AccessedPaths", key, path);
		}
	}
}
