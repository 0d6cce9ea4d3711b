/*
 * Base view model that raises property-change notifications for data binding and provides a shared
 * command that closes the current modal page. Subclasses report changes by passing a property name
 * to OnPropertyChanged, and IsInitializing is one flag that does so.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using TrackerApp.Core;
using Container = TrackerApp.Core.Container;

namespace TrackerApp.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        Command closeCommand;
        bool isInitializing;
        public bool IsInitializing
        {
            get
            {
                return isInitializing;
            }
            set
            {
                // The notification is raised on every set, even when the value has not changed.
                isInitializing = value;
                OnPropertyChanged("IsInitializing");
            }
        }

        public Command CloseModalCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // The command is built once; its async lambda runs fire-and-forget, so Execute
                    // returns before the modal pop finishes.
                    closeCommand = new Command(async () =>
                    {
                        try
                        {
                            var nav = Container.Resolve<Xamarin.Forms.INavigation >();
                            await nav.PopModalAsync();
                        }
                        catch { }
                    });
                }
                return closeCommand;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public BaseViewModel()
        {
        }
    }
}
