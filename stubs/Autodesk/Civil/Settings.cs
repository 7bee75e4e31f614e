// Stand-in for the Civil 3D .NET API (drawing settings): only what SmartSM calls, not the real product.
// Each settings object is kept in the drawing once (made with its defaults when the drawing has none).
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        public SettingsRoot Settings => new SettingsRoot(this);
    }
}

namespace Autodesk.Civil.Settings
{
    public partial class SettingsRoot
    {
        internal SettingsRoot(Autodesk.Civil.ApplicationServices.CivilDocument doc) { Doc = doc; }
        internal readonly Autodesk.Civil.ApplicationServices.CivilDocument Doc;
        public SettingsDrawing DrawingSettings => Doc.Single<SettingsDrawing>();
        public T GetSettings<T>() where T : SettingsAmbient, new() => Doc.Single<T>();
    }

    /// <summary>Settings of one kind of object (alignments …); each kind adds its members in its own file.</summary>
    public partial class SettingsAmbient : DBObject { }

    public partial class SettingsDrawing : DBObject
    {
        public List<SettingsObjectLayer> ObjectLayers { get; set; } = new List<SettingsObjectLayer>();
        public SettingsObjectLayers ObjectLayerSettings => new SettingsObjectLayers(this);
    }

    public partial class SettingsObjectLayers
    {
        internal SettingsObjectLayers(SettingsDrawing drawing) { Drawing = drawing; }
        internal readonly SettingsDrawing Drawing;
        public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType objectType)
        {
            SettingsObjectLayer s = Drawing.ObjectLayers.FirstOrDefault(l => l.ObjectType == objectType);
            if (s == null) Drawing.ObjectLayers.Add(s = new SettingsObjectLayer { ObjectType = objectType });
            return s;
        }
    }

    /// <summary>The layer new objects of one type are put on: LayerName with the modifier (prefix/suffix) applied.</summary>
    public partial class SettingsObjectLayer
    {
        public SettingsObjectLayerType ObjectType { get; set; }
        public string LayerName { get; set; } = "0";
        public bool Locked { get; set; }
        public ObjectLayerModifierType Modifier { get; set; }
        public string ModifierValue { get; set; } = "";
    }

    public enum SettingsObjectLayerType { Alignment, Pipe, PipeNetwork, Structure, PressurePipe, Profile, ProfileView, Site, Surface, CogoPoint }
    public enum ObjectLayerModifierType { None, Prefix, Suffix }
}
