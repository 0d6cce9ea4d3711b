/*
 * Checks that registering warns about one missing field at a time: each round presses Register,
 * expects the last printed line to name the first empty field in form order, then fills that
 * field.
 */
using System;
using System.Linq;
using TrackerApp.ViewModels;
using Xunit;

namespace TrackerApp.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void RegisterWarnsAboutTheFirstMissingFieldInOrder()
        {
            using var test = Online.StartApp();
            var login = TestApp.Resolve<LoginViewModel>();
            login.SwitchCommand.Execute(null);
            var fill = new Action[] { () => login.UserName = "ann@example.com", () => login.Password = "secret", () => login.ConfirmPassword = "secret", () => login.FirstName = "Ann", () => login.LastName = "Walker" };

            foreach (var (field, fillIt) in new[] { "E-mail", "Password", "Confirm password", "First name", "Last name" }.Zip(fill))
            {
                login.RegisterCommand.Execute(null);
                // Trim drops the trailing newline so EndsWith checks the latest alert.
                Assert.EndsWith($"alert: Warning: {field} is mandatory. [OK]", test.Printed.Trim());
                fillIt();
            }
        }
    }
}
