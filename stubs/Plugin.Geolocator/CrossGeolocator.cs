// Stand-in for the Plugin.Geolocator package: the GPS device, reading its fixes from the file named by TRACKER_GPS_TRACK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    /// <summary>
    /// The device's GPS; a test can hand each app a fresh one.
    /// </summary>
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; } = new GeolocatorImplementation();
    }

    /// <summary>
    /// Gives out, while listening, one fix every TRACKER_GPS_INTERVAL_MS milliseconds (default 1000) from the file
    /// named by TRACKER_GPS_TRACK (lines of <c>latitude,longitude,altitude,speed_m_per_s,accuracy_m</c>), each stamped
    /// with the time it is given out. A fix closer than the minimum distance to the last one given out is skipped, as a
    /// phone gives none until it has moved that far; the first fix after listening starts is always given. Listening
    /// again carries on where it stopped; after the last line it gives no more.
    /// </summary>
    public class GeolocatorImplementation : IGeolocator
    {
        readonly object sync = new object();
        string trackPath;
        List<double[]> fixes = new List<double[]>();
        int next;
        int interval;
        Timer timer;
        int generation;
        double minimumDistance;
        Position last;

        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// This device does not fail, so handlers are not kept.
        /// </summary>
        public event EventHandler<PositionErrorEventArgs> PositionError
        {
            add { }
            remove { }
        }

        public bool IsGeolocationEnabled => true;

        public bool IsGeolocationAvailable => true;

        public double DesiredAccuracy { get; set; } = 100;

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            lock (this.sync)
            {
                var path = Environment.GetEnvironmentVariable("TRACKER_GPS_TRACK");
                if (path != this.trackPath)
                {
                    this.trackPath = path;
                    this.fixes = string.IsNullOrEmpty(path)
                        ? new List<double[]>()
                        : File.ReadAllLines(path)
                            .Where(line => line.Trim().Length > 0)
                            .Select(line => line.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray())
                            .ToList();
                    this.next = 0;
                }

                this.minimumDistance = minimumDistance;
                this.last = null;
                this.interval = int.TryParse(Environment.GetEnvironmentVariable("TRACKER_GPS_INTERVAL_MS"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var ms) ? ms : 1000;
                this.timer?.Dispose();
                this.generation++;
                this.timer = new Timer(this.Tick, this.generation, this.interval, Timeout.Infinite);
            }

            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (this.sync)
            {
                this.timer?.Dispose();
                this.timer = null;
                this.generation++;
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Gives out the next fix unless it is skipped, then sets the timer for the one after, so fixes never overlap.
        /// </summary>
        void Tick(object state)
        {
            Position position;
            lock (this.sync)
            {
                if ((int)state != this.generation || this.next >= this.fixes.Count)
                {
                    return;
                }

                var fix = this.fixes[this.next++];
                position = new Position(fix[0], fix[1])
                {
                    Altitude = fix[2],
                    Speed = fix[3],
                    Accuracy = fix[4],
                    Timestamp = DateTimeOffset.Now
                };
                if (this.last != null && this.last.CalculateDistance(position) * 1000 < this.minimumDistance)
                {
                    position = null;
                }
                else
                {
                    this.last = position;
                }
            }

            if (position != null)
            {
                this.PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }

            lock (this.sync)
            {
                if ((int)state == this.generation && this.next < this.fixes.Count)
                {
                    this.timer.Change(this.interval, Timeout.Infinite);
                }
            }
        }
    }
}
