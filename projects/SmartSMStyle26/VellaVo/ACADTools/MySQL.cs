/*
 * Exposes an AutoLISP function that takes fourteen strings and uses the first five to build a
 * MySQL connection string. It checks that connection by opening and closing it, then inserts one
 * row holding the other nine values and the current local time into the table named by the third
 * argument. Each argument is copied into a static field, so the values stay set until the next
 * successful parse overwrites them. The returned integer is a progress marker: 0 for rejected
 * arguments, 5 after the insert, and otherwise the last step reached before an exception was
 * caught.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace VellaVo.ACADTools
{
    internal class MySQL
    {
        static readonly string dbName = "example_authorization";
        /// <summary>
        /// This is only the default; SmGetAuthorization rebuilds it from the LISP arguments before
        /// opening any connection, keeping just dbName.
        /// </summary>
        static string myConnString = "Persist Security Info=False;database=" + dbName + ";server=localhost;user id=root;pwd=;";
        /// <summary>
        /// These hold the first five arguments; name is the target table rather than the database,
        /// and code supplies the pwd value.
        /// </summary>
        static string address = "";
        static string port = "";
        static string name = "";
        static string user = "";
        static string code = "";

        /// <summary>
        /// These hold arguments six to fourteen, which are inserted into the columns of the same
        /// names.
        /// </summary>
        static string txtLoginName = "";
        static string txtWorkstation = "";
        static string txtCompany = "";
        static string txtSerialNumber = "";
        static string txtProduct = "";
        static string txtCADVersion = "";
        static string txtCADType = "";
        static string txtNote1 = "";
        static string txtNote2 = "";

        /// <summary>
        /// Registered as an AutoLISP function, so it is called from LISP with exactly fourteen
        /// strings in the order listed in the error messages, and the int is handed back to LISP.
        /// </summary>
        [LispFunction("smGetAuthorization")]
        public static int SmGetAuthorization(ResultBuffer resBuf)
        {
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acDed = acDoc.Editor;
            int iRet = 0;

            // A null buffer is reported as too few arguments and returns 0 before AsArray is
            // called.
            if (resBuf == null)
            {
                acDed.WriteMessage("\nError: too few arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                return iRet;
            }

            Array acArray = resBuf.AsArray();

            if (acArray.Length < 14)
            {
                acDed.WriteMessage("\nError: too few arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                return iRet;
            }

            if (acArray.Length > 14)
            {
                acDed.WriteMessage("\nError: too many arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                return iRet;
            };
            TypedValue[] acTypValAr = resBuf.AsArray();

            for (int iLoopCnt = 0; iLoopCnt < 14; iLoopCnt++)
            {
                // Each value must carry the LISP text type code. The first non-string returns 0
                // before any field is assigned, so the previous call's values remain.
                if (acTypValAr[iLoopCnt].TypeCode != (Int16)(LispDataType.Text))
                {
                    acDed.WriteMessage("\nError. All arguments are not strings: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ");
                    return iRet;
                }
            }

            try
            {
                // From here iRet is raised before each step, and the bare catch returns whatever
                // it holds. For example, a refused connection throws inside the first Open and
                // yields 8, while a failing insert yields 4.
                iRet = 1;

                // user parameters
                address = Convert.ToString(((TypedValue)acArray.GetValue(0)).Value);
                port = Convert.ToString(((TypedValue)acArray.GetValue(1)).Value);
                name = Convert.ToString(((TypedValue)acArray.GetValue(2)).Value);
                user = Convert.ToString(((TypedValue)acArray.GetValue(3)).Value);
                code = Convert.ToString(((TypedValue)acArray.GetValue(4)).Value);

                txtLoginName = Convert.ToString(((TypedValue)acArray.GetValue(5)).Value);
                txtWorkstation = Convert.ToString(((TypedValue)acArray.GetValue(6)).Value);
                txtCompany = Convert.ToString(((TypedValue)acArray.GetValue(7)).Value);
                txtSerialNumber = Convert.ToString(((TypedValue)acArray.GetValue(8)).Value);
                txtProduct = Convert.ToString(((TypedValue)acArray.GetValue(9)).Value);
                txtCADVersion = Convert.ToString(((TypedValue)acArray.GetValue(10)).Value);
                txtCADType = Convert.ToString(((TypedValue)acArray.GetValue(11)).Value);
                txtNote1 = Convert.ToString(((TypedValue)acArray.GetValue(12)).Value);
                txtNote2 = Convert.ToString(((TypedValue)acArray.GetValue(13)).Value);


                // connection string
                myConnString = "Persist Security Info=False;database=" + dbName + ";server=" + address + ";port=" + port + ";user id=" + user + ";pwd=" + code + ";";
                // query to check if connection is successful
                iRet = 6;
                MySqlConnection conn = new MySqlConnection(myConnString);
                iRet = 7;
                string myQuery = "SHOW TABLES";
                MySqlCommand myComm = new MySqlCommand(myQuery, conn);

                iRet = 8;
                conn.Open();
                iRet = 2;
                // If the state is not Open, iRet stays 2 and execution still continues to the
                // insert.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    iRet = 3;
                }


                // query to insert new row
                DateTime dtEntered = DateTime.Now;
                // The local time is sent to the server as a formatted string parameter, not as a
                // DateTime.
                string dtEnteredStr = string.Format("{0:yyyy-MM-dd HH:mm:ss}", dtEntered);

                // A table name cannot be a parameter, so it is written as a backtick-quoted
                // identifier with each embedded backtick doubled, while every row value goes
                // through an @ parameter.
                string queryNewRow = "INSERT INTO `" + name.Replace("`", "``") + "` (txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2, dtEntered) VALUES (@txtLoginName, @txtWorkstation, @txtCompany, @txtSerialNumber, @txtProduct, @txtCADVersion, @txtCADType, @txtNote1, @txtNote2, @dtEntered)";

                iRet = 4;
                myComm = new MySqlCommand(queryNewRow, conn);
                myComm.Parameters.AddWithValue("@txtLoginName", txtLoginName);
                myComm.Parameters.AddWithValue("@txtWorkstation", txtWorkstation);
                myComm.Parameters.AddWithValue("@txtCompany", txtCompany);
                myComm.Parameters.AddWithValue("@txtSerialNumber", txtSerialNumber);
                myComm.Parameters.AddWithValue("@txtProduct", txtProduct);
                myComm.Parameters.AddWithValue("@txtCADVersion", txtCADVersion);
                myComm.Parameters.AddWithValue("@txtCADType", txtCADType);
                myComm.Parameters.AddWithValue("@txtNote1", txtNote1);
                myComm.Parameters.AddWithValue("@txtNote2", txtNote2);
                myComm.Parameters.AddWithValue("@dtEntered", dtEnteredStr);
                // The earlier check closed the same connection object, so it must be opened again
                // before the insert runs.
                conn.Open();

                // ExecuteReader runs the INSERT, and the reader is closed straight away so that
                // the connection can be closed.
                MySqlDataReader reader = myComm.ExecuteReader();
                reader.Close();

                conn.Close();
                iRet = 5;
            }
            catch
            {
                return iRet;
            }

            return iRet;
        }
    }
}
