/*
 * Drives a login screen that doubles as a registration form, with IsRegister choosing which mode
 * is shown. LoginCommand and RegisterCommand first run validation that shows a warning and stops
 * at the first empty field, then set the busy flag and call the online tracks service. A
 * successful login closes the modal page, runs the OnLoginSucceeded callback and sends a
 * "LoggedIn" message. A successful registration clears the fields and switches back to login mode.
 * SwitchCommand and the first press of RegisterCommand only toggle the mode after clearing every
 * input field.
 */
using System;
using System.Threading.Tasks;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties below; each property setter stores the value
        /// and raises a change notification.
        /// </summary>
        private string userName;
        private string password;
        private string confirmPassword;
        private string firstName;
        private string lastName;
        private bool isRegister;
        private bool rememberMe;

        /// <summary>
        /// The service, dialog and navigation objects are supplied by the caller and used by the
        /// commands for the remote calls, alerts and closing the modal page.
        /// </summary>
        private readonly IOnlineTracksService service;
        private readonly IDialogMessage dialogMessage;
        private readonly INavigation navigation;

        /// <summary>
        /// Commands are created on the first get and cached, so every binding receives the same
        /// instance.
        /// </summary>
        private Command loginCommand;
        private Command registerCommand;
        private Command switchCommand;

        public LoginViewModel(IOnlineTracksService service, IDialogMessage dialogMessage, INavigation navigation)
        {
            this.service = service;
            this.dialogMessage = dialogMessage;
            this.navigation = navigation;

            // Starts in login mode; going through the property raises the change notification for
            // bound views.
            this.IsRegister = false;
        }

        /// <summary>
        /// Optional callback run after the modal page is popped on a successful login and before
        /// the "LoggedIn" message is sent.
        /// </summary>
        public Action OnLoginSucceeded { get; set; }

        public Command LoginCommand
        {
            get
            {
                if (this.loginCommand == null)
                {
                    this.loginCommand = new Command(async () =>
                    {
                        // Validate has already shown its own warning, so the command just stops.
                        if (!await Validate())
                        {
                            return;
                        }

                        // The busy flag is set only after validation passes, so a rejected form
                        // never shows the busy state.
                        this.IsInitializing = true;

                        // login
                        bool result = false;

                        // The finally resets the busy flag even if Login throws; the exception
                        // is shown as an error instead of escaping the command.
                        try
                        {
                            result = await this.service.Login(UserName, Password);
                        }
                        catch
                        {
                            await this.dialogMessage.DisplayAlert("Error", "Something went wrong, please try again.", false);
                        }
                        finally
                        {
                            this.IsInitializing = false;
                        }

                        // Only a true result continues; a false result without an exception leaves
                        // the page open and shows no message.
                        if (result == true)
                        {
                            try
                            {
                                // The modal page closes first, then the callback runs, then the
                                // "LoggedIn" message goes out with this view model as sender. An
                                // exception in any step skips the later ones and is discarded.
                                await this.navigation.PopModalAsync();
                                this.OnLoginSucceeded?.Invoke();
                                MessagingCenter.Send(this, "LoggedIn");
                            }
                            catch
                            {
                            }
                        }
                    });
                }

                return this.loginCommand;
            }
        }

        public Command SwitchCommand
        {
            get
            {
                if (this.switchCommand == null)
                {
                    this.switchCommand = new Command(() =>
                    {
                        // Fields are cleared before the mode flips, so values typed in one form do
                        // not carry over to the other.
                        this.Clear();
                        this.IsRegister = !this.IsRegister;
                    });
                }
                return this.switchCommand;
            }
        }

        public Command RegisterCommand
        {
            get
            {
                if (this.registerCommand == null)
                {
                    this.registerCommand = new Command(async () =>
                    {
                        // In login mode this command only switches to the registration form, as
                        // SwitchCommand does; a second press submits it.
                        if (!this.IsRegister)
                        {
                            this.Clear();
                            this.IsRegister = !this.IsRegister;
                            return;
                        }

                        if (!await ValidateRegister())
                        {
                            return;
                        }

                        this.IsInitializing = true;

                        bool result = false;

                        try
                        {
                            // UserName is sent as the e-mail. ConfirmPassword is forwarded as
                            // typed; nothing here compares it with Password.
                            result = await this.service.Register(new RegisterBindingModel()
                            {
                                Email = this.UserName,
                                Password = this.Password,
                                ConfirmPassword = this.ConfirmPassword,
                                FirstName = this.FirstName,
                                LastName = this.LastName
                            });
                        }
                        catch
                        {
                            await this.dialogMessage.DisplayAlert("Error", "Something went wrong, please try again.", false);
                        }
                        finally
                        {
                            this.IsInitializing = false;
                        }

                        // After a successful registration the form is cleared and returned to
                        // login mode, so the user has to type the credentials again to log in.
                        if (result == true)
                        {
                            this.Clear();
                            this.IsRegister = !this.IsRegister;
                        }

                    });
                }
                return this.registerCommand;
            }
        }

        public bool IsRegister
        {
            get
            {
                return this.isRegister;
            }
            set
            {
                this.isRegister = value;
                this.OnPropertyChanged(nameof(this.IsRegister));
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
                this.OnPropertyChanged(nameof(this.UserName));
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
                this.OnPropertyChanged(nameof(this.Password));
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return this.confirmPassword;
            }
            set
            {
                this.confirmPassword = value;
                this.OnPropertyChanged(nameof(this.ConfirmPassword));
            }
        }

        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
                this.OnPropertyChanged(nameof(this.FirstName));
            }
        }

        public string LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                this.lastName = value;
                this.OnPropertyChanged(nameof(this.LastName));
            }
        }

        public bool RememberMe
        {
            get
            {
                return this.rememberMe;
            }
            set
            {
                this.rememberMe = value;
                this.OnPropertyChanged(nameof(this.RememberMe));
            }
        }

        /// <summary>
        /// Checks the e-mail, then the password, showing one warning and returning false at the
        /// first empty value; IsNullOrEmpty lets whitespace-only input through.
        /// </summary>
        private async Task<bool> Validate()
        {
            // validate
            if (string.IsNullOrEmpty(this.UserName))
            {
                await this.dialogMessage.DisplayAlert("Warning", "E-mail is mandatory.", false);
                return false;
            }
            if (string.IsNullOrEmpty(this.password))
            {
                await this.dialogMessage.DisplayAlert("Warning", "Password is mandatory.", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the login checks first, so a registration with an empty e-mail gets the e-mail
        /// warning; it then checks the confirmation and both names in order.
        /// </summary>
        private async Task<bool> ValidateRegister()
        {
            // validate
            if (!await this.Validate())
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.ConfirmPassword))
            {
                await this.dialogMessage.DisplayAlert("Warning", "Confirm password is mandatory.", false);
                return false;
            }
            if (string.IsNullOrEmpty(this.FirstName))
            {
                await this.dialogMessage.DisplayAlert("Warning", "First name is mandatory.", false);
                return false;
            }
            if (string.IsNullOrEmpty(this.LastName))
            {
                await this.dialogMessage.DisplayAlert("Warning", "Last name is mandatory.", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes through the setters so every cleared field raises its notification and the bound
        /// entries empty; IsRegister and RememberMe stay unchanged.
        /// </summary>
        private void Clear()
        {
            this.UserName = null;
            this.FirstName = null;
            this.LastName = null;
            this.Password = null;
            this.ConfirmPassword = null;
        }
    }
}
