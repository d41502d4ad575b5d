using System.Collections.Generic;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// One satellite the device reports in view, as drawn on the sky plot.
    /// </summary>
    public class GnssSatellite
    {
        /// <summary>
        /// Constellations the device reports. The names are shown as text in the plot labels.
        /// </summary>
        public enum GnssTypes { GPS, GLONASS, Galileo, SBAS, Iridium }

        public GnssSatellite(GnssTypes gnssType, int svid, int elevation, int azimuth, int snr)
        {
            GnssType = gnssType;
            SVID = svid;
            Elevation = elevation;
            Azimuth = azimuth;
            SNR = snr;
        }

        public GnssTypes GnssType { get; }
        public int SVID { get; }
        /// <summary>
        /// Degrees above the horizon.
        /// </summary>
        public int Elevation { get; }
        /// <summary>
        /// Degrees from north, clockwise.
        /// </summary>
        public int Azimuth { get; }
        /// <summary>
        /// Signal to noise ratio in dB-Hz.
        /// </summary>
        public int SNR { get; }
    }

    public class GpsSatelliteList : List<GnssSatellite> { }

    public class GlonassSatelliteList : List<GnssSatellite> { }

    public class GalileoSatelliteList : List<GnssSatellite> { }

    public class SbasSatelliteList : List<GnssSatellite> { }

    public class IridiumSatelliteList : List<GnssSatellite> { }
}
