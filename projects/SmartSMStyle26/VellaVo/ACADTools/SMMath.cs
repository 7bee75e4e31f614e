/*
 * Geometry helpers for AutoCAD drawings: angle unit conversion and normalisation to [0, 2π),
 * counterclockwise sweeps, decimal rounding and truncation, and rounding of angles to the
 * drawing's AUPREC precision. They also convert between polyline bulges, centre-and-angle arcs and
 * three-point arcs, returning the nested field classes as results. The arc routines flatten points
 * to XY and build on NormR, AATR and the SMPoints bearing, polar and intersection helpers. Several
 * methods read VIEWTWIST, AUPREC, DIMALTF or the current UCS, so their results depend on the
 * active document's settings.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;

namespace VellaVo.ACADTools
{
    public class SMMath
    {
        /// <summary>
        /// Plain field container; the constructor puts both points at the origin, the numbers at
        /// zero and direction at true.
        /// </summary>
        public class ArcData
        {
            #region Public fields

            public Point3d midPnt;

            public Point3d radPnt;

            public double radius;

            public double midAng;

            public bool direction;

            #endregion

            public ArcData()
            {
                midPnt = new Point3d();
                radPnt = new Point3d();
                radius = 0;
                midAng = 0;
                direction = true;
            }
        }


        /// <summary>
        /// Result of SmBulge2Arc: delta is the included angle in radians, radPnt the centre and
        /// midPnt the point halfway along the arc, and each Alt field is its counterpart multiplied
        /// by DIMALTF.
        /// </summary>
        public class Bulge2Arc
        {

            public double delta;

            public double radius;

            public double length;

            public double tangent;

            public double chordLength;

            public double chordBearing;

            public Point3d radPnt;

            public double radiusAlt;

            public double lengthAlt;

            public double tangentAlt;

            public double chordLengthAlt;

            public Point3d midPnt;

            public Bulge2Arc()
            {
                delta = 0;
                radius = 0;
                length = 0;
                tangent = 0;
                chordLength = 0;
                chordBearing = 0;
                radPnt = new Point3d();
                radiusAlt = 0;
                lengthAlt = 0;
                tangentAlt = 0;
                chordLengthAlt = 0;
                midPnt = new Point3d();
            }
        }

        /// <summary>
        /// Result of SmArc2Bulge: the two chord end points on the circle and a non-negative bulge
        /// for a counterclockwise run from stPnt to edPnt.
        /// </summary>
        public class Arc2Bulge
        {
            public Point3d stPnt;
            public Point3d edPnt;
            public double bulge;

            public Arc2Bulge()
            {
                stPnt = new Point3d();
                edPnt = new Point3d();
                bulge = 0.0;
            }
        }

        /// <summary>
        /// Result of SmArc3Pnts: radPnt is the circle centre, and the ends are ordered so that the
        /// arc runs counterclockwise from stPnt to edPnt. All three stay at the origin when no
        /// centre is found.
        /// </summary>
        public class Arc3Pnts
        {
            public Point3d stPnt;
            public Point3d radPnt;
            public Point3d edPnt;

            public Arc3Pnts()
            {
                stPnt = new Point3d();
                radPnt = new Point3d();
                edPnt = new Point3d();
            }
        }
        
        public static double DTR(double angle)
        {
            // convert degrees to radians
            return (Math.PI * (angle / 180.0));
        }

        public static double RTD(double angle)
        {
            // convert radians to degrees
            return angle * 180.0 / Math.PI;
        }

        /// <summary>
        /// Recursively adds or subtracts 2π until the value lies in [0, 2π). For example, -π/2
        /// becomes 3π/2 and 5π becomes π. Each step removes one turn, so the recursion depth grows
        /// with the number of turns.
        /// </summary>
        public static double NormR(double angle)
        {
            if (angle < 0.0)
            {
                return NormR(angle + 2 * Math.PI);
            }
            else if (angle >= 2 * Math.PI)
            {
                return NormR(angle - 2 * Math.PI);
            }
            else
            {
                // result is the angle between 0 and 2pi radians
                return angle;
            }
        }

        /// <summary>
        /// VIEWTWIST is added directly to the radian angle. The angle is kept if the sum lies in
        /// the band from 280° through zero to 100°, and otherwise the opposite direction is
        /// returned. Example: 120° with no twist falls outside the band and becomes 300°.
        /// </summary>
        public static double LATR(double angle)
        {
            object obj = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWTWIST");
            angle = NormR(angle);
            double tw = (double)obj;
            double delta = DTR(10);
            if ((NormR(angle + tw) <= Math.PI / 2 + delta) || (((3 * Math.PI / 2) + delta) <= NormR(angle + tw)))
            {
                return angle;
            }
            else
            {
                return NormR(angle + Math.PI);
            }
        }


        /// <summary>
        /// Counterclockwise sweep from sangle to eangle, assuming both are already in [0, 2π);
        /// equal angles give 0 rather than a full turn. Example: 350° to 10° gives 2π + 10° − 350°
        /// = 20°.
        /// </summary>
        public static double AATR(double sangle, double eangle)
        {
            if (sangle < eangle)
            {
                return eangle - sangle;
            }
            else if (eangle < sangle)
            {
                return 2 * Math.PI + eangle - sangle;
            }
            return 0.0;
        }

        /// <summary>
        /// A negative precision rounds to tens, hundreds and so on. For Round(1234, -2): 1234/100 =
        /// 12.34, which rounds to 12 and gives 1200. Math.Round's default midpoint-to-even rule
        /// applies, so Round(2.5, 0) is 2.
        /// </summary>
        public static double Round(double number, int precision)
        {
            double d = Math.Pow(10, Math.Abs(precision));
            if (precision < 0)
            {
                double p = number / d;
                double r = Math.Round(p, 0);
                return r * d;
            }
            else
            {
                return Math.Round(number, precision);
            }
        }

        /// <summary>
        /// Truncates toward zero at the given precision instead of rounding. For Fix(-1.27, 1) the
        /// whole part is −1 and the fraction −0.27 becomes −2.7, truncated to −2, so the result is
        /// −1.2. Fix(1789, -2) gives 1700.
        /// </summary>
        public static double Fix(double number, int precision)
        {
            double d = Math.Pow(10, Math.Abs(precision));
            double n, f;
            if (precision < 0)
            {
                n = number / d;
                f = Math.Truncate(n);
                return f * d;
            }
            else if (precision == 0)
            {
                return Math.Truncate(number);
            }
            else
            {
                n = Math.Truncate(number);
                f = number - n;
                double t = Math.Truncate(f * d);
                t = t / d;
                return (n + t);
            }
        }

        // for angle
        public static double RTRnd(double ang)
        {
            // to real deg
            ang = RTD(NormR(ang));
            // The normalised angle is split into whole degrees, whole minutes and fractional
            // seconds, then rounded by AUPREC. A value of 0 gives the nearest degree, 1 or 2 the
            // nearest minute, and 3 and above seconds to AUPREC − 4 decimals, with 3 treated as 4
            // so that seconds become whole.
            double dAng = Fix(ang, 0);  //real degree
            double mAng = (ang - dAng) * 60;
            double sAng = (mAng - Fix(mAng, 0)) * 60;
            mAng = Fix(mAng, 0);//real minites
            // AUPREC is unboxed as short, the type of the returned object, because unboxing it
            // straight to int would throw.
            int AngPrec = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("AUPREC"); 

            if (AngPrec == 0)
            {
                // Rounding here looks at minutes only: 10.51° has 30.6 minutes, whole 30, so the
                // result is 11°. Anything from 359.5° up becomes 360°, which returns 2π without
                // renormalising.
                return DTR((30 <= mAng) ? dAng + 1.0 : dAng);
            }
            else if (AngPrec > 2)
            {
                if (AngPrec == 3)
                {
                    // xx.xxx -> xx.xxxx
                    AngPrec = 4;
                }
                // No carry is needed here because seconds are added back as a decimal fraction, so
                // seconds rounded up to 60 simply add one minute.
                return DTR(dAng + (mAng + Round(sAng,AngPrec - 4) / 60.0) / 60.0);
            }
            else
            {
                // For the nearest minute, 30 or more seconds rounds the minute up, and a minute
                // reaching 60 carries into the degree, so 12°59'45" becomes 13°00'.
                if (30 <= sAng)
                {
                    mAng++;
                }
                if (60 == mAng)
                {
                    dAng++;
                    mAng = 0.0;
                }
                return DTR(dAng + mAng / 60.0);
            }
        }
        /// <summary>
        /// The comparison is inclusive, so a difference exactly equal to fuzz counts as equal.
        /// </summary>
        public static bool SmEqual(double dbl1, double dbl2, double fuzz)
        {
            double v = Math.Abs(dbl1 - dbl2);
            return v <= fuzz;
        }

        /// <summary>
        /// Returns 0 when num, rounded to precision, is a whole number within a tolerance one place
        /// finer (fixed at 1e-9 above 8 places), and otherwise returns precision unchanged.
        /// Example: NumDP(2.0004, 3) rounds to 2.0, which matches its floor within 1e-4, so the
        /// result is 0; NumDP(2.5, 2) returns 2.
        /// </summary>
        public static int NumDP(double num, int precision) 
        {
            double dReal = Round(num, precision);
            double dFuzzy;

            if (precision <= 8)
            {
                dFuzzy = Math.Pow(10.0, (-1.0 - ((double)precision)));
            }
            else
            {
                dFuzzy = 0.000000001;
            }

            double dCeiling = Math.Floor(dReal);

            if (SmEqual(dReal, dCeiling, dFuzzy))
            {
                return 0;
            }
            return precision;
        }

        /// <summary>
        /// A positive bulge runs counterclockwise from stPnt to edPnt and a negative one clockwise,
        /// and |bulge| times half the chord is the sagitta. When round is true, the end angles are
        /// snapped to AUPREC through RTRnd, which changes delta, length, tangent and midPnt but not
        /// the centre.
        /// </summary>
        public static SMMath.Bulge2Arc SmBulge2Arc(Point3d stPnt, Point3d edPnt, double bulge, bool round)
        {
            SMMath.Bulge2Arc bl = new SMMath.Bulge2Arc();
            stPnt = SMPoints.XYZ2XY(stPnt);
            edPnt = SMPoints.XYZ2XY(edPnt);
            double L = stPnt.DistanceTo(edPnt);
            double chord_brg = SMPoints.Angle(stPnt, edPnt);
            double dSlash = Math.Abs(bulge * L / 2.0);
            // R = (4s² + L²) / 8s follows from s = R − √(R² − (L/2)²). Example: bulge 1 on a chord
            // of 2 gives s = 1 and R = 1, a half circle. A zero bulge makes s 0, so R is not
            // finite.
            double R = (4.0 * dSlash * dSlash + L * L) / (8.0 * dSlash);
            Point3d midPnt = SMPoints.Polar(stPnt, chord_brg, L / 2.0);
            Point3d rPnt;
            // The centre is offset from the chord midpoint along the perpendicular by s − R. This
            // is negative for a minor arc, which puts the centre on the side away from the arc;
            // for bulge 1 it is 0 and the centre is the midpoint.
            if (0.0 < bulge)
            {
                rPnt = SMPoints.Polar(midPnt, chord_brg - SMMath.DTR(90.0), dSlash - R);
            }
            else
            {
                rPnt = SMPoints.Polar(midPnt, chord_brg + SMMath.DTR(90.0), dSlash - R);
            }
            double sAngle = round ? SMMath.RTRnd(SMPoints.Angle(rPnt, stPnt)) : SMPoints.Angle(rPnt, stPnt);
            double eAngle = round ? SMMath.RTRnd(SMPoints.Angle(rPnt, edPnt)) : SMPoints.Angle(rPnt, edPnt);
            // Sweeping from start to end for a positive bulge and from end to start for a negative
            // one makes delta the included angle either way.
            double delta = 0.0 < bulge ? SMMath.AATR(sAngle, eAngle) : SMMath.AATR(eAngle, sAngle);

            // The arc's midpoint lies half the sweep past whichever end the counterclockwise sweep
            // starts from.
            Point3d arc_pnt = 0.0 < bulge ? SMPoints.Polar(rPnt, sAngle + delta / 2.0, R) : SMPoints.Polar(rPnt, eAngle + delta / 2.0, R);

            double length = delta * R;
            double tangent;

            // R·tan(delta/2) is used only below a half circle; at π (within 1e-8) and beyond, the
            // tangent is set to 0 because tan(delta/2) is unbounded or negative there.
            if (SmEqual(delta, Math.PI, 0.00000001))
            {
                tangent = 0.0;
            }
            else if (delta < Math.PI)
            {
                tangent = R * Math.Tan(delta / 2.0);
            }
            else
            {
                tangent = 0.0;
            }
            // DIMALTF, read as a double, multiplies radius, length and chord, and the alternate
            // tangent is recomputed from the scaled radius.
            double altDF = (double)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DIMALTF");
            double radiusAlt = R * altDF;
            double lengthAlt = length * altDF;
            double chordLengthAlt = L * altDF;
            double tangentAlt = delta < Math.PI ? radiusAlt * Math.Tan(delta / 2.0) : 0.0;

            bl.delta = delta;
            bl.radius = R;
            bl.length = length;
            bl.tangent = tangent;
            bl.chordLength = L;
            bl.chordBearing = chord_brg;
            bl.radPnt = rPnt;
            bl.radiusAlt = radiusAlt;
            bl.lengthAlt = lengthAlt;
            bl.tangentAlt = tangentAlt;
            bl.chordLengthAlt = chordLengthAlt;
            bl.midPnt = arc_pnt;
            return bl;
        }

        /// <summary>
        /// The bulge is tan(sweep/4) of the counterclockwise sweep, so it is never negative: a 90°
        /// sweep gives about 0.4142 and 180° gives 1. Equal angles give a bulge of 0, not a full
        /// circle.
        /// </summary>
        public static SMMath.Arc2Bulge SmArc2Bulge(double startAng, double endAng, Point3d rtPnt, double radius)
        {
            SMMath.Arc2Bulge arc2polyline = new SMMath.Arc2Bulge();
            double angle = SMMath.AATR(startAng, endAng);
            Point3d sPnt = SMPoints.Polar(rtPnt, startAng, radius);
            Point3d ePnt = SMPoints.Polar(rtPnt, endAng, radius);
            double bulge = Math.Tan(angle / 4.0);
            arc2polyline.stPnt = sPnt;
            arc2polyline.edPnt = ePnt;
            arc2polyline.bulge = bulge;
            return arc2polyline;
        }

        public static SMMath.Arc3Pnts SmArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
        {
            SMMath.Arc3Pnts arc3pnts = new SMMath.Arc3Pnts();
            stPnt = SMPoints.XYZ2XY(stPnt);
            midPnt = SMPoints.XYZ2XY(midPnt);
            edPnt = SMPoints.XYZ2XY(edPnt);
            double ang_1 = SMPoints.Angle(stPnt, midPnt);
            double ang_2 = SMPoints.Angle(midPnt, edPnt);
            double ang_3;
            // The centre is where the perpendicular bisectors of the two chords cross. Each
            // bisector is passed to SMPoints.Inters as its chord midpoint plus a point 100 units
            // along the normal.
            Point3d midpnt1 = SMPoints.Polar(stPnt, ang_1, stPnt.DistanceTo(midPnt) / 2.0);
            Point3d temppnt1 = SMPoints.Polar(midpnt1, ang_1 + (Math.PI / 2), 100.0);
            Point3d midpnt2 = SMPoints.Polar(midPnt, ang_2, midPnt.DistanceTo(edPnt) / 2.0);
            Point3d temppnt2 = SMPoints.Polar(midpnt2, ang_2 + (Math.PI / 2), 100.0);
            Point3d centPnt;
            bool rslt = SMPoints.Inters(midpnt1, temppnt1, midpnt2, temppnt2, out centPnt);
            // If Inters reports no crossing, the result keeps its origin defaults.
            if (rslt)
            {
                ang_1 = SMPoints.Angle(centPnt, stPnt);
                ang_2 = SMPoints.Angle(centPnt, midPnt);
                ang_3 = SMPoints.Angle(centPnt, edPnt);
                double delta_1 = SMMath.AATR(ang_1, ang_2);
                double delta_2 = SMMath.AATR(ang_2, ang_3);
                double delta_3 = SMMath.AATR(ang_1, ang_3);
                // Going counterclockwise from the start passes the middle point first exactly when
                // the two partial sweeps add up to the whole within 1e-4. For 0°, 90°, 180° the
                // sweeps give 90 + 90 = 180 and the order is kept; for 180°, 90°, 0° they give 270
                // + 270 ≠ 180, so the ends are swapped.
                if (SMMath.SmEqual(delta_1 + delta_2, delta_3, 0.0001))
                {
                    arc3pnts.stPnt = stPnt;
                    arc3pnts.edPnt = edPnt;
                    arc3pnts.radPnt = centPnt;
                }
                else
                {
                    arc3pnts.stPnt = edPnt;
                    arc3pnts.edPnt = stPnt;
                    arc3pnts.radPnt = centPnt;
                }
            }
            return arc3pnts;
        }

        public static double SmMax(params double[] nums)
        {
            // Starting from double.MinValue means an empty argument list returns double.MinValue.
            double result = double.MinValue;
            for (int i = 0; i < nums.Length; i++)
                result = Math.Max(result, nums[i]);
            return result;
        }

        public static double SmAngle(Point3d pt1, Point3d pt2)
        {
            double angle;
            // The angle of pt1→pt2 is measured in a plane built from the current UCS origin and
            // its X and Y axes, so the result follows the user's UCS rather than world XY.
            Matrix3d curUCS = Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            CoordinateSystem3d curSystem = curUCS.CoordinateSystem3d;
            Plane plane = new Plane(curSystem.Origin, curSystem.Xaxis, curSystem.Yaxis);
            angle = (pt2 - pt1).AngleOnPlane(plane);
            return angle;
        }
    }
}
