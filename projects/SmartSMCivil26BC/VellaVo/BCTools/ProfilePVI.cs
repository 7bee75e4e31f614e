/*
 * Defines a plain data record for one PVI of a vertical profile, nested inside an otherwise empty
 * outer class. It holds start and end stations with their elevations, a vertical curve length, and
 * separate numeric element ids for a tangent and a curve.
 */
namespace VellaVo.BCTools
{
    public class ProfilePVI
    {
        public class PVI
        {
            public double startStation;
            public double startElevation;
            public double endStation;
            public double endElevation;
            public double verticalCurvelength;
            public ulong tangentElementId;
            public ulong curveElementId;

            public PVI(double sSta, double sElv, double eSta, double eElv, double VCLen)
            {
                startStation = sSta;
                startElevation = sElv;
                endStation = eSta;
                endElevation = eElv;
                verticalCurvelength = VCLen;
                // Ids that are not supplied default to 0, the same value the parameterless
                // constructor leaves.
                tangentElementId = 0;
                curveElementId = 0;
            }
            public PVI(double sSta, double sElv, double eSta, double eElv, double VCLen, ulong tangentId, ulong curveId)
            {
                startStation = sSta;
                startElevation = sElv;
                endStation = eSta;
                endElevation = eElv;
                verticalCurvelength = VCLen;
                tangentElementId = tangentId;
                curveElementId = curveId;
            }
            /// <summary>
            /// Produces an all-zero record, including a zero vertical curve length.
            /// </summary>
            public PVI()
            {
                startStation = 0;
                startElevation = 0;
                endStation = 0;
                endElevation = 0;
                verticalCurvelength = 0;
                tangentElementId = 0;
                curveElementId = 0;
            }
        }
    }
}
