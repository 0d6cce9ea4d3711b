/*
 * Pairs an icon's string key with a single char value.
 */
namespace Plugin.Iconize
{
    public interface IIcon
    {
        string Key { get; }

        char Character { get; }
    }
}
