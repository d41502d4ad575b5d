using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WELLANO.Ephemeris
{
    public class GpsEphemeris : TwoLineElementEphemeris
    {
        public GpsEphemeris() : base("gps.tle") { }
    }

    public class GlonassEphemeris : TwoLineElementEphemeris
    {
        public GlonassEphemeris() : base("glonass.tle") { }
    }

    public class GalileoEphemeris : TwoLineElementEphemeris
    {
        public GalileoEphemeris() : base("galileo.tle") { }
    }

    public class SbasEphemeris : TwoLineElementEphemeris
    {
        public SbasEphemeris() : base("sbas.tle") { }
    }

    public class IridiumEphemeris : TwoLineElementEphemeris
    {
        public IridiumEphemeris() : base("iridium.tle") { }
    }

    /// <summary>
    /// Predicts where satellites stand in the sky from the two-line element sets of one
    /// constellation, read once from a file in the "tle" folder beside the program. Each set is a
    /// name line ending with the satellite id the sky plot asks for, then the two element lines.
    /// The shipped sets are illustrative, not real orbits: they only place each constellation in
    /// its usual kind of orbit. Each set is moved from its epoch to the asked time by two-body
    /// Kepler motion (no drag, no Earth flattening), and the observer stands on a spherical Earth.
    /// </summary>
    public abstract class TwoLineElementEphemeris
    {
        private const double EarthRadiusKm = 6378.137;
        private const double EarthGravityKm3PerS2 = 398600.4418;
        private const double RADS = Math.PI / 180;

        private class ElementSet
        {
            public DateTime Epoch;
            public double Inclination, AscendingNode, Eccentricity, PerigeeArgument, MeanAnomaly;
            /// <summary>
            /// Radians per second.
            /// </summary>
            public double MeanMotion;
        }

        private readonly Dictionary<int, ElementSet> _elementSets = new Dictionary<int, ElementSet>();

        protected TwoLineElementEphemeris(string fileName)
        {
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tle", fileName)).Where(x => x.Trim().Length > 0).ToArray();
            for (int i = 0; i + 2 < lines.Length; i += 3)
            {
                string line1 = lines[i + 1];
                string line2 = lines[i + 2];
                int year = int.Parse(line1.Substring(18, 2), CultureInfo.InvariantCulture);
                // Two-digit epoch years 57 to 99 are 1957 to 1999, as in every TLE.
                var epoch = new DateTime(year < 57 ? 2000 + year : 1900 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                _elementSets[int.Parse(lines[i].Trim().Split(' ').Last(), CultureInfo.InvariantCulture)] = new ElementSet
                {
                    Epoch = epoch.AddDays(Field(line1, 20, 12) - 1),
                    Inclination = Field(line2, 8, 8) * RADS,
                    AscendingNode = Field(line2, 17, 8) * RADS,
                    // The eccentricity field has an implied leading decimal point.
                    Eccentricity = Field(line2, 26, 7) / 1e7,
                    PerigeeArgument = Field(line2, 34, 8) * RADS,
                    MeanAnomaly = Field(line2, 43, 8) * RADS,
                    MeanMotion = Field(line2, 52, 11) * 2 * Math.PI / 86400,
                };
            }
        }

        private static double Field(string line, int start, int length)
        {
            return double.Parse(line.Substring(start, length), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives the azimuth (degrees from north, clockwise) and elevation (degrees) of satellite
        /// svid seen now from the given place. False when there is no element set for that id.
        /// </summary>
        public bool GetCoordinates(double lat, double lon, int svid, ref double azimuth, ref double elevation)
        {
            return GetCoordinates(lat, lon, svid, DateTime.UtcNow, ref azimuth, ref elevation);
        }

        internal bool GetCoordinates(double lat, double lon, int svid, DateTime utc, ref double azimuth, ref double elevation)
        {
            ElementSet set;
            if (!_elementSets.TryGetValue(svid, out set))
            {
                return false;
            }

            // Kepler's equation M = E - e sin E, solved for the eccentric anomaly by Newton steps.
            double semiMajorAxis = Math.Pow(EarthGravityKm3PerS2 / (set.MeanMotion * set.MeanMotion), 1d / 3);
            double meanAnomaly = set.MeanAnomaly + set.MeanMotion * (utc - set.Epoch).TotalSeconds;
            double e = set.Eccentricity;
            double eccentricAnomaly = meanAnomaly;
            for (int i = 0; i < 10; i++)
            {
                eccentricAnomaly -= (eccentricAnomaly - e * Math.Sin(eccentricAnomaly) - meanAnomaly) / (1 - e * Math.Cos(eccentricAnomaly));
            }
            // Position in the orbit plane, x towards perigee.
            double px = semiMajorAxis * (Math.Cos(eccentricAnomaly) - e);
            double py = semiMajorAxis * Math.Sqrt(1 - e * e) * Math.Sin(eccentricAnomaly);

            // Turned by perigee argument, inclination and ascending node into the equatorial frame.
            double cosNode = Math.Cos(set.AscendingNode), sinNode = Math.Sin(set.AscendingNode);
            double cosPerigee = Math.Cos(set.PerigeeArgument), sinPerigee = Math.Sin(set.PerigeeArgument);
            double cosInclination = Math.Cos(set.Inclination), sinInclination = Math.Sin(set.Inclination);
            double x = (cosNode * cosPerigee - sinNode * sinPerigee * cosInclination) * px + (-cosNode * sinPerigee - sinNode * cosPerigee * cosInclination) * py;
            double y = (sinNode * cosPerigee + cosNode * sinPerigee * cosInclination) * px + (-sinNode * sinPerigee + cosNode * cosPerigee * cosInclination) * py;
            double z = sinPerigee * sinInclination * px + cosPerigee * sinInclination * py;

            // The Earth has turned by the Greenwich mean sidereal angle since the equinox direction.
            double daysSinceJ2000 = (utc - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays;
            double sidereal = (280.46061837 + 360.98564736629 * daysSinceJ2000) * RADS;
            double earthX = x * Math.Cos(sidereal) + y * Math.Sin(sidereal);
            double earthY = -x * Math.Sin(sidereal) + y * Math.Cos(sidereal);

            // Line of sight from the observer, split into east, north and up.
            double phi = lat * RADS, lambda = lon * RADS;
            double dx = earthX - EarthRadiusKm * Math.Cos(phi) * Math.Cos(lambda);
            double dy = earthY - EarthRadiusKm * Math.Cos(phi) * Math.Sin(lambda);
            double dz = z - EarthRadiusKm * Math.Sin(phi);
            double east = -Math.Sin(lambda) * dx + Math.Cos(lambda) * dy;
            double north = -Math.Sin(phi) * Math.Cos(lambda) * dx - Math.Sin(phi) * Math.Sin(lambda) * dy + Math.Cos(phi) * dz;
            double up = Math.Cos(phi) * Math.Cos(lambda) * dx + Math.Cos(phi) * Math.Sin(lambda) * dy + Math.Sin(phi) * dz;

            elevation = Math.Atan2(up, Math.Sqrt(east * east + north * north)) / RADS;
            azimuth = (Math.Atan2(east, north) / RADS + 360) % 360;
            return true;
        }
    }
}
