using System;
using System.Drawing;
using System.Windows.Forms;
using WELLANO.Ephemeris;
using WELLANO.GSatMicroToolkit;
using WELLANO.GSatMicroToolkit.Properties;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>The two sky-plot globes and the ephemeris behind the predicted one.</summary>
    public class SkyTests
    {
        [Fact]
        public void GeostationarySetIsSeenWhereHandComputed()
        {
            // SBAS 5 in tle/sbas.tle: 1.00273791 rev/day (a = 42164.17 km), epoch 2026-12-06 00:00
            // UTC, node + perigee + mean anomaly = 90.2953°, sidereal angle then 74.7953°
            // (280.46061837° + 360.98564736629° x 9835.5 days), so it stands over 15.5°E and stays
            // there. From 45°N 0°E: cos g = cos 45° cos 15.5°, elevation = atan((cos g - 6378.137 /
            // 42164.17) / sin g) = 35.9°, azimuth = 180° - atan(tan 15.5° / sin 45°) = 158.6°.
            double azimuth = 0d, elevation = 0d;
            Assert.True(new SbasEphemeris().GetCoordinates(45, 0, 5, new DateTime(2026, 12, 6, 12, 0, 0, DateTimeKind.Utc), ref azimuth, ref elevation));
            Assert.InRange(elevation, 35.7, 36.1);
            Assert.InRange(azimuth, 158.4, 158.8);
        }

        [Fact]
        public void UnknownIdHasNoCoordinates()
        {
            double azimuth = 0d, elevation = 0d;
            Assert.False(new GpsEphemeris().GetCoordinates(45, 0, 33, ref azimuth, ref elevation));
        }

        [Fact]
        public void LiveGlobeDrawsReportedSatellitesOfTickedConstellations()
        {
            using (var form = Ui.NewForm())
            {
                var picture = Ui.Get<PictureBox>(form, "GNSSSatsPictureBox");
                ShowPage(picture);
                // Predicted Iridium satellites could stand where the reported one is drawn.
                Ui.Get<CheckBox>(form, "ShowIridiumSatsCB").Checked = false;
                Ui.Call(form, "ParseTraceData", "G:P lat=48.85, lon=2.35, nv=0, f=4");
                Ui.Call(form, "ParseTraceData", "G:S G13=45,30,42,0");

                Assert.Contains(Ui.Get<GpsSatelliteList>(form, "gpsMicroSatelliteList"), x => x.SVID == 13 && x.Azimuth == 45 && x.Elevation == 30 && x.SNR == 42);
                // The position starts the globe, sun, moon and day/night build; the repaint then
                // draws the satellite's icon at its azimuth and elevation.
                Assert.True(Ui.WaitUntil(() => IconAt(form, picture, "_gpsSatActiveImage", 30, 45), 60000));
                Assert.NotNull(Ui.Get<Bitmap>(form, "_dayNightBitmap"));

                Ui.Get<CheckBox>(form, "ShowGPSSatsCB").Checked = false;
                Assert.True(Ui.WaitUntil(() => !IconAt(form, picture, "_gpsSatActiveImage", 30, 45)));
                form.Close();
            }
        }

        [Fact]
        public void SimulatedGlobeDrawsPredictedSatellitesAndKeepsTheDeviceLists()
        {
            Settings.Default.Latitude = 45;
            Settings.Default.Longitude = 15.5;
            using (var form = Ui.NewForm())
            {
                ShowPage(Ui.Get<PictureBox>(form, "GNSSSatsPictureBox"));
                Ui.Call(form, "ParseTraceData", "G:S G13=45,30,42,0");
                var picture = Ui.Get<PictureBox>(form, "SimulatedSatsPictureBox");
                ShowPage(picture);
                foreach (string name in new[] { "GPS", "Glonass", "Galileo", "Iridium" })
                    Ui.Get<CheckBox>(form, "ShowSimulated" + name + "SatsCB").Checked = false;

                // SBAS 5 stands over 15.5°E: due south, at atan((cos 45° - 0.1513) / sin 45°).
                double elevation = Math.Atan((Math.Cos(Math.PI / 4) - 6378.137 / 42164.17) / Math.Sin(Math.PI / 4)) * 180 / Math.PI;
                Ui.Call(form, "mapUpdateTimer_Tick", null, EventArgs.Empty);
                Assert.True(Ui.WaitUntil(() => IconAt(form, picture, "_sbasSatInactiveImage", elevation, 180), 60000));
                Assert.Contains(Ui.Get<GpsSatelliteList>(form, "gpsMicroSatelliteList"), x => x.SVID == 13);

                Ui.Get<CheckBox>(form, "ShowSimulatedSBASSatsCB").Checked = false;
                Assert.True(Ui.WaitUntil(() => !IconAt(form, picture, "_sbasSatInactiveImage", elevation, 180)));
                form.Close();
            }
        }

        /// <summary>Selects every tab page that holds the control, as a user opening it would.</summary>
        static void ShowPage(Control control)
        {
            for (Control c = control; c.Parent != null; c = c.Parent)
                if (c is TabPage page)
                    ((TabControl)page.Parent).SelectedTab = page;
            Ui.Pump();
        }

        /// <summary>True when the centre of the icon is drawn where the sky plot puts that direction.</summary>
        static bool IconAt(Form form, PictureBox picture, string icon, double elevation, double azimuth)
        {
            int diameter = Math.Min(picture.Width, picture.Height);
            var point = (Point)Ui.Call(form, "SatelliteToXY", elevation, azimuth, diameter);
            var image = picture.Image as Bitmap;
            var iconImage = Ui.Get<Bitmap>(form, icon);
            return image != null && image.GetPixel(picture.Width / 2 + point.X, picture.Height / 2 + point.Y) == iconImage.GetPixel(iconImage.Width / 2, iconImage.Height / 2);
        }
    }
}
