/*
 * View model for the about screen, exposing a single command that asks the device to open a fixed
 * web page.
 */
using System;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        Command linkMidanexCommand;
        public Command LinkMidanexCommand
        {
            get
            {
                // The command is created on first read and reused afterwards, so every binding
                // gets the same instance.
                if (linkMidanexCommand == null)
                {
                    linkMidanexCommand = new Command(() =>
                    {
                        Device.OpenUri(new Uri("https://www.product-site.example"));
                    });
                }
                return linkMidanexCommand;
            }
        }

        public AboutViewModel()
        {
        }
    }
}
