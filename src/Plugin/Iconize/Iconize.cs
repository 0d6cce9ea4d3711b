using System.Collections.Generic;
using System.Linq;

namespace Plugin.Iconize
{
    /// <summary>
    /// Keeps the icon modules the app registers, so an icon key can be looked up in them.
    /// </summary>
    public static class Iconize
    {
        private static readonly List<IIconModule> modules = new List<IIconModule>();

        /// <summary>
        /// Registers a module; registering another of the same type replaces the earlier one.
        /// </summary>
        public static void With(IIconModule module)
        {
            modules.RemoveAll(m => m.GetType() == module.GetType());
            modules.Add(module);
        }

        /// <summary>
        /// The icon with this key in the first module that holds it, or null.
        /// </summary>
        public static IIcon FindIconForKey(string iconKey)
        {
            return modules.Select(m => m.GetIcon(iconKey)).FirstOrDefault(i => i != null);
        }
    }
}
