/*
 * Keeps the app's user preferences and the in-progress workout in device storage, reading and
 * writing storage on every property access instead of caching, so each get sees the latest set
 * made anywhere in the app. Most properties map straight onto Xamarin.Essentials Preferences, with
 * a fixed default returned until a value is first saved; the password goes through SecureStorage
 * instead. The current workout is kept as a JSON string written by SerializeWorkout and read back
 * through the Workout property. Setting a value does not raise SettingsChanged by itself; callers
 * invoke RefreshSettings afterwards to notify subscribers.
 */
using System;
using TrackerApp.Interfaces;
using Xamarin.Essentials;
using Newtonsoft.Json;

using TrackerApp.Models;

namespace TrackerApp.Core
{
    /// <summary>
    /// Every setting is stored in Xamarin.Essentials Preferences, the password in its SecureStorage,
    /// under its property name, so renaming a property changes its key and the value saved under
    /// the old name is no longer read.
    /// </summary>
    public class Settings : ISettings
    {
        /// <summary>
        /// Raised only by RefreshSettings, with a null sender and null event args, so handlers must
        /// re-read whatever properties they need rather than rely on the arguments.
        /// </summary>
        public event EventHandler SettingsChanged;
        public bool AutoPause
        {
            get
            {
                return Preferences.Get(nameof(AutoPause), false);
            }

            set
            {
                Preferences.Set(nameof(AutoPause), value);
            }
        }

        public bool PowerSaveMode
        {
            get
            {
                return Preferences.Get(nameof(PowerSaveMode), false);
            }

            set
            {
                Preferences.Set(nameof(PowerSaveMode), value);
            }
        }

        public int MovementThreshold
        {
            get
            {
                // Returns 20 until a value has been stored; the other Preferences getters follow
                // the same pattern with their own fixed default.
                return Preferences.Get(nameof(MovementThreshold), 20);
            }

            set
            {
                Preferences.Set(nameof(MovementThreshold), value);
            }
        }

        public int AccuracyThreshold
        {
            get
            {
                return Preferences.Get(nameof(AccuracyThreshold), 30);
            }

            set
            {
                Preferences.Set(nameof(AccuracyThreshold), value);
            }
        }

        public string Username
        {
            get
            {
                return Preferences.Get(nameof(Username), string.Empty);
            }

            set
            {
                Preferences.Set(nameof(Username), value);
            }
        }

        public string Password
        {
            get
            {
                // Blocks the calling thread on the asynchronous SecureStorage read; a missing
                // entry comes back as null and is turned into an empty string, so callers never
                // get null.
                return SecureStorage.GetAsync(nameof(Password)).Result ?? string.Empty;
            }

            set
            {
                // Waits for the secure write to finish so that a read straight after the
                // assignment sees the new value.
                SecureStorage.SetAsync(nameof(Password), value).Wait();
            }
        }

        public string FirstName
        {
            get
            {
                return Preferences.Get(nameof(FirstName), string.Empty);
            }

            set
            {
                Preferences.Set(nameof(FirstName), value);
            }
        }

        public string LastName
        {
            get
            {
                return Preferences.Get(nameof(LastName), string.Empty);
            }

            set
            {
                Preferences.Set(nameof(LastName), value);
            }
        }

        public float Weight
        {
            get
            {
                return Preferences.Get(nameof(Weight), 0f);
            }
            set
            {
                Preferences.Set(nameof(Weight), value);
            }
        }

        public string Version
        {
            get
            {
                return Preferences.Get(nameof(Version), "0");
            }
            set
            {
                Preferences.Set(nameof(Version), value);
            }
        }

        public WorkoutType WorkoutType
        {
            get
            {                
                // The enum is stored by member name rather than number, so reordering members
                // keeps saved values, but renaming a member makes Enum.Parse throw for a value
                // saved under the old name; Walking is used when nothing has been stored.
                return (WorkoutType)Enum.Parse(typeof(WorkoutType), Preferences.Get(nameof(WorkoutType), WorkoutType.Walking.ToString()));
            }
            set
            {
                Preferences.Set(nameof(WorkoutType), value.ToString());
            }
        }

        public string Token
        {
            get
            {
                return Preferences.Get(nameof(Token), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(Token), value);
            }
        }

        public string MapType
        {
            get
            {
                // MapType is a free string defaulting to "Street"; nothing here checks it against
                // a set of allowed values.
                return Preferences.Get(nameof(MapType), "Street");
            }
            set
            {
                Preferences.Set(nameof(MapType), value);
            }
        }

        public bool SoundNotification
        {
            get
            {
                return Preferences.Get(nameof(SoundNotification), false);
            }

            set
            {
                Preferences.Set(nameof(SoundNotification), value);
            }
        }        
        
        public bool VoiceNotification
        {
            get
            {
                // VoiceNotification, MapAutoZoom and UnitsInMetric default to true, unlike the
                // other flags here, which read as false until set.
                return Preferences.Get(nameof(VoiceNotification), true);
            }

            set
            {
                Preferences.Set(nameof(VoiceNotification), value);
            }
        }        

        public bool MapAutoZoom
        {
            get
            {
                return Preferences.Get(nameof(MapAutoZoom), true);
            }

            set
            {
                Preferences.Set(nameof(MapAutoZoom), value);
            }
        }

        public bool IsAdFree
        {
            get
            {
                return Preferences.Get(nameof(IsAdFree), false);
            }
            set
            {
                Preferences.Set(nameof(IsAdFree), value);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return Preferences.Get(nameof(IsExpanded), false);
            }
            set
            {
                Preferences.Set(nameof(IsExpanded), value);
            }
        }

        public bool UnitsInMetric
        {
            get
            {
                return Preferences.Get(nameof(UnitsInMetric), true);
            }
            set
            {
                Preferences.Set(nameof(UnitsInMetric), value);
            }
        }

        public string PushId
        {
            get
            {
                return Preferences.Get(nameof(PushId), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(PushId), value);
            }
        }

        public int RunCount
        {
            get
            {
                return Preferences.Get(nameof(RunCount), 0);
            }
            set
            {
                Preferences.Set(nameof(RunCount), value);
            }
        }


        public bool IsRated
        {
            get
            {
                return Preferences.Get(nameof(IsRated), false);
            }
            set
            {
                Preferences.Set(nameof(IsRated), value);
            }
        }

        public void RefreshSettings()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged?.Invoke(null, null);
            }
        }

        public void SerializeWorkout(Workout workout)
        {
            // The key "CurrentWorkout" is a literal rather than a property name and must match the
            // one read by the Workout getter; each call replaces the previously saved workout.
            Preferences.Set("CurrentWorkout", JsonConvert.SerializeObject(workout));
        }

        public Workout Workout
        {
            get
            {
                // Any exception during deserialization is swallowed and a new Workout is returned,
                // so callers still get an object when the stored text cannot be parsed.
                try
                {                    
                    return JsonConvert.DeserializeObject<Workout>(Preferences.Get("CurrentWorkout", string.Empty));
                }
                catch
                {
                    return new Workout();
                }
            }
        }
    }
}
