using System;

using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Colors;

namespace VellaVo.BCTools
{
    class Utils
    {
        public static ObjectIdCollection AddToModelSpace(params Entity[] list)
        {
            ObjectIdCollection createdIds = new ObjectIdCollection();
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tMgr = db.TransactionManager;

            using (Transaction acTrans = tMgr.StartTransaction())
            {

                BlockTable acBlkTbl;
                acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (acBlkTbl == null) throw new System.NullReferenceException("blockTable == null");

                BlockTableRecord acBlkTblRec;
                acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                if (acBlkTblRec == null) throw new System.NullReferenceException("blockTableRecord == null");

                foreach (Entity e in list)
                {
                    if (e != null)
                    {
                        createdIds.Add(acBlkTblRec.AppendEntity(e));
                        acTrans.AddNewlyCreatedDBObject(e, true);
                    }
                }
                acTrans.Commit();
            }
            return createdIds;
        }


        public static Matrix3d worldToEye(ViewTableRecord view)
        {
            return (Matrix3d.WorldToPlane(view.ViewDirection)
                        * Matrix3d.Displacement(Point3d.Origin - view.Target)
                        * Matrix3d.Rotation(view.ViewTwist, view.ViewDirection, view.Target));

        }

        public static double degToRad(double deg)
        {
            return deg * System.Math.PI / 180.0;
        }

        public static Color GetColor(short colorIndex)
        {
            Color color = Color.FromColorIndex(ColorMethod.ByAci, 256);
            if (colorIndex >= 0 && colorIndex <= 256)
            {
                color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
            }
            return color;
        }

        // Utility Functions for Vertical Curve

        public static double CalcVCRadius (
                                double iStation,
                                double iElevation,
                                double PVIStation,
                                double PVIElevation,
                                double oStation,
                                double oElevation,
                                double vcLength)
        {
            double num = 0.0;
            double num1 = (PVIElevation - iElevation) / (PVIStation - iStation);
            double num2 = (oElevation - PVIElevation) / (oStation - PVIStation);
            if (System.Math.Abs(num2 - num1) > 0)
            {
                num = System.Math.Abs(vcLength / (num2 - num1));
            }
            return num;
        }

        public static double CalcVCRadius (
                                double iStation1,
                                double iElevation1,
                                double eStation1,
                                double eElevation1,
                                double iStation2,
                                double iElevation2,
                                double eStation2,
                                double eElevation2,
                                double vcLength)
        {
            double num = 0.0;
            double num1 = (eElevation1 - iElevation1) / (eStation1 - iStation1);
            double num2 = (eElevation2 - iElevation2) / (eStation2 - iStation2);
            if (System.Math.Abs(num2 - num1) > 0)
            {
                num = System.Math.Abs(vcLength / (num2 - num1));
            }
            return num;
        }

    }

}
