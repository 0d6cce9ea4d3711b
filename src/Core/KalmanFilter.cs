using System;

namespace TrackerApp.Core
{
    /// <summary>
    /// One-state smoother for GPS fixes. The first fix is taken as it is; after that the variance
    /// grows with the elapsed time times the process noise squared, and each new fix pulls the
    /// estimate by a gain that weighs the variance against the fix's accuracy squared.
    /// </summary>
    public class KalmanFilter
    {
        /// <summary>
        /// Accuracies below one metre are taken as one metre.
        /// </summary>
        const float MinAccuracy = 1;

        /// <summary>
        /// Fixes rejected in a row by the caller; GpsService starts a new filter after four.
        /// </summary>
        public int consecutiveRejectCount;

        float q;
        double timestampMs;
        double lat;
        double lng;
        /// <summary>
        /// Negative until the first fix arrives.
        /// </summary>
        double variance = -1;

        /// <param name="qMetresPerSecond">Process noise: how fast the true position may drift.</param>
        public KalmanFilter(float qMetresPerSecond)
        {
            this.q = qMetresPerSecond;
        }

        public double GetLat()
        {
            return lat;
        }

        public double GetLng()
        {
            return lng;
        }

        /// <summary>
        /// Feeds one fix; q replaces the process noise from this fix on.
        /// </summary>
        public void Process(double latMeasurement, double lngMeasurement, float accuracy, double timestampMs, float q)
        {
            this.q = q;
            if (accuracy < MinAccuracy)
            {
                accuracy = MinAccuracy;
            }

            if (variance < 0)
            {
                this.timestampMs = timestampMs;
                lat = latMeasurement;
                lng = lngMeasurement;
                variance = accuracy * accuracy;
                return;
            }

            var elapsedMs = timestampMs - this.timestampMs;
            if (elapsedMs > 0)
            {
                variance += elapsedMs * this.q * this.q / 1000;
                this.timestampMs = timestampMs;
            }

            var gain = variance / (variance + accuracy * accuracy);
            lat += gain * (latMeasurement - lat);
            lng += gain * (lngMeasurement - lng);
            variance = (1 - gain) * variance;
        }
    }
}
