/*
 * Lists the collection shapes a value may take: none, array, list or observable collection.
 */
namespace SQLiteNetExtensions.Extensions
{
    public enum EnclosedType
    {
        None,
        Array,
        List,
        ObservableCollection
    }
}
