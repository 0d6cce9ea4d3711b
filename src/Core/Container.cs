using System;
using TrackerApp.Data;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using TrackerApp.ViewModels;
using Xamarin.Forms;
using Point = TrackerApp.Models.Point;

namespace TrackerApp.Core
{
    /// <summary>
    /// The app's one container. ConfigureContainer starts a new one, so each App gets its own
    /// settings, database, services and view models; every registration is one shared instance.
    /// </summary>
    public static class Container
    {
        static Interfaces.IUnityContainer container;

        public static void ConfigureContainer()
        {
            container = new UnityContainerAdapter();

            container.RegisterType<ISettings, Settings>();
            container.RegisterType<TrackerDatabase, TrackerDatabase>();
            container.RegisterType<IRepository<Workout>, Repository<Workout>>();
            container.RegisterType<IRepository<Point>, Repository<Point>>();
            container.RegisterType<IDialogMessage, DialogMessage>();
            container.RegisterType<IExceptionTaskHandler, ExceptionTaskHandler>();
            container.RegisterType<IGpsService, GpsService>();
            container.RegisterType<IOnlineTracksService, OnlineTracksService>();
            container.RegisterType<IWorkoutService, WorkoutService>();

            container.RegisterType<WorkoutViewModel, WorkoutViewModel>();
            container.RegisterType<HomeViewModel, HomeViewModel>();
            container.RegisterType<StartViewModel, StartViewModel>();
            container.RegisterType<WorkoutListViewModel, WorkoutListViewModel>();
            container.RegisterType<StatsViewModel, StatsViewModel>();
            container.RegisterType<SettingsViewModel, SettingsViewModel>();
            container.RegisterType<LoginViewModel, LoginViewModel>();

            // The platform services come from the phone host through DependencyService.
            RegisterInstance(DependencyService.Get<IForegroundService>());
            RegisterInstance(DependencyService.Get<INotificationUpdateService>());
            RegisterInstance(DependencyService.Get<IHelperService>());
        }

        /// <summary>
        /// The app registers shared types only (transient false): HomeView, once built, is the
        /// page every later Resolve returns.
        /// </summary>
        public static void RegisterType<TFrom, TTo>(bool transient) where TTo : TFrom
        {
            container.RegisterType<TFrom, TTo>();
        }

        /// <summary>
        /// Registered under the argument's static type, e.g. TabbedPage or INavigation.
        /// </summary>
        public static void RegisterInstance<T>(T instance)
        {
            container.RegisterInstance<T>(instance);
        }

        public static T Resolve<T>()
        {
            return container.Resolve<T>();
        }

        public static Object Resolve(Type type)
        {
            return container.Resolve(type);
        }
    }
}
