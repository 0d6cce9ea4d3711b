/*
 * Declares the UploadStatus handler type and a workout contract built from points, with read-only
 * statistics alongside settable start, stop and type.
 */
using System;
using System.Collections.Generic;
using TrackerApp.Core;
using TrackerApp.Models;
using TrackerApp.ViewModels;

namespace TrackerApp.Interfaces
{
    /// <summary>
    /// Handler type for IWorkoutService.UploadStatusChanged; e carries the upload outcome.
    /// </summary>
    public delegate void UploadStatus(object sender, UploadResultType e);
    public interface IWorkoutViewModel
    {
        IList<PointViewModel> Points { get; }
        double Distance { get; }
        double AverageSpeed { get; }
        double Calories { get; }
        TimeSpan Duration { get; }
        DateTime Started { get; set; }
        DateTime Stopped { get; set; }
        double Climbed { get; }
        double Descended { get; }
        double MaximumSpeed { get; }
        double MaxElevation { get; }
        double MinElevation { get; }
        double Elevation { get; }
        double Speed { get; }
        WorkoutType Type { get; set; }

        void AddPoint(PointViewModel point);
        void Reset();
        void Recalculate();

        /// <summary>
        /// Returns the workout serialized in GPX format as raw bytes.
        /// </summary>
        byte[] GetGPXData();
    }
}
