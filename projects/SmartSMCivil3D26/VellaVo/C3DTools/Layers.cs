/*
 * Two commands read and rewrite the pipe entry of the drawing's Civil 3D object layer settings.
 * SM_LAYPIPEGET prints the layer name currently assigned to pipes. SM_LAYPIPESET points that entry
 * at a fixed layer name with a suffix modifier and leaves it locked. Both work inside a
 * transaction on the working database and commit it.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using System;
using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    class Layers
    {
        [CommandMethod("SM_LAYPIPEGET")]
        public void smLayPipeGet()
        {
            CivilDocument doc = CivilApplication.ActiveDocument;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                SettingsDrawing settingsDraw = doc.Settings.DrawingSettings;
                // Only the base layer name is reported; the modifier and lock state are not shown.
                string pipeLayerName = settingsDraw.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).LayerName;
                EditorUtils.Write("\nDrawing Settings - Object Layers - Pipe Layer Name : " + pipeLayerName);
                tr.Commit();
            }
        }

        [CommandMethod("SM_LAYPIPESET")]
        public void smLayPipeSet()
        {
            CivilDocument doc = CivilApplication.ActiveDocument;
            // Fixed target layer; the command takes no input, so using another layer means editing
            // this value.
            string newLayerName = "G-PIPE-COOL";
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                SettingsDrawing settingsDraw = doc.Settings.DrawingSettings;
                SettingsObjectLayers settingsObjectLayers = settingsDraw.ObjectLayerSettings;
                // The setting is unlocked before the modifier and layer name are assigned, and it
                // is locked again as the last step so it ends up locked.
                settingsObjectLayers.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).Locked = false;
                settingsObjectLayers.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).Modifier = ObjectLayerModifierType.Suffix;
                // With the suffix modifier, the value "-*" goes after the base layer name.
                settingsObjectLayers.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).ModifierValue = "-*";
                settingsObjectLayers.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).LayerName = newLayerName;
                settingsObjectLayers.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).Locked = true;
                // The message echoes the value just assigned rather than reading it back from the
                // settings.
                EditorUtils.Write("\nDrawing Settings - Object Layers - Pipe Layer Name : " + newLayerName);
                tr.Commit();
            }
        }
    }//Class
}//Namespace
