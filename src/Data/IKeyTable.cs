/*
 * Gives entities an integer Id property that shared data code can read and assign.
 */
namespace TrackerApp.Data
{
    public interface IKeyTable
    {
        int Id { get; set; }
    }
}
