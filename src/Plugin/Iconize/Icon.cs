namespace Plugin.Iconize
{
    /// <summary>
    /// One icon of a module: its key and its glyph.
    /// </summary>
    public class Icon : IIcon
    {
        public Icon(string key, char character)
        {
            this.Key = key;
            this.Character = character;
        }

        public string Key { get; }

        public char Character { get; }
    }
}
