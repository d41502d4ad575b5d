/*
 * Converts equatorial coordinates into altitude and azimuth for an observer. ConvertCoordinates
 * gets local sidereal time from LocalSiderealTime, which builds on SiderealTime and JulianDate. It
 * then rotates the direction vector by hour angle and latitude. Rev keeps degree results within
 * one turn.
 */
using System;
using System.Windows.Forms;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm : Form
    {
        #region Private Methods

        /// <summary>
        /// Adds π when x is negative and 2π when only y is negative, so y=-1, x=1 gives -π/4+2π =
        /// 7π/4.
        /// </summary>
        private double ATan2(double y, double x)
        {
            var angle = Math.Atan(y / x);
            if (x < 0.0)
                angle += Math.PI;
            if (y < 0.0 & x > 0.0)
                angle += 2 * Math.PI;
            return angle;
        }

        public double ATan2d(double y, double x)
        {
            // For negative x the plain arctangent lies in the opposite half-plane, so 180 is
            // subtracted.
            if (x < 0.0)
                return DEGS * Math.Atan(y / x) - 180.0;
            return DEGS * Math.Atan(y / x);
        }

        private void ConvertCoordinates(DateTime time, double latitude, double longitude, double ra, double dec,
            ref double altitude, ref double azimuth)
        {
            var siderealTime = LocalSiderealTime(time, longitude);
            // The hour angle is sidereal time minus ra, both in hours, times 15 for degrees; dec
            // goes straight into Math.Cos, so it is taken in radians while latitude is in degrees.
            var equatorialX = Math.Cos(15.0 * (siderealTime - ra) * RADS) * Math.Cos(dec);
            var y = Math.Sin(15.0 * (siderealTime - ra) * RADS) * Math.Cos(dec);
            var equatorialZ = Math.Sin(dec);
            var x = equatorialX * Math.Sin(latitude * RADS) - equatorialZ * Math.Cos(latitude * RADS);
            double z = (equatorialX * Math.Cos(latitude * RADS)) + (equatorialZ * Math.Sin(latitude * RADS));
            // Adding 180 and wrapping with Rev yields azimuth in [0, 360).
            azimuth = Rev(ATan2d(y, x) + 180.0);
            altitude = ATan2d(z, Math.Sqrt(x * x + y * y));
        }

        private double LocalSiderealTime(DateTime time, double longitude)
        {
            var midnightSiderealTime = SiderealTime(time);
            var hour = time.Hour;
            var minute = time.Minute;
            var second = time.Second;
            // Clock hours are scaled by the sidereal rate, so 23h at midnight plus 2h at longitude
            // 0 gives 25.0055, wrapped below to 1.0055.
            var localSiderealTime = midnightSiderealTime + (1.00273790935 * (hour + (((minute + (second / 60.0)) / 60.0))));
            for (localSiderealTime += longitude / 15.0; localSiderealTime < 0.0; localSiderealTime += 24.0)
            {
            }
            for (; localSiderealTime > 24.0; localSiderealTime -= 24.0)
            {
            }
            return localSiderealTime;
        }

        public double SiderealTime(DateTime time)
        {
            // Julian centuries since JD 2451545.0; the polynomial is in degrees, so Rev wraps it
            // and dividing by 15 gives hours.
            var centuries = (JulianDate(time) - 2451545.0) / 36525.0;
            return Rev(100.46061837 + (centuries * (36000.770053608 + (centuries * (0.000387933 - (centuries / 38710000.0)))))) / 15.0;
        }

        private double Rev(double angle)
        {
            // Wraps degrees into [0, 360), so -30 becomes 330.
            return angle - (Math.Floor(angle / 360.0) * 360.0);
        }

        private double AdjustRange(double angle)
        {
            // Wraps an angle in radians into [0, 2π), negatives too.
            return angle - (Math.Floor(angle / (2 * Math.PI)) * 2 * Math.PI);
        }

        private double JulianDate(DateTime time)
        {
            var month = time.Month;
            var year = time.Year;
            // January and February count as months 13 and 14 of the previous year.
            if (month < 3)
            {
                month += 12;
                --year;
            }
            var century = Math.Floor(year / 100.0);
            var centuryCorrection = (2.0 - century) + Math.Floor(century / 4.0);
            // Only the date is used, so 2000-01-01 gives 2451544.5, its midnight.
            return (Math.Floor(365.25 * (year + 4716)) + Math.Floor(30.6001 * (month + 1)) + time.Day + centuryCorrection) - 1524.5;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only when disposing is true.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
