/*
 * Holds StaElv, a station and an elevation stored as two public doubles, which are set by the
 * two-argument constructor or left at zero by the empty one.
 */
namespace VellaVo.ACADTools
{
    public class Civil3DData
    {
        /// <summary>
        /// A class to hold Station Elevation
        /// </summary>
        public class StaElv
        {
            public double station;
            public double elevation;

            public StaElv(double sta, double elv)
            {
                station = sta;
                elevation = elv;
            }
            public StaElv()
            {
                station = 0;
                elevation = 0;
            }
        }

    }

}
