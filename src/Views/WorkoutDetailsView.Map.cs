using System.Collections.Generic;
using System.Linq;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using TrackerApp.Helper;
using TrackerApp.Models;
using TrackerApp.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;
using Position = Xamarin.Forms.Maps.Position;

namespace TrackerApp.Views
{
	public partial class WorkoutDetailsView : ContentPage
	{
		/// <summary>
		/// Only adds a route when the workout has stored points; with none, the map is left
		/// untouched and no region is set.
		/// </summary>
		private void DrawMap(Workout workout)
		{
			const int zoom = 200;

			using var connection = ConnectionHelper.NewSqLiteConnection();
			var points = connection.GetPointsForWorkout(workout.Id);

			if (points.Any())
			{
				//construct a route
				var route = new List<Position>();
				foreach (var p in points)
				{
					route.Add(new Position(p.Latitude, p.Longitude));
				}

				//draw the route
				var polyLine = new Polyline()
				{
					StrokeColor = UserSettings.Theme.BuildForeColor,
					StrokeWidth = 6f
				};
				// This overrides the theme colour set in the initializer, so the line is always
				// drawn in DodgerBlue.
				polyLine.StrokeColor =
					System.Drawing.Color.FromArgb(0xFF, Color.DodgerBlue.R, Color.DodgerBlue.G,
						Color.DodgerBlue.B);

				foreach (var p in route)
				{
					polyLine.Geopath.Add(p);
				}

				//add the route to the map
				map.MapElements.Add(polyLine);

				//determine and set the zoom
				var first = points[0];
				// The centre uses only the first and last points, so a loop that ends where it
				// started is centred on that spot, not on the whole path.
				var last = points[points.Count - 1];

				//calculate the center of the route based on the first and last point
				var center = new Position(
					(first.Latitude + last.Latitude) / 2
					, (first.Longitude + last.Longitude) / 2);

				// Radius is the workout distance times 200; a zero distance gives a zero radius.
				map.MoveToRegion(
					MapSpan.FromCenterAndRadius(center,
						new Distance(workout.Distance * zoom)));
			}
		}
	}
}
