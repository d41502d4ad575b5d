/*
 * Draws satellite icons with signal-strength bars and shadowed labels, keeps the globe and
 * day/night imagery for the live and simulated views current, and runs the parameter panel's
 * tooltips and its select-all, select-none and default buttons. A position update from _micro is
 * moved onto the UI thread, stored in the fix properties and in the saved latitude/longitude, and
 * then MapUpdate starts a background thread. That thread holds _mapUpdateLock while it renders a
 * globe through TextureMap.SphereMap, computes sun and moon positions, and projects a day/night
 * overlay, and it then asks for a repaint. The simulated view follows the same path with its own
 * fields, lock and bitmaps. The parameter handlers find editors by the "Param{n}CheckBox",
 * "Param{n}Label" and "Param{n}Image" names and use the same n to index the static GSatMicroCmds*
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using JCS;
using PresentationControls;

namespace WELLANO.GSatMicroToolkit
 {
   public partial class GSatMicroToolkitMainForm : Form
   {
     /// <summary>
     /// A non-negative snr draws the active GLONASS icon plus one of five bar images, and a
     /// negative snr draws only the inactive icon. The bands are 6.75 wide above 25: snr 40 falls
     /// in 38.5–45.25 and picks bar 3, and snr 25 still picks bar 0. The bar is drawn before the
     /// icon, so the icon covers it where they overlap.
     /// </summary>
     private void DrawLSatellite(Graphics graphics, Point location, string label, double snr)
     {
       Image satelliteImage;
       Font inactiveSatelliteFont = this._inactiveSatelliteFont;
       if (snr >= 0.0)
       {
         satelliteImage = this._glonassSatActiveImage;
         Image image;
         if (snr <= 25.0)
           image = this._signalBar0Image;
         else if (snr < 31.75)
           image = this._signalBar1Image;
         else if (snr < 38.5)
           image = this._signalBar2Image;
         else if (snr < 45.25)
           image = this._signalBar3Image;
         else
           image = this._signalBar4Image;
         this.DrawImage(graphics, image, new Point(location.X + 5, location.Y + 18));
       }
       else
         satelliteImage = this._glonassSatInactiveImage;
       this.DrawImage(graphics, satelliteImage, location);
       SizeF sizeF = graphics.MeasureString(label, inactiveSatelliteFont);
       // The label is centred on location.X and its bottom sits 14 px above location.Y. The width
       // is cast before the halving, so a width of 21.7 and a height of 12 give x = X − 10 and y =
       // Y − 26.
       this.DrawLabel(graphics, label, inactiveSatelliteFont, location.X - (int) sizeF.Width / 2, location.Y - 14 - (int) sizeF.Height);
     }

     /// <summary>
     /// Uses the same snr bands, bar offset and label placement as DrawLSatellite, with the Galileo
     /// icons.
     /// </summary>
     private void DrawUSatellite(Graphics graphics, Point location, string label, double snr)
     {
       Image satelliteImage;
       Font inactiveSatelliteFont = this._inactiveSatelliteFont;
       if (snr >= 0.0)
       {
         satelliteImage = this._galileoSatActiveImage;
         Image image;
         if (snr <= 25.0)
           image = this._signalBar0Image;
         else if (snr < 31.75)
           image = this._signalBar1Image;
         else if (snr < 38.5)
           image = this._signalBar2Image;
         else if (snr < 45.25)
           image = this._signalBar3Image;
         else
           image = this._signalBar4Image;
         this.DrawImage(graphics, image, new Point(location.X + 5, location.Y + 18));
       }
       else
         satelliteImage = this._galileoSatInactiveImage;
       this.DrawImage(graphics, satelliteImage, location);
       SizeF sizeF = graphics.MeasureString(label, inactiveSatelliteFont);
       this.DrawLabel(graphics, label, inactiveSatelliteFont, location.X - (int) sizeF.Width / 2, location.Y - 14 - (int) sizeF.Height);
     }

     /// <summary>
     /// Uses the same snr bands, bar offset and label placement as DrawLSatellite, with the SBAS
     /// icons.
     /// </summary>
     private void DrawSSatellite(Graphics graphics, Point location, string label, double snr)
     {
       Image satelliteImage;
       Font inactiveSatelliteFont = this._inactiveSatelliteFont;
       if (snr >= 0.0)
       {
         satelliteImage = this._sbasSatActiveImage;
         Image image;
         if (snr <= 25.0)
           image = this._signalBar0Image;
         else if (snr < 31.75)
           image = this._signalBar1Image;
         else if (snr < 38.5)
           image = this._signalBar2Image;
         else if (snr < 45.25)
           image = this._signalBar3Image;
         else
           image = this._signalBar4Image;
         this.DrawImage(graphics, image, new Point(location.X + 5, location.Y + 18));
       }
       else
         satelliteImage = this._sbasSatInactiveImage;
       this.DrawImage(graphics, satelliteImage, location);
       SizeF sizeF = graphics.MeasureString(label, inactiveSatelliteFont);
       this.DrawLabel(graphics, label, inactiveSatelliteFont, location.X - (int) sizeF.Width / 2, location.Y - 14 - (int) sizeF.Height);
     }

     /// <summary>
     /// Ignores snr, so it always draws the inactive Iridium icon with no signal bar, then the
     /// label in the same place as the other icons.
     /// </summary>
     private void DrawISatellite(Graphics graphics, Point location, string label, double snr)
     {
       Image inactiveSatelliteImage = this._iridiumSatInactiveImage;
       Font inactiveSatelliteFont = this._inactiveSatelliteFont;
       this.DrawImage(graphics, inactiveSatelliteImage, location);
       SizeF sizeF = graphics.MeasureString(label, inactiveSatelliteFont);
       this.DrawLabel(graphics, label, inactiveSatelliteFont, location.X - (int) sizeF.Width / 2, location.Y - 14 - (int) sizeF.Height);
     }

     /// <summary>
     /// Draws the text in black at (x, y) and then in white one pixel up and to the left. Drawing
     /// the white text second puts it on top, so the black copy shows as a shadow down and to the
     /// right. Both brushes are created and disposed on each call.
     /// </summary>
     private void DrawLabel(Graphics graphics, string labelText, Font labelFont, int x, int y)
     {
       SolidBrush shadowBrush = new SolidBrush(Color.Black);
       SolidBrush textBrush = new SolidBrush(Color.White);
       graphics.DrawString(labelText, labelFont, shadowBrush, x, y);
       graphics.DrawString(labelText, labelFont, textBrush, x - 1, y - 1);
       shadowBrush.Dispose();
       textBrush.Dispose();
     }

     /// <summary>
     /// Can be raised from a non-UI thread. In that case it posts itself back with BeginInvoke and
     /// returns without waiting. Without a valid fix it changes nothing, so the last position and
     /// map stay on screen. An ObjectDisposedException, for example after the form is gone, is
     /// swallowed.
     /// </summary>
     private void GSatMicroPositionUpdated()
     {
       try
       {
         if (this.InvokeRequired)
         {
           this.BeginInvoke(new MethodInvoker(this.GSatMicroPositionUpdated));
         }
         else
         {
           if (!this._micro.FixValid)
             return;
           UpdateAltitude(this._micro.AltitudeMeters);
           UpdateHeading(this._micro.HeadingDegrees);
           UpdateSpeed(this._micro.SpeedKnots / SpdMsToKnots);
           this.GpsDate = this._micro.Date;
           this.GSatMicroLatitude = this._micro.Latitude;
           this.GSatMicroLongitude = this._micro.Longitude;
           // The map threads read the saved coordinates, not _micro, so these must be written
           // before MapUpdate below.
           Properties.Settings.Default.Latitude = this._micro.Latitude;
           Properties.Settings.Default.Longitude = this._micro.Longitude;
           this.MapUpdate();
         }
       }
       catch (ObjectDisposedException)
       {
       }
     }

     /// <summary>
     /// Stores the offset between the system UTC clock and the GPS time rather than the time
     /// itself, so reads keep advancing with the local clock. For example, if the GPS time is set
     /// while the clock is 5 s ahead of it, a read 60 s later returns the GPS time plus 60 s.
     /// DateTime.MinValue means "unknown" and is kept as TimeSpan.MaxValue.
     /// </summary>
     private DateTime GpsDate
     {
       get
       {
         if (this._dateOffset == TimeSpan.MaxValue)
           return DateTime.MinValue;
         return System.DateTime.UtcNow.Subtract(this._dateOffset);
       }
       set
       {
         if (value == DateTime.MinValue)
           this._dateOffset = TimeSpan.MaxValue;
         else
           this._dateOffset = System.DateTime.UtcNow.Subtract(value);
       }
     }

     /// <summary>
     /// Stamps _dayNightUpdateTime and renders on a new background thread, so the UI does not wait
     /// and the thread does not keep the process alive. Each call starts another thread, and
     /// overlapping calls queue on _mapUpdateLock.
     /// </summary>
     public void MapUpdate()
     {
       this._dayNightUpdateTime = DateTime.Now;
       new Thread(new ThreadStart(this.MapUpdateThread))
       {
         Name = "MapUpdate",
         IsBackground = true
       }.Start();
     }

     /// <summary>
     /// Same as MapUpdate, but for the simulated view; its thread takes _simulatedMapUpdateLock
     /// instead.
     /// </summary>
     public void SimulatedMapUpdate()
     {
       this._dayNightUpdateTime = DateTime.Now;
       new Thread(new ThreadStart(this.SimulatedMapUpdateThread))
       {
         Name = "SimulatedMapUpdate",
         IsBackground = true
       }.Start();
     }

     /// <summary>
     /// Mirrors MapUpdateThread using the simulated world, night and output bitmaps and the
     /// simulated sun and moon fields.
     /// </summary>
     private void SimulatedMapUpdateThread()
     {
       try
       {
         // A saved position of exactly (0, 0) skips rendering, but the repaint request below is
         // still sent.
         if (Properties.Settings.Default.Latitude != 0.0 || Properties.Settings.Default.Longitude != 0.0)
         {
           lock (this._simulatedMapUpdateLock)
           {
             if (this._newSimulatedMapBitmap != null)
             {
               this._newSimulatedMapBitmap.Dispose();
               this._newSimulatedMapBitmap = null;
             }
             if (this._simulatedDayNightBitmap != null)
             {
               this._simulatedDayNightBitmap.Dispose();
               this._simulatedDayNightBitmap = null;
             }
             // The globe is a square whose side is the smaller dimension of the picture box, for
             // example 300 for a 400×300 box.
             int height = this.SimulatedSatsPictureBox.Height;
             if (this.SimulatedSatsPictureBox.Width < this.SimulatedSatsPictureBox.Height)
               height = this.SimulatedSatsPictureBox.Width;
             Bitmap globeBitmap = new Bitmap(height, height);
             Bitmap dayNightGlobeBitmap = new Bitmap(height, height);
             TextureMap.SphereMap(this._simulatedWorldBitmap, globeBitmap, 6378.14, Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, 30000.0);
             this._newSimulatedMapBitmap = globeBitmap;
             this.SunPosition(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, out this._simulatedSunAzimuth, out this._simulatedSunElevation);
             this._simulatedSunPositionValid = true;
             this.MoonPosition(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, ref this._simulatedMoonAzimuth, ref this._simulatedMoonElevation);
             this._simulatedMoonPositionValid = true;
             Bitmap dayNightBitmap = this.CreateSimulatedDayNightBitmap();
             TextureMap.SphereMap(dayNightBitmap, dayNightGlobeBitmap, 6378.14, Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, 30000.0);
             dayNightBitmap.Dispose();
             this._simulatedDayNightBitmap = dayNightGlobeBitmap;
           }
         }
         this.RequestSimulatedPicturesUpdate();
       }
       catch
       {
       }
     }

     /// <summary>
     /// Runs on a background thread. Any exception is swallowed, so a failed render can leave
     /// _newMapBitmap or _dayNightBitmap null after the old ones were disposed.
     /// </summary>
     private void MapUpdateThread()
     {
       try
       {
         if (Properties.Settings.Default.Latitude != 0.0 || Properties.Settings.Default.Longitude != 0.0)
         {
           lock (this._mapUpdateLock)
           {
             // The previous bitmaps are disposed and cleared inside the lock before the new ones
             // are built.
             if (this._newMapBitmap != null)
             {
               this._newMapBitmap.Dispose();
               this._newMapBitmap = null;
             }
             if (this._dayNightBitmap != null)
             {
               this._dayNightBitmap.Dispose();
               this._dayNightBitmap = null;
             }
             int height = this.GNSSSatsPictureBox.Height;
             if (this.GNSSSatsPictureBox.Width < this.GNSSSatsPictureBox.Height)
               height = this.GNSSSatsPictureBox.Width;
             Bitmap globeBitmap = new Bitmap(height, height);
             Bitmap dayNightGlobeBitmap = new Bitmap(height, height);
             // Renders the world texture as a globe centred on the saved position; 6378.14 is the
             // Earth's equatorial radius in kilometres.
             TextureMap.SphereMap(this._worldBitmap, globeBitmap, 6378.14, Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, 30000.0);
             this._newMapBitmap = globeBitmap;
             // The sun and moon results go straight into the shared fields, and the valid flags
             // are set only after each call returns.
             this.SunPosition(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, out this._sunAzimuth, out this._sunElevation);
             this._sunPositionValid = true;
             this.MoonPosition(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, ref this._moonAzimuth, ref this._moonElevation);
             this._moonPositionValid = true;
             // The flat 1024×512 overlay is projected onto the same globe view as the world map,
             // then disposed, because only the projected copy is kept.
             Bitmap dayNightBitmap = this.CreateDayNightBitmap();
             TextureMap.SphereMap(dayNightBitmap, dayNightGlobeBitmap, 6378.14, Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, 30000.0);
             dayNightBitmap.Dispose();
             this._dayNightBitmap = dayNightGlobeBitmap;
           }
         }
         this.RequestPicturesUpdate();
       }
       catch
       {
       }
     }

     /// <summary>
     /// Gives the sun's azimuth in whole degrees and its elevation in degrees for the current UTC
     /// time. The time of day is shifted by 4 minutes per degree of longitude: 10:30 UTC at
     /// longitude 15 gives 630 + 60 = 690 minutes.
     /// </summary>
     private void SunPosition(double latitude, double longitude, out int azimuth, out double elevation)
     {
       DateTime universalTime = DateTime.UtcNow;
       int year = universalTime.Year;
       int month = universalTime.Month;
       int day = universalTime.Day;
       double minutes = universalTime.Hour * 60.0 + universalTime.Minute + 4.0 * longitude;
       if (minutes < 0.0)
       {
         // A day counter that goes to 0, or one past the month's end, is only added into the day
         // count below, and no calendar check is made.
         --day;
         minutes += 1440.0;
       }
       else if (minutes > 1440.0)
       {
         ++day;
         minutes -= 1440.0;
       }
       // Counts months from March (March = 0, February = 11 of the previous year), so the
       // floor(30.6·m + 0.5) term gives each month's starting day and the leap day falls at the
       // end of the counted year.
       if (month > 2)
       {
         month -= 3;
       }
       else
       {
         --year;
         month += 9;
       }
       double latitudeRad = latitude * RADS;
       // The day count is offset from a fixed epoch and divided by 36525, the days in a Julian
       // century.
       double centuries = (minutes / 60.0 / 24.0 + day + Math.Floor(30.6 * month + 0.5) + Math.Floor(365.25 * (year - 1976)) - 8707.5) / 36525.0;
       double meanAnomalyDeg = 357.528 + 35999.05 * centuries;
       // Each angle is reduced into [0, 360) degrees before conversion to radians; for example,
       // 370 becomes 10.
       double meanAnomaly = (meanAnomalyDeg - Math.Floor(meanAnomalyDeg / 360.0) * 360.0) * RADS;
       double eclipticLongitudeDeg = 280.46 + 36000.77 * centuries + 1.915 * Math.Sin(meanAnomaly) + 0.02 * Math.Sin(2.0 * meanAnomaly);
       double eclipticLongitude = (eclipticLongitudeDeg - Math.Floor(eclipticLongitudeDeg / 360.0) * 360.0) * RADS;
       double rightAscension = eclipticLongitude - (2.466 * Math.Sin(2.0 * eclipticLongitude) - 0.053 * Math.Sin(4.0 * eclipticLongitude)) * RADS;
       double declination = Math.Atan(Math.Tan((23.4393 - 0.013 * centuries) * RADS) * Math.Sin(rightAscension));
       // The hour angle is 0 at local noon (720 minutes) and changes by 15° per hour. At 690
       // minutes it is +7.5° (morning), and after noon it is negative.
       double hourAngle = -(minutes - 720.0) / 4.0 * RADS;
       double altitude = Math.Asin(Math.Cos(latitudeRad) * Math.Cos(declination) * Math.Cos(hourAngle) + Math.Sin(latitudeRad) * Math.Sin(declination));
       double azimuthAngle = 0.0;
       // When the hour angle is exactly 0, acos is skipped, so the azimuth comes out as 180.
       if (hourAngle != 0.0)
         azimuthAngle = Math.Acos((Math.Sin(altitude) * Math.Sin(latitudeRad) - Math.Sin(declination)) / (Math.Cos(altitude) * Math.Cos(latitudeRad)));
       if (!double.IsNaN(azimuthAngle))
       {
         // acos only returns 0–180°, so the sign of the hour angle picks the side. A 60° angle
         // gives azimuth 120 in the morning and 240 in the afternoon.
         double signedAzimuth = Math.Sign(azimuthAngle) * Math.Sign(hourAngle) * azimuthAngle;
         azimuth = 180 - Convert.ToInt32(signedAzimuth * DEGS);
         elevation = altitude * DEGS;
       }
       else
       {
         // This branch is taken when acos returns NaN, for example when the argument rounds
         // outside ±1 or the divisor is zero at a pole. Reporting −90° makes the day/night overlay
         // treat the point as full night.
         azimuth = 0;
         elevation = -90.0;
       }
     }

     /// <summary>
     /// Computes the moon's orbital elements as linear functions of the day count, each passed
     /// through AdjustRange. It solves Kepler's equation with a one-step approximation and places
     /// the moon in the ecliptic frame. It then adds the main perturbation terms, rotates the
     /// result into equatorial coordinates, and hands the result to ConvertCoordinates, rounding
     /// the outputs to whole degrees.
     /// </summary>
     private void MoonPosition(
       double latitude,
       double longitude,
       ref int azimuth,
       ref int elevation)
     {
       DateTime universalTime = DateTime.UtcNow;
       double days = this.DaysSince2000Dec31(universalTime);
       double ascendingNode = this.AdjustRange((125.1228 - 0.0529538083 * days) * RADS);
       double inclination = 0.08980417133211624;
       double perigeeArgument = this.AdjustRange((318.0634 + 0.1643573223 * days) * RADS);
       double semiMajorAxis = 60.2666;
       double eccentricity = 0.0549;
       double meanAnomaly = this.AdjustRange((115.3654 + 13.0649929509 * days) * RADS);
       double sunPerihelion = this.AdjustRange((282.9404 + 4.70935E-05 * days) * RADS);
       double sunMeanAnomaly = this.AdjustRange((356.047 + 0.9856002585 * days) * RADS);
       // This is the first-order approximation E ≈ M + e·sinM·(1 + e·cosM); with e = 0.0549 the
       // error is small enough that no iteration is done.
       double eccentricAnomaly = meanAnomaly + eccentricity * Math.Sin(meanAnomaly) * (1.0 + eccentricity * Math.Cos(meanAnomaly));
       double orbitX = semiMajorAxis * (Math.Cos(eccentricAnomaly) - eccentricity);
       double orbitY = semiMajorAxis * (Math.Sqrt(1.0 - eccentricity * eccentricity) * Math.Sin(eccentricAnomaly));
       double trueAnomaly = this.ATan2(orbitY, orbitX);
       double distance = Math.Sqrt(orbitX * orbitX + orbitY * orbitY);
       double eclipticX = distance * (Math.Cos(ascendingNode) * Math.Cos(trueAnomaly + perigeeArgument) - Math.Sin(ascendingNode) * Math.Sin(trueAnomaly + perigeeArgument) * Math.Cos(inclination));
       double eclipticY = distance * (Math.Sin(ascendingNode) * Math.Cos(trueAnomaly + perigeeArgument) + Math.Cos(ascendingNode) * Math.Sin(trueAnomaly + perigeeArgument) * Math.Cos(inclination));
       double eclipticZ = distance * (Math.Sin(trueAnomaly + perigeeArgument) * Math.Sin(inclination));
       double eclipticLongitude = this.ATan2(eclipticY, eclipticX);
       double eclipticLatitude = this.ATan2(eclipticZ, Math.Sqrt(eclipticX * eclipticX + eclipticY * eclipticY));
       double sunMeanLongitude = sunMeanAnomaly + sunPerihelion;
       double moonMeanLongitude = meanAnomaly + perigeeArgument + ascendingNode;
       double meanElongation = moonMeanLongitude - sunMeanLongitude;
       double latitudeArgument = moonMeanLongitude - ascendingNode;
       // The perturbation coefficients are in degrees, so the summed correction is converted to
       // radians before being added to the ecliptic longitude; the latitude line below works the
       // same way.
       double correctedLongitude = (-1.274 * Math.Sin(meanAnomaly - 2.0 * meanElongation) + 0.658 * Math.Sin(2.0 * meanElongation) - 0.186 * Math.Sin(sunMeanAnomaly) - 0.059 * Math.Sin(2.0 * meanAnomaly - 2.0 * meanElongation) - 0.057 * Math.Sin(meanAnomaly - 2.0 * meanElongation + sunMeanAnomaly) + 0.053 * Math.Sin(meanAnomaly + 2.0 * meanElongation) + 0.046 * Math.Sin(2.0 * meanElongation - sunMeanAnomaly) + 0.041 * Math.Sin(meanAnomaly - sunMeanAnomaly) - 0.035 * Math.Sin(meanElongation) - 0.031 * Math.Sin(meanAnomaly + sunMeanAnomaly) - 0.015 * Math.Sin(2.0 * latitudeArgument - 2.0 * meanElongation) + 0.011 * Math.Sin(meanAnomaly - 4.0 * meanElongation)) * RADS + eclipticLongitude;
       double correctedLatitude = (-0.173 * Math.Sin(latitudeArgument - 2.0 * meanElongation) - 0.055 * Math.Sin(meanAnomaly - latitudeArgument - 2.0 * meanElongation) - 0.046 * Math.Sin(meanAnomaly + latitudeArgument - 2.0 * meanElongation) + 0.033 * Math.Sin(latitudeArgument + 2.0 * meanElongation) + 0.017 * Math.Sin(2.0 * meanAnomaly + latitudeArgument)) * RADS + eclipticLatitude;
       double correctedDistance = distance - 0.58 * Math.Cos(meanAnomaly - 2.0 * meanElongation) - 0.46 * Math.Cos(2.0 * meanElongation);
       double geocentricX = correctedDistance * Math.Cos(correctedLongitude) * Math.Cos(correctedLatitude);
       double geocentricY = correctedDistance * Math.Sin(correctedLongitude) * Math.Cos(correctedLatitude);
       double geocentricZ = correctedDistance * Math.Sin(correctedLatitude);
       // The obliquity drifts slowly with the day count, and the rotation below turns ecliptic
       // coordinates into equatorial ones about the x axis.
       double obliquity = (23.4393 - 3.563E-07 * days) * RADS;
       double equatorialX = geocentricX;
       double equatorialY = geocentricY * Math.Cos(obliquity) - geocentricZ * Math.Sin(obliquity);
       double equatorialZ = geocentricY * Math.Sin(obliquity) + geocentricZ * Math.Cos(obliquity);
       // Right ascension is passed on in hours (degrees / 15), while declination stays in radians.
       double rightAscension = this.ATan2(equatorialY, equatorialX) * DEGS / 15.0;
       double declination = Math.Atan(equatorialZ / Math.Sqrt(equatorialX * equatorialX + equatorialY * equatorialY));
       double azimuthValue = 0.0;
       double elevationValue = 0.0;
       // ConvertCoordinates takes elevation before azimuth, the reverse of this method's
       // parameters.
       this.ConvertCoordinates(universalTime, latitude, longitude, rightAscension, declination, ref elevationValue, ref azimuthValue);
       // Convert.ToInt32 rounds to the nearest integer, and exact halves round to even.
       elevation = Convert.ToInt32(elevationValue);
       azimuth = Convert.ToInt32(azimuthValue);
     }

     /// <summary>
     /// Builds a 1024×512 equirectangular-width overlay. Sunlit pixels are fully transparent, and
     /// night pixels take the night-world colour with an alpha that grows as the sun sinks.
     /// SunPosition runs once per pixel, which is 524,288 times per call.
     /// </summary>
     private Bitmap CreateDayNightBitmap()
     {
       SolidBrush dayBrush = new SolidBrush(Color.Transparent);
       SolidBrush nightBrush = new SolidBrush(Color.Transparent);
       Bitmap bitmap = new Bitmap(1024, 512, PixelFormat.Format32bppArgb);
       Graphics graphics = Graphics.FromImage(bitmap);
       // SourceCopy writes each fill's alpha directly instead of blending, so transparent and
       // partly transparent pixels keep exactly the alpha set here.
       graphics.CompositingMode = CompositingMode.SourceCopy;
       graphics.Clear(Color.Transparent);
       for (int row = 0; row < bitmap.Height; ++row)
       {
         for (int column = 0; column < bitmap.Width; ++column)
         {
           // Maps rows through atan(sinh(...)): row 0 gives about 87.7, row 256 gives 0, and row
           // 511 gives about −87.4.
           double latitude = 1.25 * Math.Atan(Math.Sinh(0.8 * (0.5 - (double) row / (double) bitmap.Height))) * 180.0;
           // Column 0 is longitude −180, column 512 is 0, and column 1023 is about 179.6.
           double longitude = ((double) column / (double) bitmap.Width - 0.5) * 360.0;
           double elevation;
           int azimuth;
           this.SunPosition(latitude, longitude, out azimuth, out elevation);
           if (elevation > 0.0)
           {
             graphics.FillRectangle(dayBrush, column, row, 1, 1);
           }
           else
           {
             // Alpha is −elevation × 50, capped at 255: −1° gives 50 and anything at or below
             // −5.1° is opaque. An elevation of exactly 0 counts as night with alpha 0. The night
             // bitmap is read at the same column and row, so it must be at least 1024×512.
             nightBrush.Color = Color.FromArgb(Convert.ToInt32(Math.Min(255.0, -elevation * 50.0)), this._nightWorldBitmap.GetPixel(column, row));
             graphics.FillRectangle(nightBrush, column, row, 1, 1);
           }
         }
       }
       graphics.Dispose();
       dayBrush.Dispose();
       nightBrush.Dispose();
       return bitmap;
     }

     /// <summary>
     /// Identical to CreateDayNightBitmap, except that night colours come from
     /// _simulatedNightWorldBitmap.
     /// </summary>
     private Bitmap CreateSimulatedDayNightBitmap()
     {
       SolidBrush dayBrush = new SolidBrush(Color.Transparent);
       SolidBrush nightBrush = new SolidBrush(Color.Transparent);
       Bitmap bitmap = new Bitmap(1024, 512, PixelFormat.Format32bppArgb);
       Graphics graphics = Graphics.FromImage(bitmap);
       graphics.CompositingMode = CompositingMode.SourceCopy;
       graphics.Clear(Color.Transparent);
       for (int row = 0; row < bitmap.Height; ++row)
       {
         for (int column = 0; column < bitmap.Width; ++column)
         {
           double latitude = 1.25 * Math.Atan(Math.Sinh(0.8 * (0.5 - (double) row / (double) bitmap.Height))) * 180.0;
           double longitude = ((double) column / (double) bitmap.Width - 0.5) * 360.0;
           double elevation;
           int azimuth;
           this.SunPosition(latitude, longitude, out azimuth, out elevation);
           if (elevation > 0.0)
           {
             graphics.FillRectangle(dayBrush, column, row, 1, 1);
           }
           else
           {
             nightBrush.Color = Color.FromArgb(Convert.ToInt32(Math.Min(255.0, -elevation * 50.0)), this._simulatedNightWorldBitmap.GetPixel(column, row));
             graphics.FillRectangle(nightBrush, column, row, 1, 1);
           }
         }
       }
       graphics.Dispose();
       dayBrush.Dispose();
       nightBrush.Dispose();
       return bitmap;
     }

     /// <summary>
     /// Every term uses integer division, so each one truncates before the additions. The whole-day
     /// count is then offset by 730530. The hour adds a fraction of a day (18 h adds 0.75), and
     /// minutes and seconds are ignored.
     /// </summary>
     private double DaysSince2000Dec31(DateTime time)
     {
       return (double) (367 * time.Year - 7 * (time.Year + (time.Month + 9) / 12) / 4 + 275 * time.Month / 9 + time.Day - 730530) + (double) time.Hour / 24.0;
     }

     /// <summary>
     /// Each tick starts two separate render threads, one for the live view and one for the
     /// simulated view.
     /// </summary>
     private void mapUpdateTimer_Tick(object sender, EventArgs e)
     {
       this.MapUpdate();
       this.SimulatedMapUpdate();
     }

     /// <summary>
     /// Toggling the checkbox only repaints; the map bitmaps are not rebuilt.
     /// </summary>
     private void SatsCB_CheckedChanged(object sender, EventArgs e)
     {
       this.RequestPicturesUpdate();
     }

     private void SimulatedSatsCB_CheckedChanged(object sender, EventArgs e)
     {
       this.RequestSimulatedPicturesUpdate();
     }

     /// <summary>
     /// Takes the first run of digits in the control's name as the parameter index, for example
     /// "Param12Label" → 12. With no digits, or on a parse overflow, the index stays 0. The range
     /// is read for every control, but only a TextBox shows it.
     /// </summary>
     private void ParamLabel_MouseEnter(object sender, EventArgs e)
     {
       Control control = (Control) sender;
       int paramIndex = 0;
       Regex regex = new Regex(".*?" + "(\\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
       Match match = regex.Match(control.Name);
       if (match.Success)
         int.TryParse(match.Groups[1].ToString(), out paramIndex);
       int minimum = 0;
       int maximum = 0;
       this.getParamsRange(paramIndex, ref minimum, ref maximum);
       string toolTipText;
       if (control is TextBox)
       {
         toolTipText = string.Format("{0} \n{1} {2} \n{3} {4} \n{5} {6}", GSatMicroCmdsDescriptions[paramIndex], "Minimum: ", minimum, "Maximum: ", maximum, "Default value:", GSatMicroCmdsDefaults[paramIndex]);
       }
       else if (control is ComboBox && !(control is CheckBoxComboBox))
       {
         // A ComboBox default is an index into reportFormatsList, so the tooltip shows the format
         // name rather than the number. CheckBoxComboBox is excluded here so it reaches its own
         // branch.
         toolTipText = string.Format("{0} \n{1} {2}", GSatMicroCmdsDescriptions[paramIndex], "Default value:", GSatMicroToolkitMainForm.reportFormatsList[int.Parse(GSatMicroCmdsDefaults[paramIndex])]);
       }
       else if (control is CheckBoxComboBox)
       {
         toolTipText = string.Format("{0} \n{1} {2}", GSatMicroCmdsDescriptions[paramIndex], "Default value:", "All ON");
       }
       else if (control is ToggleSwitch)
       {
         // A ToggleSwitch default of 1 shows "Yes", and any other number shows "No".
         toolTipText = string.Format("{0} \n{1} {2}", GSatMicroCmdsDescriptions[paramIndex], "Default value:", int.Parse(GSatMicroCmdsDefaults[paramIndex]) == 1 ? "Yes" : "No");
       }
       else
         toolTipText = !(control is Label) ? string.Format("{0} \n{1} {2}", GSatMicroCmdsDescriptions[paramIndex], "Default value:", GSatMicroCmdsDefaults[paramIndex]) : string.Format("{0}", GSatMicroCmdsDescriptions[paramIndex]);
       this.ControlsToolTip.SetToolTip(control, toolTipText);
     }

     /// <summary>
     /// Reads the parameter's "min,max" entry of GSatMicroCmdsRanges.
     /// </summary>
     private void getParamsRange(int index, ref int minimum, ref int maximum)
     {
       // Only the first two comma-separated fields are used. A missing comma throws
       // IndexOutOfRangeException, and a non-numeric field throws FormatException.
       string[] range = GSatMicroToolkitMainForm.GSatMicroCmdsRanges[index].Split(',');
       minimum = int.Parse(range[0]);
       maximum = int.Parse(range[1]);
     }

     /// <summary>
     /// Walks parameters 1 to GSatMicroCmds.Count. Each unticked one is ticked, gets the grey LED,
     /// and has its editor enabled with a window background. Parameters that are already ticked are
     /// left alone.
     /// </summary>
     private void selectAllParamsButton_Click(object sender, EventArgs e)
     {
       this.selectAllParamsButton.Enabled = false;
       this.selectNoneParamsButton.Enabled = true;
       PictureBox pictureBox = null;
       try
       {
         int currControlIdx = 1;
         while (currControlIdx <= GSatMicroToolkitMainForm.GSatMicroCmds.Count)
         {
           // Controls are searched through staticForm, including nested children, by the fixed
           // name pattern. A missing control yields null, and its first use throws into the catch
           // block.
           CheckBox checkBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "CheckBox", true).FirstOrDefault<Control>() as CheckBox;
           pictureBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "Image", true).FirstOrDefault<Control>() as PictureBox;
           // The switch compares full runtime type names, so an editor of a derived or renamed
           // type falls to the default branch, which only sets the LED.
           switch (GetControlByName("Param" + currControlIdx.ToString() + "Label").GetType().ToString())
           {
             case "System.Windows.Forms.TextBox":
               TextBox textBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "Label", true).FirstOrDefault<Control>() as TextBox;
               if (!checkBox.Checked)
               {
                 checkBox.Checked = true;
                 pictureBox.Image = Properties.Resources.grey_led;
                 textBox.BackColor = SystemColors.Window;
                 textBox.Enabled = true;
                 break;
               }
               break;
             case "System.Windows.Forms.NumericUpDown":
               NumericUpDown numericUpDown = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "Label", true).FirstOrDefault<Control>() as NumericUpDown;
               if (!checkBox.Checked)
               {
                 checkBox.Checked = true;
                 pictureBox.Image = Properties.Resources.grey_led;
                 numericUpDown.BackColor = SystemColors.Window;
                 numericUpDown.Enabled = true;
                 break;
               }
               break;
             case "System.Windows.Forms.ComboBox":
               ComboBox comboBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "Label", true).FirstOrDefault<Control>() as ComboBox;
               if (!checkBox.Checked)
               {
                 checkBox.Checked = true;
                 pictureBox.Image = Properties.Resources.grey_led;
                 comboBox.BackColor = SystemColors.Window;
                 comboBox.Enabled = true;
                 break;
               }
               break;
             case "PresentationControls.CheckBoxComboBox":
               CheckBoxComboBox checkBoxComboBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "Label", true).FirstOrDefault<Control>() as CheckBoxComboBox;
               if (!checkBox.Checked)
               {
                 checkBox.Checked = true;
                 pictureBox.Image = Properties.Resources.grey_led;
                 checkBoxComboBox.BackColor = SystemColors.Window;
                 checkBoxComboBox.Enabled = true;
                 break;
               }
               break;
             // ToggleSwitch is only enabled; its background colour is not changed.
             case "JCS.ToggleSwitch":
               ToggleSwitch toggleSwitch = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + currControlIdx.ToString() + "Label", true).FirstOrDefault<Control>() as ToggleSwitch;
               if (!checkBox.Checked)
               {
                 checkBox.Checked = true;
                 pictureBox.Image = Properties.Resources.grey_led;
                 toggleSwitch.Enabled = true;
                 break;
               }
               break;
             default:
               pictureBox.Image = Properties.Resources.grey_led;
               break;
           }
           currControlIdx++;
         }
       }
       catch (Exception ex)
       {
         this.ConfigStatusLabel.Text = ex.Message;
         if (pictureBox != null)
           pictureBox.Image = Properties.Resources.grey_led;
       }
     }

     /// <summary>
     /// Disables writing and then unticks every ticked parameter. The per-parameter work happens in
     /// the CheckedChanged handler that each untick triggers.
     /// </summary>
     private void selectNoneParamsButton_Click(object sender, EventArgs e)
     {
       if (this.writeParamsButton.Enabled)
         this.writeParamsButton.Enabled = false;
       this.selectNoneParamsButton.Enabled = false;
       this.selectAllParamsButton.Enabled = true;
       PictureBox pictureBox = null;
       try
       {
         for (int index = 1; index <= GSatMicroToolkitMainForm.GSatMicroCmds.Count; ++index)
         {
           // A missing checkbox makes Checked throw, which stops the loop and shows the error;
           // later parameters stay ticked.
           CheckBox checkBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + index.ToString() + "CheckBox", true).FirstOrDefault<Control>() as CheckBox;
           if (checkBox.Checked)
           {
             // Clearing the checkbox runs ParamCheckBoxCheckedChanged, which restores the old
             // value, locks the editor and clears the image.
             checkBox.Checked = false;
           }
         }
       }
       catch (Exception ex)
       {
         this.ConfigStatusLabel.Text = ex.Message;
         if (pictureBox != null)
           pictureBox.Image = null;
       }
     }

     /// <summary>
     /// Puts the default value into the editor of each ticked parameter, each editor type set the
     /// way PopulateControls sets it.
     /// </summary>
     private void setDefaultParamsButton_Click(object sender, EventArgs e)
     {
       for (int index = 1; index <= GSatMicroToolkitMainForm.GSatMicroCmds.Count; ++index)
       {
         CheckBox checkBox = GSatMicroToolkitMainForm.staticForm.Controls.Find("Param" + index.ToString() + "CheckBox", true).FirstOrDefault<Control>() as CheckBox;
         // Unticked parameters are skipped, so their editors keep their current values.
         if (!checkBox.Checked)
           continue;
         Control control = GetControlByName("Param" + index.ToString() + "Label");
         // Defaults are indexed by the same 1-based parameter number as the control names.
         string value = GSatMicroToolkitMainForm.GSatMicroCmdsDefaults[index];
         switch (control.GetType().ToString())
         {
           case "System.Windows.Forms.TextBox":
             control.Text = value;
             break;
           case "System.Windows.Forms.NumericUpDown":
             ((NumericUpDown) control).Value = int.Parse(value);
             break;
           case "System.Windows.Forms.ComboBox":
             ((ComboBox) control).SelectedIndex = int.Parse(value);
             break;
           case "PresentationControls.CheckBoxComboBox":
             CheckBoxComboBox checkBoxComboBox = (CheckBoxComboBox) control;
             // The bitmask is split into five LED flags, assigned to items 0–4 in the order GPS,
             // Message, Power, Satellite, Alarm. The items must keep that order.
             var states = GSatMicro.GetLEDStatesFromBitMask(int.Parse(value));
             checkBoxComboBox.CheckBoxItems[0].Checked = states.GPS;
             checkBoxComboBox.CheckBoxItems[1].Checked = states.Message;
             checkBoxComboBox.CheckBoxItems[2].Checked = states.Power;
             checkBoxComboBox.CheckBoxItems[3].Checked = states.Satellite;
             checkBoxComboBox.CheckBoxItems[4].Checked = states.Alarm;
             break;
           case "JCS.ToggleSwitch":
             ((ToggleSwitch) control).Checked = value == "1";
             break;
         }
       }
     }
   }
 }
