/*
 * Loads the account's uploaded workouts once when constructed, wraps each in a selectable
 * UploadedWorkoutInfo sorted newest first, and exposes a search-filtered view with a count. The
 * filtered list is a lazy cache: FilterWorkouts clears it and raises change notices, and the next
 * read of FilteredOnlineTracks rebuilds it from onlineTracks and the search text. Edit mode lets
 * tracks be selected, select-all marks the visible ones, and delete removes selected tracks
 * through the service, keeping any it does not confirm. IsInitializing serves as the busy flag for
 * both loading and deleting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TrackerApp.Interfaces;
using TrackerApp.Models;
using Xamarin.Forms;

namespace TrackerApp.ViewModels
{
    public class UploadedWorkoutsViewModel : BaseViewModel
    {
        private string editImage;
        /// <summary>
        /// Read through ShowEditMode, whose setter also raises the change notice and swaps the edit
        /// icon; writing this field directly does neither.
        /// </summary>
        public bool showEditMode;
        private string search;
        private Command editCommad;
        private Command selectAllCommand;
        private Command deleteCommand;
        /// <summary>
        /// Stays null until a load returns a non-null result; every command checks for null before
        /// using it.
        /// </summary>
        private List<UploadedWorkoutInfo> onlineTracks;
        /// <summary>
        /// Cache of the search result; null means it must be rebuilt on the next read.
        /// </summary>
        private List<UploadedWorkoutInfo> filteredOnlineTracks;
        private readonly IOnlineTracksService tracksService;

        public UploadedWorkoutsViewModel(IOnlineTracksService tracksService)
        {
            this.tracksService = tracksService;
            this.IsInitializing = true;

            // The continuation runs off the UI thread, so list updates and alerts are posted to
            // the main thread.
            this.tracksService.GetWorkouts(null).ContinueWith(result =>
            {
                try
                {
                    // Reading Result rethrows a fault from GetWorkouts here; it is shown as an
                    // error, and finally still ends initialization.
                    if (result.Result == null)
                    {
                        // A null result leaves onlineTracks null, so the list stays null and the
                        // count reads "0 workouts"; finally still ends initialization.
                        return;
                    }

                    this.onlineTracks = result.Result.Select(tr => new UploadedWorkoutInfo(tr)).OrderByDescending(tr => tr.LocalDate).ToList();
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            // The list and its count are announced; the getter builds the list
                            // from the loaded tracks and the current search text.
                            this.FilterWorkouts();
                        });
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() => Core.Container.Resolve<IDialogMessage>().DisplayAlert("Error", "Something went wrong, please try again.", false));
                }
                finally
                {
                    this.IsInitializing = false;
                }
            });

            // These steps run right after the load is scheduled and may finish before or after it;
            // they touch only edit state, so the order does not matter.
            this.editImage = "fas-edit";
            this.ShowEditMode = false;
        }

        public string Search
        {
            get
            {
                return this.search;
            }

            set
            {
                // Setting the same text again does not refilter.
                if (this.search == value)
                {
                    return;
                }

                this.search = value;
                this.OnPropertyChanged(nameof(this.Search));
                this.FilterWorkouts();
            }
        }

        public List<UploadedWorkoutInfo> FilteredOnlineTracks
        {
            get
            {
                if (this.filteredOnlineTracks == null)
                {
                    // With no search text the cache is the very list instance held in
                    // onlineTracks.
                    if (string.IsNullOrEmpty(this.search) || this.onlineTracks == null)
                    {
                        this.filteredOnlineTracks = this.onlineTracks;
                    }
                    else
                    {
                        // Matching is a case-insensitive substring test: "RUN" matches a
                        // SearchText of "Morning run" because both sides are lowercased. Tracks
                        // with null SearchText never match.
                        this.filteredOnlineTracks = this.onlineTracks.Where(p => p.SearchText != null && p.SearchText.ToLowerInvariant().Contains(this.search.ToLowerInvariant())).OrderByDescending(p => p.LocalDate).ToList();
                    }
                }

                return this.filteredOnlineTracks;
            }
        }

        public string EditImage
        {
            get
            {
                return this.editImage;
            }

            set
            {
                this.editImage = value;
                this.OnPropertyChanged(nameof(this.EditImage));
            }
        }

        public bool ShowEditMode
        {
            get
            {
                return this.showEditMode;
            }

            set
            {
                this.showEditMode = value;
                this.OnPropertyChanged(nameof(this.ShowEditMode));
                // The icon follows the mode: the check-square glyph while editing, the edit glyph
                // otherwise.
                this.EditImage = this.showEditMode ? "fas-check-square" : "fas-edit";
            }
        }

        public Command EditCommad
        {
            get
            {
                if (this.editCommad == null)
                {
                    this.editCommad = new Command(() =>
                    {
                        this.ShowEditMode = !this.ShowEditMode;
                        // Leaving edit mode clears selection on every loaded track, including
                        // tracks the search hides, so a later delete starts from no selection.
                        if (!this.ShowEditMode && this.onlineTracks != null)
                        {                            
                            foreach (var track in this.onlineTracks)
                            {
                                track.IsSelected = false;
                            }
                        }
                    });
                }

                return this.editCommad;
            }
        }

        public Command SelectAllCommand
        {
            get
            {
                if (this.selectAllCommand == null)
                {
                    // Only the tracks the search shows are selected.
                    this.selectAllCommand = new Command(() =>
                    {
                        if (this.FilteredOnlineTracks == null)
                        {
                            return;
                        }

                        foreach (var track in this.FilteredOnlineTracks)
                        {
                            track.IsSelected = true;
                        }
                    });
                }

                return this.selectAllCommand;
            }
        }

        public Command DeleteCommand
        {
            get
            {
                if (this.deleteCommand == null)
                {
                    this.deleteCommand = new Command(async () =>
                    {
                        if (this.onlineTracks == null)
                        {
                            return;
                        }

                        // Set before the first delete and cleared in finally even if a service
                        // call throws.
                        this.IsInitializing = true;
                        var deleted = new List<UploadedWorkoutInfo>();
                        try
                        {
                            // A track leaves the list only when the account deleted it.
                            foreach (var track in this.onlineTracks.Where(tr => tr.IsSelected).ToList())
                            {
                                // Deletes run one at a time. Selected tracks hidden by the search
                                // are deleted too, since the loop walks onlineTracks. A false
                                // result keeps the track. If a call throws, the list update below
                                // is skipped, so tracks already deleted still appear.
                                if (await this.tracksService.DeleteWorkout(track.Track.Id))
                                {
                                    deleted.Add(track);
                                }
                            }
                        }
                        finally
                        {
                            this.IsInitializing = false;
                        }

                        // A new list, so the page sees a new source even when no search is set
                        // (the filtered list is then the same instance as onlineTracks).
                        this.onlineTracks = this.onlineTracks.Except(deleted).ToList();
                        this.FilterWorkouts();
                    });
                }

                return this.deleteCommand;
            }
        }

        public string WorkoutsCount
        {
            get
            {
                // Reads the cache without rebuilding it, so the count is current only after
                // FilteredOnlineTracks has been read since the last FilterWorkouts; FilterWorkouts
                // announces the list before the count.
                if (this.filteredOnlineTracks != null)
                {
                    return $"{this.filteredOnlineTracks.Count} workouts";
                }

                return "0 workouts";
            }
        }

        public void FilterWorkouts()
        {
            // Clearing the cache is what makes the next getter read apply the current tracks and
            // search text.
            this.filteredOnlineTracks = null;
            this.OnPropertyChanged(nameof(this.FilteredOnlineTracks));
            this.OnPropertyChanged(nameof(this.WorkoutsCount));
        }
    }

    public class UploadedWorkoutInfo : BaseViewModel
    {
        private bool isSelected;

        public UploadedWorkoutInfo(TrackViewModel track)
        {

            this.Track = track;
            // Parsing uses the current culture; a string it cannot parse throws, which during the
            // constructor's load ends in the error alert.
            this.LocalDate = DateTime.Parse(track.UtcDate);
            // The date text is formatted in the current culture, so a search can match it as well
            // as the description; a null description adds nothing before the space.
            this.SearchText = string.Format("{0} {1}", track.Description, this.LocalDate);
        }

        public string SearchText { get; set; }

        public TrackViewModel Track { get; private set; }

        public DateTime LocalDate { get; private set; }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                // An unchanged value raises no notice.
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));
            }
        }
    }
}
