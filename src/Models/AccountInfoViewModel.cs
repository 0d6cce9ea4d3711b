namespace TrackerApp.Models
{
    /// <summary>
    /// Account details received over the network.
    /// </summary>
    public class AccountInfoViewModel
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
