/*
 * Renders a view of a globe, as seen from a point above it, by casting one ray per output pixel
 * and sampling a flat world map. SphereMap places the observer at the given latitude, longitude
 * and height over a sphere of the given radius, builds two unit screen axes perpendicular to the
 * line of sight, and maps a centred disk of output pixels onto the visible horizon circle. Each
 * ray is intersected with the sphere, and the hit point is turned into longitude and latitude,
 * which index inmap as an equirectangular image. The nested Vector struct supplies the arithmetic
 * through ref and out parameters.
 */
using System;
using System.Drawing;

namespace WELLANO.GSatMicroToolkit
{
    public class TextureMap
    {
        /// <summary>
        /// All operations are static and take ref or out parameters, so the three doubles are not
        /// copied on each call.
        /// </summary>
        private struct Vector
        {
            public double mx, my, mz;

            public static void Init(double x, double y, double z, out Vector a)
            {
                a.mx = x;
                a.my = y;
                a.mz = z;
            }

            public static void Scale(double S, ref Vector a)
            {
                a.mx *= S;
                a.my *= S;
                a.mz *= S;
            }

            public static void Scale(double S, ref Vector a, out Vector b)
            {
                b.mx = S * a.mx;
                b.my = S * a.my;
                b.mz = S * a.mz;
            }

            public static void Negate(ref Vector a)
            {
                a.mx = -a.mx;
                a.my = -a.my;
                a.mz = -a.mz;
            }

            public static void Negate(ref Vector a, out Vector b)
            {
                b.mx = -a.mx;
                b.my = -a.my;
                b.mz = -a.mz;
            }

            public static double Dot(ref Vector a, ref Vector b)
            {
                return a.mx*b.mx + a.my*b.my + a.mz*b.mz;
            }

            public static void Norm(ref Vector a)
            {
                var F = 1.0/Math.Sqrt(a.mx*a.mx + a.my*a.my + a.mz*a.mz);
                a.mx *= F;
                a.my *= F;
                a.mz *= F;
            }

            public static double Len(ref Vector a)
            {
                return Math.Sqrt(a.mx*a.mx + a.my*a.my + a.mz*a.mz);
            }

            public static void Add(ref Vector a, ref Vector b, out Vector c)
            {
                c.mx = a.mx + b.mx;
                c.my = a.my + b.my;
                c.mz = a.mz + b.mz;
            }

            public static void Sub(ref Vector a, ref Vector b, out Vector c)
            {
                c.mx = a.mx - b.mx;
                c.my = a.my - b.my;
                c.mz = a.mz - b.mz;
            }

            public static void AddScale(double S, ref Vector a, ref Vector b, out Vector c)
            {
                c.mx = S*a.mx + b.mx;
                c.my = S*a.my + b.my;
                c.mz = S*a.mz + b.mz;
            }

            public static void Cross(ref Vector a, ref Vector b, out Vector c)
            {
                c.mx = a.my*b.mz - a.mz*b.my;
                c.my = a.mz*b.mx - a.mx*b.mz;
                c.mz = a.mx*b.my - a.my*b.mx;
            }
        }

        public static void SphereMap(Bitmap inmap, Bitmap outmap, double radius, double latitude, double longitude,
            double altitude)
        {
            var lat = latitude*Math.PI/180;
            var lon = longitude*-Math.PI/180;
            var rad = radius;

            // Create the eye vector (M), the one from the observer to the Earth's center.
            var cosp = Math.Abs(Math.Cos(lat));
            // In the code, m is the observer's position relative to the sphere's centre and has
            // length s; altitude must be positive so that s exceeds rad and the square root and
            // arcsine below stay real.
            var s = altitude + rad;
            Vector m;
            m.mx = s*Math.Cos(lon)*cosp;
            m.my = s*Math.Sin(lon)*cosp;
            m.mz = -s*Math.Sin(lat);

            // Use trigonometry to find the approximated Point of Perspective (POP).
            var lenOfM = Math.Sqrt(s*s - rad*rad);
            // Example: rad 1 and altitude 1 give s = 2, lenOfM = √3 (tangent length to the
            // horizon), a = 30°, nv = √3·0.5 ≈ 0.866 (horizon circle radius) and D = 2 − 1.5 =
            // 0.5, the horizon plane's distance from the centre, which equals rad²/s.
            var a = Math.Asin(rad/s);
            var nv = lenOfM*Math.Sin(a);
            var D = s - lenOfM*Math.Cos(a);

            Vector p;
            // p is the unit direction from the observer to the centre; o and i below are unit axes
            // perpendicular to it, with i pointing toward the +z point k so that it serves as the
            // screen's vertical axis.
            Vector.Scale(-1.0/Vector.Len(ref m), ref m, out p);

            Vector k;
            Vector.Init(0, 0, rad, out k);

            Vector j;
            Vector.Sub(ref k, ref m, out j);

            Vector.Norm(ref j);

            Vector o;
            Vector.Cross(ref p, ref j, out o);
            Vector.Norm(ref o);

            Vector i;
            Vector.Cross(ref o, ref p, out i);

            Vector o2;
            // o2 is the centre of the horizon circle, on the line from the sphere's centre to the
            // observer.
            Vector.Scale(D/s, ref m, out o2);

            var size = Math.Min(outmap.Width, outmap.Height);
            var xres = size >> 1;
            var halfWidth = inmap.Width >> 1;
            var halfHeight = inmap.Height >> 1;
            var wradi = halfWidth/Math.PI;
            var hradi = inmap.Height/Math.PI;
            var radius2 = rad*rad;

            for (var x = 0; x < size; x++)
            {
                // x selects the output row and y the column (see SetPixel(y, x)); both map to
                // −1..1, and x = 0 gives py = 1.
                var py = -(x - xres)/(double) xres;
                var py2 = py*py;
                Vector kk;
                Vector.Scale(py, ref i, out kk);

                for (var y = 0; y < size; y++)
                {
                    var px = (y - xres)/(double) xres;

                    // Pixels outside the inscribed disk, and rays that miss the sphere below, are
                    // left untouched in outmap.
                    if (px*px + py2 > 1) continue;
                    Vector l;
                    Vector.AddScale(px, ref o, ref kk, out l);

                    Vector ds;
                    // ds is the matching point on the horizon circle, so the disk's edge lands on
                    // the visible limb; the negative scale flips both screen axes.
                    Vector.AddScale(-nv, ref l, ref o2, out ds);

                    Vector n;
                    Vector.Sub(ref ds, ref m, out n);
                    Vector.Norm(ref n);
                    Vector m2;
                    Vector.Negate(ref m, out m2);
                    // Solves |m + t·n|² = rad² for the ray leaving the observer along unit n: t =
                    // B ± √(B² − C); a negative or NaN discriminant means the ray misses.
                    var B = Vector.Dot(ref m2, ref n);
                    var C = Vector.Dot(ref m2, ref m2) - radius2;
                    var P = B*B - C;
                    if (!(P >= 0)) continue;
                    P = Math.Sqrt(P);
                    // The nearer root B − P is taken unless it is below 1e-6, in which case the
                    // far root is used.
                    var minP = B - P < 0.000001 ? B + P : B - P;

                    // atan2 gives longitude in −π..π and asin gives latitude in −π/2..π/2, scaled
                    // to span the input width and height; a hit at (rad, 0, 0) reads the centre
                    // pixel (W/2, H/2). Because m.mz uses −sin(lat), northern latitudes land above
                    // the middle row.
                    var imgx = (int) (halfWidth - (wradi)*Math.Atan2(minP*n.my + m.my, minP*n.mx + m.mx));
                    var imgy = (int) (halfHeight + hradi*Math.Asin((minP*n.mz + m.mz)/rad));
                    outmap.SetPixel(y, x, inmap.GetPixel(imgx, imgy));
                }
            }
        }
    }
}
