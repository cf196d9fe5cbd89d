/*
 * Loads and shows the device-manager scene on demand through static calls. LoadDeviceManager
 * records whether the UI should appear and looks for an existing BLEDeviceUI. If none exists and
 * no load is pending, it loads the scene additively and asynchronously, choosing the localized
 * scene when HasLocalization finds the marker attribute. A newly loaded BLEDeviceUI reads
 * ShowOnLoad in its Awake, while OpenDeviceManager shows a UI that is already present directly.
 */
using System;
using UnityEngine;

namespace RenroFen.Helpers
{
    public static class DeviceManagerLoader
    {
		static string DeviceManagerScene = "RenroFen.DeviceUI";
		static string DeviceManagerLocalizedScene = "RenroFen.DeviceUI.Localized";
		static RenroFen.Components.BLEDeviceUI deviceUI = null;

        /// <summary>
        /// Stays set once a load has started, so further calls that still find no UI only log and
        /// return instead of loading the scene again.
        /// </summary>
        static AsyncOperation loadLevelOperation = null;

		// device manager should be shown after being loaded
		public static bool ShowOnLoad = false;

        static Type[] GetAssemblyTypes(System.Reflection.Assembly assembly)
        {
            // Returns null when GetTypes throws, so HasLocalization skips that assembly instead of
            // failing.
            Type[] types = null;
            try { types = assembly.GetTypes(); }
            catch (Exception) { }
            return types;
        }

        /// <summary>
        /// Picks the localized scene when any loaded type carries OptionalPackageAttribute with the
        /// name "RenroFen.Localized".
        /// </summary>
        static bool HasLocalization()
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types = GetAssemblyTypes(assembly);
                if (types != null)
                {
                    foreach (Type type in types)
                    {
                        object[] attributes = type.GetCustomAttributes(typeof(OptionalPackageAttribute), true);
                        foreach (object attribute in attributes)
                        {
                            OptionalPackageAttribute packageAttribute = attribute as OptionalPackageAttribute;
                            if (packageAttribute != null)
                            {
                                if (packageAttribute.PackageName == "RenroFen.Localized")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

		public static void LoadDeviceManager( bool showDeviceUI )
		{
			// Set before any early return, so a scene that is still loading picks up the latest
			// request in Awake.
			ShowOnLoad = showDeviceUI;

			if( deviceUI == null )
			{
				deviceUI = UnityEngine.Object.FindObjectOfType<RenroFen.Components.BLEDeviceUI>();
			}
			if( deviceUI == null )
			{
				if( loadLevelOperation != null )
				{
					Debug.Log( "DeviceManager scene is being loaded." );
					// scene is already loading asynchronously, ignore request
					return;
				}
				if( HasLocalization() )
				{
					Debug.Log( "Loading localized device manager scene." );
					loadLevelOperation = Application.LoadLevelAdditiveAsync( DeviceManagerLocalizedScene );
					if( loadLevelOperation != null )
					{
						loadLevelOperation.allowSceneActivation = true;
					}
				}
				else
				{
					Debug.Log( "Loading device manager scene." );
					loadLevelOperation = Application.LoadLevelAdditiveAsync( DeviceManagerScene );
					if( loadLevelOperation != null)
					{
						loadLevelOperation.allowSceneActivation = true;
					}
				}
			}
		}

		public static void OpenDeviceManager()
		{
			LoadDeviceManager( true );
			// LoadDeviceManager does not show a UI it merely finds, so an existing one is shown
			// here; a freshly loading one shows itself through ShowOnLoad.
			if( deviceUI != null )
			{
				deviceUI.Show();
			}
		}

        public static void CloseDeviceManager()
        {
			if( deviceUI == null )
			{
				// is device UI present?
				deviceUI = UnityEngine.Object.FindObjectOfType<RenroFen.Components.BLEDeviceUI>();
			}
			if( deviceUI != null )
			{
				deviceUI.Hide();
			}
        }
    }
}
