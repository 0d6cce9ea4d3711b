// Stand-in for the Plugin.Permissions package: opening the app settings page, printed to the console.
using System;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        /// <summary>
        /// Opens the app's page in the phone settings; prints <c>open app settings</c>.
        /// </summary>
        public bool OpenAppSettings()
        {
            Console.WriteLine("open app settings");
            return true;
        }
    }
}
