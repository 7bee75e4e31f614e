/*
 * Static shortcuts to the active drawing's AutoCAD editor for printing formatted command-line
 * messages, prompting for a line of text, reading the current UCS matrix and regenerating the
 * display.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Runtime;
namespace VellaVo.ACADTools
{
    public class EditorUtils
    {
        /// <summary>
        /// This is looked up on every access, so each call acts on whichever document is active at
        /// that moment.
        /// </summary>
        private static Editor Editor => Application.DocumentManager.MdiActiveDocument.Editor;

        public static void Write(string msg, params object[] parameter)
        {
            Editor.WriteMessage(msg, parameter);
        }

        // Example: EditorUtils.PromptForString(“Type text: ”)
        public static string PromptForString(string prompt)
        {
            string txt = string.Empty;
            PromptStringOptions pso = new PromptStringOptions(prompt)
            {
                AllowSpaces = true
            };
            PromptResult result = Editor.GetString(pso);
            // Any status other than OK, such as a cancelled prompt, returns the empty string, the
            // same result as blank input.
            if (result.Status == PromptStatus.OK) 
            { 
                txt = result.StringResult; 
            }
            return txt;
        }

        public static Matrix3d CurrentUserCoordinateSystem()
        {
            return Editor.CurrentUserCoordinateSystem;
        }

        public static void Regen()
        {
            Editor.Regen();
        }
    }
}
