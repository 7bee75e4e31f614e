/*
 * Holds plain data for one horizontal alignment segment: two 2D end points, a radius, an arc
 * direction string and a numeric element id. The data sits in a nested class inside an otherwise
 * empty outer class, and the constructors only copy their arguments into the fields.
 */
using Teigha.Geometry;

namespace VellaVo.BCTools
{
    public class AlignmentSegments
    {
        public class Segment
        {
            public string arcDirection;
            public ulong elementId;
            public Point2d startPoint = new Point2d();
            public Point2d endPoint = new Point2d();
            public double radius = 0;

            public Segment(Point2d sPt, Point2d ePt, double rad, string dir)
            {
                startPoint = sPt;
                endPoint = ePt;
                radius = rad;
                arcDirection = dir;
                // Without an element id the segment carries 0 in elementId, the same value the
                // parameterless constructor uses.
                elementId = 0;
            }
            public Segment(Point2d sPt, Point2d ePt, double rad, string dir, ulong eId)
            {
                startPoint = sPt;
                endPoint = ePt;
                radius = rad;
                arcDirection = dir;
                elementId = eId;
            }
            public Segment()
            {
                startPoint = new Point2d();
                endPoint = new Point2d();
                radius = 0;
                arcDirection = "";
                elementId = 0;
            }
        }
    }
}
