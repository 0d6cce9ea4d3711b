/*
 * Describes a set of icons with a font family, name and path, and offers lookup by key and
 * membership tests.
 */
using System.Collections.Generic;

namespace Plugin.Iconize
{
    public interface IIconModule
    {
        ICollection<IIcon> Characters { get; }
        
        string FontFamily { get; }
        
        string FontName { get; }

        string FontPath { get; }
        
        ICollection<string> Keys { get; }

        IIcon GetIcon(string iconKey);

        bool HasIcon(IIcon icon);
    }
}
