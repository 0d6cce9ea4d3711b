/*
 * Maps icon keys to Font Awesome glyphs for the Iconize lookup. The key table built once per
 * instance backs Keys, Characters, GetIcon and HasIcon, and the font properties tell a renderer
 * which font draws the characters. Iconize.FindIconForKey takes the first non-null GetIcon result
 * across modules, so null here means another module may answer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Iconize
{
    /// <summary>
    /// The Font Awesome 5 solid icons the pages and view models name; the font itself is the
    /// renderer's.
    /// </summary>
    public class FontAwesome : IIconModule
    {
        /// <summary>
        /// ToDictionary throws on a repeated key, so each key in this list must be unique.
        /// </summary>
        private readonly Dictionary<string, IIcon> icons = new IIcon[]
        {
            new Icon("fas-walking", '\uf554'),
            new Icon("fas-hiking", '\uf6ec'),
            new Icon("fas-bicycle", '\uf206'),
            new Icon("fas-running", '\uf70c'),
            new Icon("fas-child", '\uf1ae'),
            new Icon("fas-edit", '\uf044'),
            new Icon("fas-check-square", '\uf14a'),
            new Icon("fas-layer-group", '\uf5fd'),
            new Icon("fas-user-circle", '\uf2bd'),
            new Icon("fas-cloud-download-alt", '\uf381')
        }.ToDictionary(i => i.Key);

        public ICollection<IIcon> Characters => this.icons.Values;

        public string FontFamily => "Font Awesome 5 Free";

        public string FontName => "FontAwesome5Free-Solid";

        public string FontPath => "fa-solid-900.ttf";

        public ICollection<string> Keys => this.icons.Keys;

        public IIcon GetIcon(string iconKey)
        {
            IIcon icon = null;
            // TryGetValue throws on a null key, so null skips the lookup and returns null, as an
            // unknown key does.
            if (iconKey != null)
            {
                this.icons.TryGetValue(iconKey, out icon);
            }
            return icon;
        }

        public bool HasIcon(IIcon icon)
        {
            // Only the key is compared, so another IIcon instance with a listed key also counts.
            return icon != null && this.icons.ContainsKey(icon.Key);
        }
    }
}
