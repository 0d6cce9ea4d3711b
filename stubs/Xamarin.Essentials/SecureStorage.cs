// Stand-in for the Xamarin.Essentials package: secure storage, which the phone keeps in its key store; here one file a key in a folder of its own, apart from the preferences.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Secrets kept apart from the preferences, in TrackerApp/secure under LocalApplicationData.
    /// </summary>
    public static class SecureStorage
    {
        static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TrackerApp", "secure");

        /// <summary>
        /// The stored value, or null when the key was never set.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            var path = Path.Combine(Folder, key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            var folder = Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(folder.FullName, key), value);
            return Task.CompletedTask;
        }
    }
}
