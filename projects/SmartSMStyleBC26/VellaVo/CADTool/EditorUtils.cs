/*
 * Static wrappers over the active document's editor for printing messages, prompting for a string
 * that may contain spaces, reading the current UCS matrix and regenerating the view.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace VellaVo.CADTool
{
    public class EditorUtils
    {
        public static void Write(string msg, params object[] parameter)
        {
            _editor.WriteMessage(msg, parameter);
        }

        /// <summary>
        /// The result is empty unless the prompt ends with OK. A cancel and an empty entry
        /// therefore look the same to the caller.
        /// </summary>
        public static string PromptForString(string prompt)
        {
            string s = string.Empty;
            PromptStringOptions promptStringOptions = new PromptStringOptions(prompt);
            promptStringOptions.AllowSpaces = true;
            PromptResult promptResult = _editor.GetString(promptStringOptions);
            if (promptResult.Status == PromptStatus.OK)
            {
                s = promptResult.StringResult;
            }
            return s;
        }

        public static Matrix3d CurrentUserCoordinateSystem()
        {
            return _editor.CurrentUserCoordinateSystem;
        }
        public static void Regen()
        {
            _editor.Regen();
        }

        /// <summary>
        /// This is looked up again on every access, so each call goes to whichever document is
        /// active at that moment.
        /// </summary>
        private static Editor _editor => Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

    }
}
