using System;
using WELLANO.GSatMicroLibrary;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// The device as last reported by its traces: position, fix and the satellites it sees.
    /// </summary>
    public class GSatMicro
    {
        public double Latitude;
        public double Longitude;
        public double AltitudeMeters;
        public double HeadingDegrees;
        public double SpeedKnots;
        public DateTime Date;
        public bool FixValid;

        public GpsSatelliteList gpsSatelliteList = new GpsSatelliteList();
        public GlonassSatelliteList glonassSatelliteList = new GlonassSatelliteList();
        public GalileoSatelliteList galileoSatelliteList = new GalileoSatelliteList();
        public SbasSatelliteList sbasSatelliteList = new SbasSatelliteList();
        public IridiumSatelliteList iridiumSatelliteList = new IridiumSatelliteList();

        /// <summary>
        /// Splits an LED mask into the five light states: bit 0 GPS, 1 Message, 2 Power,
        /// 3 Satellite, 4 Alarm. Higher bits are ignored.
        /// </summary>
        public static GSatMicroLEDStates GetLEDStatesFromBitMask(int mask)
        {
            return new GSatMicroLEDStates
            {
                GPS = (mask & 1) != 0,
                Message = (mask & 2) != 0,
                Power = (mask & 4) != 0,
                Satellite = (mask & 8) != 0,
                Alarm = (mask & 16) != 0
            };
        }

        /// <summary>
        /// Builds the LED mask from the five light states, in the bit order above.
        /// </summary>
        public static int GetLEDBitMaskFromStates(GSatMicroLEDStates states)
        {
            return (states.GPS ? 1 : 0) | (states.Message ? 2 : 0) | (states.Power ? 4 : 0)
                 | (states.Satellite ? 8 : 0) | (states.Alarm ? 16 : 0);
        }
    }
}
