/*
 * Registers the smSelectCivil command, which lets the user pick one object in the current space
 * and prints its Civil type on the command line. Each selected object is opened read-only inside a
 * transaction and run through a chain of type tests. The first test that matches sets the printed
 * message, and an object that matches none is reported as not being a Civil object.
 */
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Bricscad.Civil;
using Bricscad.EditorInput;

namespace VellaVo.BCTools
{
    public class Command_Test
    {
        [CommandMethod("smSelectCivil")]
        public void smSelectCivil()
        {
            Editor ed;
            var docs = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect a Civil object: ";
            // These three options limit the prompt to a single pick and reject objects outside the
            // current space, so the loop below normally sees one object.
            pso.SinglePickInSpace = true;
            pso.SingleOnly = true;
            pso.RejectObjectsFromNonCurrentSpace = true;
            PromptSelectionResult psr = ed.GetSelection(pso);
            string message;

            // A cancelled or empty selection skips everything and prints nothing.
            if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (SelectedObject so in psr.Value)
                    {
                        DBObject dbobj = tr.GetObject(so.ObjectId, OpenMode.ForRead);
                        // This default text stays when no type test below matches, so any ordinary
                        // entity is reported this way.
                        message = "not a BricsCAD Civil object";
                        ObjectId ID = dbobj.ObjectId;
                        // The tests run top to bottom, and only the first one that succeeds sets
                        // the message.
                        if (dbobj is TinSurface)
                        {
                            message = "BricsCAD TinSurface";
                        }
                        else if (dbobj is TinVolumeSurface)
                        {
                            message = "BricsCAD TinVolumeSurface";
                        }
                        else if (dbobj is Grading)
                        {
                            message = "BricsCAD Grading";
                        }
                        else if (dbobj is Alignment3d)
                        {
                            Alignment3d align3D = (Alignment3d)tr.GetObject(ID, OpenMode.ForRead);
                            string name = align3D.Name;
                            message = "BricsCAD Alignment3d";
                        }
                        else if (dbobj is AlignmentHorizontal)
                        {
                            AlignmentHorizontal hal = (AlignmentHorizontal)tr.GetObject(ID, OpenMode.ForRead);
                            string name = hal.Name;
                            message = "BricsCAD AlignmentHorizontal";
                        }
                        else if (dbobj is AlignmentVertical)
                        {
                            AlignmentVertical val = (AlignmentVertical)tr.GetObject(ID, OpenMode.ForRead);
                            string name = val.Name;
                            message = "BricsCAD AlignmentVertical";
                        }
                        else if (dbobj is AlignmentView)
                        {
                            AlignmentView aval = (AlignmentView)tr.GetObject(ID, OpenMode.ForRead);
                            message = "BricsCAD AlignmentView";
                        }
                        else if (dbobj is Point)
                        {
                            message = "BricsCAD Civil Point";
                        }
                        // Prints one line for each selected object, each starting on a new line.
                        ed.WriteMessage("\nSelected object is " + message);
                    }
                    // Committing ends the read-only transaction; nothing was opened for write, so
                    // no drawing data changes.
                    tr.Commit();
                }
            }
        }
    }
}
