/*
 * Static helpers for drawing and road-design work. One appends entities to the model space of the
 * working database inside its own transaction. Others build a world-to-view transform, convert
 * degrees to radians, map an index to an ACI color and compute the ratio of a vertical curve's
 * length to the change in grade between its tangents.
 */
using Teigha.Geometry;
using Teigha.DatabaseServices;
using System;

namespace VellaVo.BCTools
{
   class Utils
   {
       
        /// <summary>
        /// Opens the block table for reading and model space for writing, appends each non-null
        /// entity, registers it and commits. Null entries are skipped, so the result can hold fewer
        /// ids than entities passed, and an empty list returns an empty collection.
        /// </summary>
        public static ObjectIdCollection AddToModelSpace(params Entity[] list)
        {
            ObjectIdCollection entIds = new ObjectIdCollection();
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (bt == null) throw new NullReferenceException("blockTable == null");
                BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                if (btr == null) throw new NullReferenceException("blockTableRecord == null");
                foreach (var item in list)
                {
                    if (item != null)
                    {
                        entIds.Add(btr.AppendEntity(item));
                        // Registers the appended entity with the transaction so it is committed
                        // with it.
                        trans.AddNewlyCreatedDBObject(item, true);
                    }
                }
                trans.Commit();
            }
            return entIds;
        }
        /// <summary>
        /// Applied right to left: rotate by the view twist about the target, move the target to the
        /// origin, then project onto the plane normal to the view direction.
        /// </summary>
        public static Matrix3d worldToEye(ViewTableRecord view)
        {
            return Matrix3d.WorldToPlane(view.ViewDirection)*
            Matrix3d.Displacement(Point3d.Origin - view.Target) *
            Matrix3d.Rotation(view.ViewTwist, view.ViewDirection, view.Target);
        }
        public static double degToRad(double deg)
        { 
                // For example, 180 gives π and 90 gives π/2.
                return deg * Math.PI / 180; 
        }

        /// <summary>
        /// Indices 0 through 256 map straight to ACI, where 0 is ByBlock and 256 is ByLayer; any
        /// other value, such as -1 or 300, falls back to ByLayer.
        /// </summary>
        public static Teigha.Colors.Color GetColor(short colorIndex)
        {
            Teigha.Colors.Color byLayerColor = Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci,256);
            if (colorIndex >= 0 && colorIndex <= 256)
            {
               return Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, colorIndex);
            }
            else
            {
                return byLayerColor;
            }
         }
        /// <summary>
        /// Grades are rise over run from start to PVI and from PVI to end, and the result is length
        /// over the absolute grade change. For example, g1 = 0.02 and g2 = -0.01 with length 100
        /// give 100/0.03 ≈ 3333.3. Equal grades return 0, and equal stations make a grade infinite
        /// or NaN.
        /// </summary>
        public static double CalcVCRadius(double iStation, double iElevation, double PVIStation,double PVIElevation, double oStation, double oElevation, double vcLength)
        { 
            double r = 0;
            // calculate rate of change entry
            double g1 = (PVIElevation - iElevation) / (PVIStation - iStation);
            // calculate rate of change exit
            double g2 = (oElevation - PVIElevation) / (oStation - PVIStation);
            // radius of quadratic curve is vc length/ change in grade
            if (Math.Abs(g2-g1)>0)
            { r = Math.Abs(vcLength/(g2 - g1)); }
            return r;
        }
        /// <summary>
        /// Same ratio, but each grade comes from the start and end points of its own tangent
        /// instead of a shared PVI.
        /// </summary>
        public static double CalcVCRadius(double iStation1, double iElevation1, double eStation1, double eElevation1,
            double iStation2, double iElevation2, double eStation2,double eElevation2, double vcLength)
        {
            double r = 0;
            // calculate rate of change entry for first alignment
            double g1 = (eElevation1 - iElevation1) / (eStation1 - iStation1);
            // calculate rate of change entry for second alignment
            double g2 = (eElevation2 - iElevation2) / (eStation2 - iStation2);
            // radius of quadratic curve is vc length/ change in grade
            if (Math.Abs(g2 - g1) > 0)
            { r = Math.Abs(vcLength / (g2 - g1)); }
            return r;
        }
    }
}
