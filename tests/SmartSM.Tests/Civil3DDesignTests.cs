/*
 * Drives the Civil 3D plug-in in two ways. The first types LISP lines at the AutoCAD host prompt,
 * reading the results with CadHost.Result and searching saved drawings as text. The second calls
 * the helper classes directly through reflection on the assemblies the host has loaded. Open runs
 * the host once on a fresh copy of design.dwg, so the plug-in stays loaded in the process, and it
 * redirects the stub session's messages to a StringWriter. Call finds the one matching overload
 * and invokes it, and Save writes the working database back. Open must therefore run before Call
 * or Save.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>Surfaces, profile and section views, corridors and the alignment helper library of SmartSMCivil3D26
    /// on design.dwg: alignment ML (line 0,0–100,0 then arc to 150,50 about 100,50; equation 120 → 1000) with profile
    /// PL and profile views PV1 (split at 100) / PV2, ML-OFF 10 m right of it, SA in site S1, SB in site S2,
    /// TIN surfaces EG (2D) and FG (2E), boundary polyline 2F, contour polylines 30 and 31, section view 2B,
    /// corridor 32 with one unnamed baseline along ML.</summary>
    public class Civil3DDesignTests
    {
        /// <summary>
        /// Loads both plug-ins in order and uses the shared data file unless a path is given; tests
        /// that SAVE pass a copy.
        /// </summary>
        static string Run(string input, string drawing = null) => CadHost.Acad(input, "SmartSMStyle26.dll", "SmartSMCivil3D26.dll", drawing ?? CadHost.Data("design.dwg"));

        [Fact]
        public void C9_VolumeSurfaceBoundaryAndContours()
        {
            string drawing = CadHost.Copy("design.dwg");
            string output = Run("(SMGetSurfTinVolume \"EG\" \"FG\" \"B\" \"C-VOL\" \"V1\" \"cut/fill\" \"Nope\")\n(SMAddSurfBoundary \"EG\" \"2F\")\n(SMAddSurfContours \"EG\" (\"30\" \"31\"))\nSAVE\n", drawing);
            Assert.Contains("Warning: Surface style Nope not found. Setting style to Standard. ", output);
            // The handle is printed quoted, so it is trimmed to be found in the saved text.
            string handle = CadHost.Result(output, 1).Trim('"');
            Assert.Equal("T", CadHost.Result(output, 2));
            Assert.Equal("T", CadHost.Result(output, 3));
            string saved = File.ReadAllText(drawing);
            // The base and comparison surfaces are saved by the handles of EG (2D) and FG (2E).
            Assert.Contains("<TinVolumeSurface Handle=\"" + handle + "\" BaseSurfaceId=\"2D\" ComparisonSurfaceId=\"2E\" Name=\"V1\" Description=\"cut/fill\" StyleId=\"33\"", saved);
            Assert.Contains("Layer=\"C-VOL\"", saved);
            Assert.Contains("<SurfaceBoundary BoundaryType=\"DataClip\" MidOrdinateDistance=\"1.0\" NonDestructiveBreakline=\"True\" SourceId=\"2F\"", saved);
            // Only the start of the contour's vertex list is matched.
            Assert.Contains("<SurfaceContour SourceId=\"30\" WeedingDistance=\"1.0\" WeedingAngle=\"100000.0\" SupplementingDistance=\"10.0\" MidOrdinateDistance=\"4.0\" Vertices=\"20.0,80.0,18.0;30.0,80.0,18.0;", saved);
            Assert.Contains("SourceId=\"31\"", saved);
            // EG keeps its name and description after the boundary and contours are added.
            Assert.Contains("Name=\"EG\" Description=\"Contours of HEC-RAS data by LorreZo for Ploodplain\"", saved);
        }

        [Fact]
        public void C9_ArgumentErrors()
        {
            // Eleven bad calls: wrong argument counts, non-strings, a non-list and a mixed list of
            // handles, and the surface XX, which is not in the drawing.
            string output = Run("(SMGetSurfTinVolume \"EG\" \"FG\" \"B\" \"L\" \"V1\" \"d\")\n(SMGetSurfTinVolume \"EG\" \"FG\" \"B\" \"L\" \"V1\" \"d\" 1)\n(SMGetSurfTinVolume \"XX\" \"FG\" \"B\" \"L\" \"V1\" \"d\" \"Standard\")\n"
                + "(SMAddSurfBoundary \"EG\")\n(SMAddSurfBoundary \"EG\" \"2F\" \"x\")\n(SMAddSurfBoundary \"XX\" \"2F\")\n"
                + "(SMAddSurfContours \"EG\" \"30\" \"31\" \"32\")\n(SMAddSurfContours 1 (\"30\" \"31\"))\n(SMAddSurfContours \"EG\" (\"30\" 31))\n(SMAddSurfContours \"EG\" (\"30\") \"x\")\n(SMAddSurfContours \"XX\" (\"30\" \"31\"))\n");
            Assert.Contains("; error too few arguments: baseSurfure, comparisonSurfure, baseLayer, layer, name, description, style ", output);
            Assert.Contains("Invalid argument. All arguments at strings. ", output);
            // Every one of the eleven lines prints nil.
            for (int i = 1; i <= 11; i++) Assert.Equal("nil", CadHost.Result(output, i));
            Assert.Contains("; error too few arguments: baseSurfure, surfaceName, boundary handle ", output);
            Assert.Contains("; error too many arguments: baseSurfure, surfaceName, boundary handle ", output);
            Assert.Contains("Invalid 2nd argument. not a handle list. ", output);
            Assert.Contains("Invalid argument. surfaceName not a string. ", output);
            Assert.Contains("Invalid handle. ", output);
            Assert.Contains("; error too many arguments: surfaceName, contour handles list ", output);
            // Splitting on the message and subtracting one counts its occurrences, which must be
            // exactly two.
            Assert.Equal(2, output.Split(new[] { "Error: Surface not found. " }, StringSplitOptions.None).Length - 1);
            // Piece 3 of the split holds the output of the third input line.
            Assert.Contains("Error: ", output.Split(new[] { "\nCommand: " }, StringSplitOptions.None)[3]); // the volume surface of a missing surface
        }

        [Fact]
        public void C12_ProfileViewSplits()
        {
            // Six lines: two real views, an unknown alignment, and three argument errors.
            string output = Run("(smGetProfileViewSpilt \"ML\" \"PV1\")\n(smGetProfileViewSpilt \"ML\" \"PV2\")\n(smGetProfileViewSpilt \"XX\" \"PV1\")\n(smGetProfileViewSpilt \"ML\")\n(smGetProfileViewSpilt \"ML\" \"PV1\" \"x\")\n(smGetProfileViewSpilt \"ML\" 2)\n");
            // PV1, split at 100, prints one pair per part, starting at 0 and at 100.
            Assert.Equal("((0.0 0.0) (100.0 5.0))", CadHost.Result(output, 1));
            Assert.Equal("nil", CadHost.Result(output, 2)); // one datum only: not a split view
            Assert.Equal("nil", CadHost.Result(output, 3));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 2 ", output);
        }

        [Fact]
        public void C13_SectionViewElevations()
        {
            string drawing = CadHost.Copy("design.dwg");
            // Min equal to max, then min below max, then a handle that is not a section view, then
            // four argument errors; SAVE writes the copy.
            string output = Run("(smSetSectionViewElevations \"2B\" 40 40)\n(smSetSectionViewElevations \"2B\" 20 40.5)\n(smSetSectionViewElevations \"2F\" 1 2)\n(smSetSectionViewElevations \"2B\" 1)\n(smSetSectionViewElevations 11 1 2)\n(smSetSectionViewElevations \"2B\" \"1\" 2)\n(smSetSectionViewElevations \"2B\" 1 2 3)\nSAVE\n", drawing);
            Assert.Equal("nil", CadHost.Result(output, 1)); // min not below max: nothing set
            Assert.Equal("T", CadHost.Result(output, 2));
            Assert.Equal("nil", CadHost.Result(output, 3)); // not a section view
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 11 ", output);
            Assert.Contains("; error: bad argument type: numberp 1 ", output);
            Assert.Contains("; error: too many arguments ", output);
            // Only the second call changed the view: the range is 20 to 40.5, with the automatic
            // range turned off.
            Assert.Contains("Handle=\"2B\" Location=\"0.0,-600.0,0.0\" ElevationMax=\"40.5\" ElevationMin=\"20.0\" IsElevationRangeAutomatic=\"False\"", File.ReadAllText(drawing));
        }

        [Fact]
        public void C14_CorridorBaselinesAndPointsAtStation()
        {
            string output = Run("(smGetCorridorBaselineList \"32\")\n(smGetCorridorBaselineData \"32\" \"No Name 1\")\n"
                + "(smSOEatSta \"32\" \"No Name 1\" 50.0 (\"Crown\" \"ETW\" \"Daylight\") (\"Curb\"))\n(smSOEatSta \"32\" \"No Name 1\" 100.0 (\"Crown\" \"Daylight\") nil)\n");
            // The corridor's baseline has no name and is listed as "No Name 1", the name used by
            // the later calls.
            Assert.Equal("(\"No Name 1\")", CadHost.Result(output, 1));
            // The data list begins with alignment ML and ends with the region stations and the two
            // code lists.
            Assert.Equal("(\"ML\" \"*Siteless*\" \"23\" \"PL\" \"27\" (0.0 50.0 100.0 150.0) (\"Crown\" \"ETW\") (\"Curb\"))", CadHost.Result(output, 2));
            // link points (ETW twice, listed once) and the offset baseline's feature line, sorted by offset
            Assert.Equal("(50.0 ((50.0 0.0 12.5 \"Crown\") (50.0 3.5 12.43 \"ETW\") (50.0 6.0 11.5 \"Daylight\") (50.0 10.0 12.43 \"Curb\")))", CadHost.Result(output, 3));
            // station 100 ends region R1 and starts R2: the points are kept
            Assert.Equal("(100.0 ((100.0 0.0 15.0 \"Crown\") (100.0 6.0 14.0 \"Daylight\")))", CadHost.Result(output, 4));
        }

        [Fact]
        public void C14_ArgumentErrors()
        {
            // Twelve lines, each expected to print nil after its message.
            string output = Run("(smGetCorridorBaselineList \"32\" 1)\n(smGetCorridorBaselineList 32)\n(smGetCorridorBaselineList \"2D\")\n(smGetCorridorBaselineData \"32\")\n(smGetCorridorBaselineData \"32\" \"BL\")\n"
                + "(smSOEatSta \"32\" \"No Name 1\" 50.0 (\"Crown\"))\n(smSOEatSta \"32\" \"No Name 1\" 50 nil nil)\n(smSOEatSta \"32\" \"No Name 1\" 50.0 \"Crown\" nil)\n(smSOEatSta \"32\" \"No Name 1\" 50.0 (\"Crown\" 1) nil)\n"
                + "(smSOEatSta \"32\" \"No Name 1\" 50.0 nil (2))\n(smSOEatSta \"32\" \"No Name 1\" 50.0 nil nil 1)\n(smSOEatSta \"32\" \"No Name 1\" 75.0 (\"Crown\") nil)\n");
            for (int i = 1; i <= 12; i++) Assert.Equal("nil", CadHost.Result(output, i));
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 32 ", output);
            Assert.Contains("Exception Message is  : ", output); // 2D is a surface, not a corridor
            Assert.Contains("; error: too few arguments ", output.Split(new[] { "\nCommand: " }, StringSplitOptions.None)[6]); // the 5th argument missing
            Assert.Contains("; error: bad argument type: numberp 50 ", output);
            Assert.Contains("; error: bad argument type: listp Crown ", output);
            Assert.Contains("; error: bad argument type in link code list: stringp 1 ", output);
            Assert.Contains("; error: bad argument type in feature line code list: stringp 2 ", output);
            // At station 75 the call prints this message and returns nil.
            Assert.Contains("No assembly is applied at station 75", output);
        }

        // ---- the helper library, called in the plug-in loaded by the host on design.dwg ----

        static Assembly Loaded(string name) => AppDomain.CurrentDomain.GetAssemblies().Last(a => a.GetName().Name == name);

        /// <summary>
        /// Finds the type in the last loaded copy of the plug-in, then the single public method
        /// with that name and argument count whose parameters take the arguments. A null argument,
        /// or a by-ref or array parameter (GetElementType not null), matches anything, so out
        /// arguments are passed as null and read back from the args array after the call. Single
        /// throws when no overload fits or more than one fits. Instance methods run on a new object
        /// made with the parameterless constructor.
        /// </summary>
        static object Call(string type, string method, params object[] args)
        {
            Type t = Loaded("SmartSMCivil3D26").GetType("VellaVo.C3DTools." + type, true);
            MethodInfo m = t.GetMethods().Single(x => x.Name == method && x.GetParameters().Length == args.Length
                && x.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.GetElementType() != null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
            // TargetInvocationException wraps what the method threw; rethrowing the inner one lets
            // the test see the real exception.
            try { return m.Invoke(m.IsStatic ? null : Activator.CreateInstance(t), args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Joins any enumerable result with commas; an empty list gives an empty string.
        /// </summary>
        static string List(object list) => string.Join(",", ((IEnumerable)list).Cast<object>());
        /// <summary>
        /// Reads Handle by reflection, since the test does not reference the stub id type.
        /// </summary>
        static string Hex(object id) => id.GetType().GetProperty("Handle").GetValue(id).ToString();
        static bool IsNull(object id) => (bool)id.GetType().GetProperty("IsNull").GetValue(id);
        /// <summary>
        /// A stub Point3d with z 0.
        /// </summary>
        static object Point(double x, double y) => Activator.CreateInstance(Loaded("Autodesk.Stubs").GetType("Autodesk.AutoCAD.Geometry.Point3d"), x, y, 0.0);
        /// <summary>
        /// Reads a public field of a returned struct or object as a double.
        /// </summary>
        static double Field(object o, string name) => Convert.ToDouble(o.GetType().GetField(name).GetValue(o));

        /// <summary>Opens design.dwg (a copy) in the host with both plug-ins loaded; later messages go to the returned writer.</summary>
        static StringWriter Open(out string drawing)
        {
            drawing = CadHost.Copy("design.dwg");
            // An empty input still loads both plug-ins and opens the copy in this process, which
            // the later Call and Save rely on.
            Run("", drawing);
            var messages = new StringWriter();
            // Replaces the stub session's static output, so messages from later Calls land in the
            // returned writer.
            Loaded("Autodesk.Stubs").GetType("StubHost.Session").GetField("Out").SetValue(null, messages);
            return messages;
        }

        static string Save(string drawing)
        {
            Type hs = Loaded("Autodesk.Stubs").GetType("Autodesk.AutoCAD.DatabaseServices.HostApplicationServices");
            object db = hs.GetProperty("WorkingDatabase").GetValue(null);
            Type version = Loaded("Autodesk.Stubs").GetType("Autodesk.AutoCAD.DatabaseServices.DwgVersion");
            // Writes the working database over the copy, with DwgVersion value 1, and returns the
            // file text for the asserts.
            db.GetType().GetMethod("SaveAs").Invoke(db, new[] { drawing, Enum.ToObject(version, 1) });
            return File.ReadAllText(drawing);
        }

        [Fact]
        public void C15_AlignmentsBySiteAndSites()
        {
            // The message writer is discarded, because this test checks only return values.
            Open(out _);
            Assert.Equal("*Siteless*,S1,S2", List(Call("C3DSite", "GetSiteLst")));
            Assert.Equal("ML,ML-OFF,SA,SB", List(Call("C3DAlignment", "SMGetAlgnLst")));
            // *Siteless* selects alignments that are outside any site.
            Assert.Equal("ML,ML-OFF", List(Call("C3DAlignment", "SMGetAlgnLst", "*Siteless*")));
            Assert.Equal("SA", List(Call("C3DAlignment", "SMGetAlgnLst", "S1"))); // only the site's own
            Assert.Equal("", List(Call("C3DAlignment", "SMGetAlgnLst", "S9")));
            Assert.Equal("S1", Call("C3DAlignment", "SMGetAlgnSite", "SA"));
            Assert.Equal("*Siteless*", Call("C3DAlignment", "SMGetAlgnSite", "ML"));
            // An unknown alignment gives an empty site name.
            Assert.Equal("", Call("C3DAlignment", "SMGetAlgnSite", "XX"));
            Assert.False((bool)Call("C3DAlignment", "ExistAlignment", "SB", "S1"));
            Assert.Equal("26", Hex(Call("C3DAlignment", "GetAlignmentId", "SB", "S2")));
            Assert.True(IsNull(Call("C3DAlignment", "GetAlignmentId", "SB", "S1")));
            // SB starts at 500 in S2, while the same alignment asked for in S1 gives -1E+7.
            Assert.Equal(500.0, Call("C3DAlignment", "GetAlignmentStartStation", "SB", "S2", false));
            Assert.Equal(-1E+7, Call("C3DAlignment", "GetAlignmentEndStation", "SB", "S1", false));
            // a site is found by name, or made when the drawing has none of that name
            Assert.Equal("21", Hex(Call("C3DSite", "GetSiteId", "S1")));
            Assert.False(IsNull(Call("C3DSite", "GetSiteId", "S3")));
            // The list now also holds S3, the site made above.
            Assert.Equal("*Siteless*,S1,S2,S3", List(Call("C3DSite", "GetSiteLst")));
        }

        [Fact]
        public void C15_StationOffsetAndStationEquations()
        {
            StringWriter messages = Open(out _);
            // station 1058.54 with the equation 120 → 1000 (raw end station 178.54)
            Assert.Equal(1058.54, (double)Call("C3DAlignment", "GetAlignmentEndStation", "ML", "*Siteless*", true), 2);
            // Raw end 178.54 = 100 of line + 50 × π/2 of arc; the equation 120 → 1000 gives 178.54
            // − 120 + 1000 = 1058.54.
            Assert.Equal(178.54, (double)Call("C3DAlignment", "GetAlignmentEndStation", "ML", "*Siteless*", false), 2);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture; // the same on a system with a comma as decimal mark
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Assert.Equal(1058.54, (double)Call("C3DAlignment", "GetAlignmentEndStation", "ML", "*Siteless*", true), 2); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // The fifth element receives the result array, so it is read from args[4] after the
            // call.
            var args = new object[] { "ML", "*Siteless*", Point(50, -5), "", null };
            Assert.True((bool)Call("C3DAlignment", "SMGetAlgnSOD", args));
            // (50, −5) lies 5 below the line and prints as offset 5 at station 50; the last value
            // equals the station because 50 comes before the equation.
            Assert.Equal(new[] { 50.0, 5.0, 0.0, 50.0 }, ((double[])args[4]).Select(v => Math.Round(v, 6)));
            double a = -Math.PI / 2 + 1; // station 150: one radian round the arc of radius 50
            // The point is 48 from the arc centre, inside radius 50, so the offset is −2, and
            // station 150 becomes 150 − 120 + 1000 = 1030.
            args = new object[] { "ML", "*Siteless*", Point(100 + 48 * Math.Cos(a), 50 + 48 * Math.Sin(a)), "", null };
            Assert.True((bool)Call("C3DAlignment", "SMGetAlgnSOD", args));
            Assert.Equal(new[] { 150.0, -2.0, 1.0, 1030.0 }, ((double[])args[4]).Select(v => Math.Round(v, 6)));
            args = new object[] { "ML", "*Siteless*", Point(-20, 5), "Off the alignment", null };
            // (−20, 5) lies before station 0, so the call fails and prints the message it was
            // given.
            Assert.False((bool)Call("C3DAlignment", "SMGetAlgnSOD", args));
            Assert.Contains("Off the alignment. ", messages.ToString());
            // ML is not in site S1, so the call returns false and prints a warning.
            Assert.False((bool)Call("C3DAlignment", "SMGetAlgnSOD", "ML", "S1", Point(0, 0), "", null));
            Assert.Contains("Warning: Alignment: ML not found in Site: S1", messages.ToString());
            args = new object[] { "ML", "*Siteless*", 150.0, 10.0, null, null };
            // Station 150 at offset 10 lies at radius 50 + 10 = 60 from the centre at the same
            // angle; x and y come back in args[4] and args[5].
            Assert.True((bool)Call("C3DAlignment", "SMGetAlgnPnt", args));
            Assert.Equal(100 + 60 * Math.Cos(a), (double)args[4], 6);
            Assert.Equal(50 + 60 * Math.Sin(a), (double)args[5], 6);
            // Station 500 is past the end of ML, so the call returns false.
            Assert.False((bool)Call("C3DAlignment", "SMGetAlgnPnt", "ML", "*Siteless*", 500.0, 0.0, null, null));
            // elements by station (the line was drawn after the arc), closing at the alignment's end
            args = new object[] { "ML", "*Siteless*", null, null, null };
            Assert.True((bool)Call("C3DAlignment", "SMGetAlgnSta", args));
            var elems = ((IEnumerable)args[2]).Cast<object>().ToList();
            // Entries at the line's start, the arc's start, and a closing entry at the end.
            Assert.Equal(new[] { 0.0, 100.0, 178.54 }, elems.Select(e => Math.Round(Field(e, "station"), 2)));
            Assert.Equal(new[] { 1.0, -2.0, 1.0 }, elems.Select(e => Field(e, "type")));
            // Only the arc entry has a radius.
            Assert.Equal(new[] { 0.0, 50.0, 0.0 }, elems.Select(e => Field(e, "radius")));
            // The closing entry also carries the equated end, 1058.54.
            Assert.Equal(1058.54, Math.Round(Field(elems[2], "stationEquation"), 2));
            object eq = ((IEnumerable)args[3]).Cast<object>().Single();
            Assert.Equal(new[] { 120.0, 1000.0, 120.0 }, new[] { Field(eq, "stationBack"), Field(eq, "stationAhead"), Field(eq, "stationBackRaw") });
            // args[4] holds the equated start and end stations.
            Assert.Equal("0,1058.54", string.Join(",", ((IEnumerable)args[4]).Cast<double>().Select(v => Math.Round(v, 2))));
        }

        [Fact]
        public void C15_Profiles()
        {
            StringWriter messages = Open(out string drawing);
            Assert.Equal("*Siteless*,S1", List(Call("C3DAlignment", "GetSiteProfLst"))); // no empty site name
            Assert.Equal("PL", List(Call("C3DAlignment", "GetProfLst", "ML", "*Siteless*")));
            Assert.Equal("PSA", List(Call("C3DAlignment", "GetProfLst", "SA", "S1")));
            Assert.True((bool)Call("C3DAlignment", "ExistProfile", "PSA", "SA", "S1"));
            // Looked up by profile and alignment names only, without a site.
            Assert.Equal("27", Hex(Call("C3DAlignment", "GetProfileId", "PL", "ML")));
            var pvis = ((IEnumerable)Call("C3DAlignment", "getProfData", "ML", "PL")).Cast<object>();
            // PVIs at the start of ML, at 100 and at the end.
            Assert.Equal(new[] { 0.0, 100.0, 178.54 }, pvis.Select(p => Math.Round(Field(p, "station"), 2)));
            // a layout profile from a station / elevation list, then replaced by another list
            Type staElv = Loaded("SmartSMStyle26").GetType("VellaVo.ACADTools.Civil3DData+StaElv");
            // StaElv lives in the style assembly, so the List<StaElv> type is made at run time and
            // filled from flat station and elevation pairs.
            IList Stations(params double[] se)
            {
                var l = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(staElv));
                for (int i = 0; i < se.Length; i += 2) l.Add(Activator.CreateInstance(staElv, se[i], se[i + 1]));
                return l;
            }
            // Creates NEW on ML from three PVIs.
            Call("C3DAlignment", "SMPrfAddPVI", "ML", "*Siteless*", "NEW", "Design", "C-PROF", "Standard", Stations(0, 11, 80, 13, 170, 12));
            Assert.Equal("0:11,80:13,170:12", Pvis("NEW"));
            Call("C3DAlignment", "SMPrfAddPVI", "ML", "*Siteless*", "NEW", "Design", "C-PROF", "Standard", Stations(0, 10, 60, 14, 120, 15));
            Assert.Equal("0:10,60:14,120:15", Pvis("NEW")); // old first PVI takes the new elevation, old last one removed
            Call("C3DAlignment", "SMPrfAddPVI", "SB", "S2", "NSB", "Design", "C-PROF", "Standard", Stations(500, 11, 520, 12, 550, 13));
            Assert.Equal("500:11,520:12,550:13", Pvis("NSB", "SB")); // a new profile on an alignment from station 500 keeps all its PVIs
            // Alignment XX does not exist, so no profile is made and a warning is printed.
            Call("C3DAlignment", "SMPrfAddPVI", "XX", "*Siteless*", "NXX", "Design", "C-PROF", "Standard", Stations(0, 10));
            Assert.Contains("Warning! Could not create profile: NXX", messages.ToString());
            // Saved before the delete, so NEW is in the file.
            Assert.Contains("Name=\"NEW\"", Save(drawing));
            Assert.True((bool)Call("C3DAlignment", "SMProfDelete", "NEW", "ML", "*Siteless*"));
            Assert.False((bool)Call("C3DAlignment", "ExistProfile", "NEW", "ML"));
            // a surface profile along the alignment, 10 m right
            Assert.False(IsNull(Call("C3DAlignment", "SMPrfAddFromSurface", "ML", "*Siteless*", "EGR", "Existing", "C-EG", "Standard", "EG", 10.0)));
            var egr = ((IEnumerable)Call("C3DAlignment", "getProfData", "ML", "EGR")).Cast<object>().ToList();
            Assert.Equal(0.0, Field(egr[0], "station"));
            // The profile is read by straight-line interpolation at station 50 between its
            // neighbouring PVIs.
            Assert.Equal(Elevation("EG", 50, -10), Interpolate(egr, 50), 6);
        }

        /// <summary>
        /// Formats a profile's PVIs as station:elevation pairs, one pair per PVI, joined by commas.
        /// </summary>
        static string Pvis(string profile, string alignment = "ML") => string.Join(",", ((IEnumerable)Call("C3DAlignment", "getProfData", alignment, profile)).Cast<object>().Select(p => Field(p, "station") + ":" + Field(p, "elevation")));

        static double Interpolate(System.Collections.Generic.List<object> pvis, double station)
        {
            // The station must lie after the first PVI and not after the last one, so that both i
            // − 1 and i are valid indexes.
            int i = pvis.FindIndex(p => Field(p, "station") >= station);
            double s0 = Field(pvis[i - 1], "station"), s1 = Field(pvis[i], "station"), z0 = Field(pvis[i - 1], "elevation"), z1 = Field(pvis[i], "elevation");
            // Between (0, 10) and (100, 20), station 50 gives 10 + 10 × 50 / 100 = 15.
            return z0 + (z1 - z0) * (station - s0) / (s1 - s0);
        }

        static double Elevation(string surface, double x, double y)
        {
            // The third element takes the elevation; Call matches the null against the out
            // parameter.
            object[] args = { surface, Point(x, y), null };
            Assert.True((bool)Call("C3DSurface", "GetSurfaceElv", args));
            return (double)args[2];
        }

        [Fact]
        public void C15_StylesSurfacesViewsAndSampleLines()
        {
            StringWriter messages = Open(out string drawing);
            Assert.Equal("Design,Existing", List(Call("ProfileStyleManager", "GetStyleLst")));
            Assert.True((bool)Call("ProfileStyleManager", "Exists", "Existing"));
            Assert.True(IsNull(Call("ProfileStyleManager", "GetStyleId", "Nope")));
            Assert.Equal("Standard", List(Call("ProfileStyleManager", "GetLabelSetStyleLst")));
            Assert.False(IsNull(Call("ProfileStyleManager", "GetLabelSetStyleId", "Standard")));
            Assert.Equal("Contours 1m,Standard", List(Call("SurfaceStyleManager", "GetStyleLst")));
            Assert.Equal("Property", List(Call("Sites.ParcelStyleManager", "GetStyleLst")));
            // surfaces: elevation on the TIN, volume surfaces listed apart
            Assert.Equal(25.0, Elevation("EG", 90, 30), 9);
            // (500, 500) lies outside EG, so the call returns false and prints a message.
            Assert.False((bool)Call("C3DSurface", "GetSurfaceElv", "EG", Point(500, 500), null));
            Assert.Contains("Point not within surface area. ", messages.ToString());
            Assert.False((bool)Call("C3DSurface", "GetSurfaceElv", "XX", Point(0, 0), null));
            Assert.Contains("Surface: XX not found. ", messages.ToString());
            // Creates V2 as FG compared against EG, with style Standard on layer C-VOL.
            object vol = Call("C3DSurface", "CreateTinVolumeSurface", "V2", "fill", "EG", "FG", "Standard", "C-VOL");
            Assert.Equal("EG,FG", List(Call("C3DSurface", "GetSurfaceLst")));
            Assert.Equal("V2", List(Call("C3DSurface", "GetVolSurfaceLst")));
            Assert.True((bool)Call("C3DSurface", "ExistsVol", "V2"));
            // The volume surface's elevation is FG minus EG at the same point.
            Assert.Equal(Elevation("FG", 90, 30) - Elevation("EG", 90, 30), Elevation("V2", 90, 30), 9);
            // Point3d comes from the stubs, so the List<Point3d> type is made at run time.
            IList line = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(Point(0, 0).GetType()));
            foreach (object p in new[] { Point(0, 0), Point(100, 0), Point(100, 100) }) line.Add(p);
            Assert.Equal(5, ((IList)Call("C3DSurface", "SMGetSurfXS", "FG", line)).Count); // each end and edge crossing of the two legs, their shared point once
            // profile views of an alignment
            Assert.Equal("PV1,PV2", List(Call("C3DProfileViews", "GetProfileViewLst", "ML")));
            Assert.True((bool)Call("C3DProfileViews", "Exists", "ML", "PV2"));
            Assert.True(IsNull(Call("C3DProfileViews", "GetProfileViewId", "ML", "PVX")));
            // sample line groups; a new sample line goes into its group
            Assert.Equal("SLG1", List(Call("C3DAlignment", "GetSampleLineGroups", "ML", "*Siteless*")));
            // SLG1 is found by name, and its handle is 2C.
            Assert.Equal("2C", Hex(Call("C3DAlignment", "GetSampleLineGroupId", "ML", "*Siteless*", "SLG1")));
            object pts = Activator.CreateInstance(Loaded("Autodesk.Stubs").GetType("Autodesk.AutoCAD.Geometry.Point2dCollection"));
            Type p2 = Loaded("Autodesk.Stubs").GetType("Autodesk.AutoCAD.Geometry.Point2d");
            ((IList)pts).Add(Activator.CreateInstance(p2, 60.0, 10.0));
            ((IList)pts).Add(Activator.CreateInstance(p2, 60.0, -10.0));
            // The call is expected to return a null id; the saved file below shows that the line
            // was still added to group 2C.
            Assert.True(IsNull(Call("C3DAlignment", "CreateSampleLine", "ML", "*Siteless*", "SLG1", pts, "XS 60")));
            Assert.Contains("<SampleLine Handle=", Save(drawing));
            // Reads the file written by the Save above.
            Assert.Contains("GroupId=\"2C\" Vertices=\"60.0,10.0;60.0,-10.0\" Name=\"XS 60\"", File.ReadAllText(drawing));
        }
    }
}
