namespace TrackerApp.Models
{
    /// <summary>
    /// Registration payload for a new account.
    /// </summary>
    public class RegisterBindingModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
