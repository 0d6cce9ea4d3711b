using System;
using System.Linq;
using System.Threading.Tasks;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using Xunit;

namespace TrackerApp.Tests
{
    public class ServiceTests
    {
        [Fact]
        public async Task TheTokenIsRefusedAfterLogout()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var online = await Online.Register(true);
            Assert.Equal("ann@example.com", (await online.GetAccountInfo(false)).Email);

            await online.Logout();

            Assert.NotEmpty(TestApp.Resolve<ISettings>().Token);
            Assert.Null(await online.GetAccountInfo(false));
            Assert.Null(await online.GetWorkouts(null));
        }

        [Theory]
        [InlineData("secret", true)]
        [InlineData("Secret", false)]
        public async Task RegisterNeedsTheSamePasswordTwice(string confirmPassword, bool registered)
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var online = TestApp.Resolve<IOnlineTracksService>();

            var model = new RegisterBindingModel { Email = "ann@example.com", Password = "secret", ConfirmPassword = confirmPassword, FirstName = "Ann", LastName = "Walker" };

            Assert.Equal(registered, await online.Register(model));
            Assert.Equal(registered, await online.Login("ann@example.com", "secret"));
        }

        [Fact]
        public async Task TheServiceComputesTheTotalsFromThePoints()
        {
            await using var service = await Online.StartService();
            using var test = Online.StartApp();
            var online = await Online.Register(true);
            var start = new DateTime(2024, 5, 1, 8, 0, 0);
            await online.Upload(Online.Track("Hills", start, 100, 150, 120));

            var workout = (await online.GetWorkout((await online.GetWorkouts(null)).Single().Id)).ToModel();

            // 2 x 0.01° of longitude on the equator = 2 x 1.112 km in 20 minutes
            Assert.Equal(2224, Math.Round(workout.Distance));
            Assert.Equal(TimeSpan.FromMinutes(20), workout.Duration);
            Assert.Equal(6.67, Math.Round(workout.AverageSpeed, 2));
            Assert.Equal((50, 30, 100, 150), (workout.TotalClimb, workout.TotalDescend, workout.MinElevation, workout.MaxElevation));
            Assert.Equal((start, 3), (workout.StartTime, workout.Points.Count));
        }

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
                Assert.EndsWith($"alert: Warning: {field} is mandatory. [OK]", test.Printed.Trim());
                fillIt();
            }
        }
    }
}
