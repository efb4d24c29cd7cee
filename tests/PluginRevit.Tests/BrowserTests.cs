/*
 * Drives Browser.receivePipeMessage directly with purejson messages over project.rvt, so each case
 * runs as if the message loop had received the message. xUnit builds a fresh instance per test, so
 * every test starts from a newly opened document. The test hears outgoing messages through the
 * sendPipeMessage event and reads the private ok field for the outcome. Comparing Model() before
 * and after shows that a rejected or skipped message changed no element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PluginRevit.Tests
{
    // Each job goes through Browser.receivePipeMessage as the message loop hands it a message, over the stand-in's project.rvt.
    public class BrowserTests
    {
        /// <summary>
        /// An array index plus 11 gives each material's VALRITRA id: Omitka 11, EPS 12, Zdivo 13,
        /// Folie 14, Deska 15.
        /// </summary>
        static readonly string[] MaterialNames = { "Omitka", "EPS", "Zdivo", "Folie", "Deska" };

        readonly Document document;
        readonly UIApplication uiApplication;
        readonly Browser browser;
        readonly List<string> sent = new List<string>();

        public BrowserTests()
        {
            // Sets the version by hand, because no add-in startup code runs here.
            Main.version = "2024";
            var application = new Application();
            document = application.OpenDocumentFile("project.rvt");
            uiApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(document) };
            browser = new Browser { commandData = new ExternalCommandData { Application = uiApplication }, evHandler = new EventHandler() };
            // Records every message the browser sends back, in order, for the existence-question
            // checks.
            browser.evHandler.on("sendPipeMessage", ev => sent.Add(ev.get("message")));
        }

        // 1 when the browser is answered OK, 0 FAILED, -1 an empty message
        int Send(string type, string command, JObject data, string action = null)
        {
            // Resets ok to -1 before each message, so a message answered only with an empty
            // message still reads as -1. A null action sends "options": null; "overwrite" sends
            // {"action":"overwrite"}.
            var options = action == null ? null : new JObject { ["action"] = action };
            var message = new JObject { ["id"] = "1", ["type"] = type, ["command"] = command, ["data"] = data, ["options"] = options };
            var ok = typeof(Browser).GetField("ok", BindingFlags.NonPublic | BindingFlags.Instance);
            ok.SetValue(browser, -1);
            var ev = new Event("receivePipeMessage");
            ev.set("message", new PipeMessage("purejson|" + message.ToString(Formatting.None)));
            browser.receivePipeMessage(ev);
            return (int)ok.GetValue(browser);
        }

        static JObject Composition(string type = "Wall", string nazev = "Skladba", params (string material, string function, double thickness)[] layers)
        {
            // By default gives four layers: 10 mm finish, 100 mm EPS, 200 mm masonry, 10 mm
            // finish. core_boundary [2, 1] and structural_layer_order 2 produce the shell counts 2
            // and 1 and the structural index 2 that the tests expect. A name missing from
            // MaterialNames gets id 10, because IndexOf returns -1.
            if (layers.Length == 0)
                layers = new[] { ("Omitka", "Finish1", 10.0), ("EPS", "Insulation", 100.0), ("Zdivo", "Structure", 200.0), ("Omitka", "Finish2", 10.0) };
            return JObject.FromObject(new
            {
                id = 101,
                nazev,
                revit = new { plugin_data = new { type, core_boundary = new[] { 2, 1 }, structural_layer_order = 2, variable_layer_order = 1, wrapping_at_inserts = "Both", wrapping_at_ends = "Exterior" } },
                bim_materials = layers.Select(l => new { data = new { id = 11 + Array.IndexOf(MaterialNames, l.material), nazev = l.material }, vazba = new { plugin_data = new { revit = new { MaterialFunction = l.function } } } }),
                MaterialsThicknesses = layers.Select(l => l.thickness),
                data_bim = new
                {
                    CommonVALRITRA = new { ShortDescription = "Kontaktni zatepleni", Datasheet = "https://valritra.example/101.pdf" },
                    Pset_ManufacturerTypeInformation = new { Manufacturer = "Valritra", ModelReference = "ETICS 100" },
                    Common = new { FireRating = "REI 90", IsExternal = 1 }
                }
            });
        }

        IEnumerable<Element> Elements(Type type) => new FilteredElementCollector(document).OfClass(type);

        HostObjAttributes Type(string name) => Elements(typeof(HostObjAttributes)).Cast<HostObjAttributes>().Single(t => t.Name == name);

        /// <summary>
        /// Rounds to six decimals so that the millimetre-to-feet-and-back conversion compares equal
        /// to the exact widths.
        /// </summary>
        static IEnumerable<(MaterialFunctionAssignment, double)> Layers(HostObjAttributes type) =>
            type.GetCompoundStructure().GetLayers().Select(l => (l.Function, Math.Round(Utils.ConvertFeetToMm(l.Width), 6)));

        /// <summary>
        /// Captures id, class, name and type id of every element. An unchanged string means nothing
        /// was added, removed, renamed or retyped, but layers and parameter values are not part of
        /// it.
        /// </summary>
        string Model() => string.Join("\n", Elements(typeof(Element)).Select(e => $"{e.Id.IntegerValue} {e.GetType().Name} {e.Name} {(e as HostObject)?.GetTypeId()?.IntegerValue}"));

        [Fact]
        public void InsertsWallComposition()
        {
            Assert.Equal(1, Send("skladby", "insert", Composition()));

            var type = (WallType)Type("Skladba");
            var structure = type.GetCompoundStructure();
            Assert.Equal(new[] { (MaterialFunctionAssignment.Finish1, 10.0), (MaterialFunctionAssignment.Insulation, 100.0), (MaterialFunctionAssignment.Structure, 200.0), (MaterialFunctionAssignment.Finish2, 10.0) }, Layers(type));
            Assert.Equal(new[] { "Omitka", "EPS", "Zdivo", "Omitka" }, structure.GetLayers().Select(l => document.GetElement(l.MaterialId).Name));
            Assert.Equal((2, 1, 2), (structure.GetNumberOfShellLayers(ShellLayerType.Exterior), structure.GetNumberOfShellLayers(ShellLayerType.Interior), structure.StructuralMaterialIndex));
            Assert.Equal((EndCapCondition.Exterior, OpeningWrappingCondition.ExteriorAndInterior), (structure.EndCap, structure.OpeningWrapping));
            Assert.Equal(101, type.ParametersMap["VALRITRA_ID"].AsInteger());
            Assert.Equal(new[] { "Kontaktni zatepleni", "https://valritra.example/101.pdf", "Valritra", "ETICS 100", "REI 90" },
                new[] { BuiltInParameter.ALL_MODEL_DESCRIPTION, BuiltInParameter.ALL_MODEL_URL, BuiltInParameter.ALL_MODEL_MANUFACTURER, BuiltInParameter.ALL_MODEL_MODEL, BuiltInParameter.FIRE_RATING }.Select(p => type.get_Parameter(p).AsString()));
            // IsExternal = 1 in Common is what makes the wall type exterior.
            Assert.Equal(WallFunction.Exterior, type.Function);
        }

        [Fact]
        public void InsertsFloorSlabCeilingAndRoofIntoTheirTypes()
        {
            // Ceilings expect -1 for both the structural and the variable index. Roofs expect
            // variable 1 but structural -1, which matches FillCSforRoofType taking a variable
            // index and FillCSforCeilingType not.
            foreach (var (kind, typeClass, structural, variable) in new[] { ("Floor", typeof(FloorType), 2, 1), ("Slab", typeof(FloorType), 2, 1), ("Ceiling", typeof(CeilingType), -1, -1), ("Roof", typeof(RoofType), -1, 1) })
            {
                Assert.Equal(1, Send("skladby", "insert", Composition(kind, kind)));
                var type = Type(kind);
                var structure = type.GetCompoundStructure();
                Assert.IsType(typeClass, type);
                Assert.Equal((2, 1, structural, variable), (structure.GetNumberOfShellLayers(ShellLayerType.Exterior), structure.GetNumberOfShellLayers(ShellLayerType.Interior), structure.StructuralMaterialIndex, structure.VariableLayerIndex));
                Assert.Equal(4, structure.GetLayers().Count);
            }
        }

        [Fact]
        public void ThinLayersBecomeMembranesAndThickMembranesSubstrate()
        {
            Assert.Equal(1, Send("skladby", "insert", Composition("Wall", "Membrany", ("Omitka", "Finish1", 1), ("Folie", "Membrane", 2), ("EPS", "Insulation", 3), ("Deska", "Membrane", 5), ("Omitka", "Finish2", 0.5))));

            // The 1 mm finish keeps its width. The 2 mm membrane, the 3 mm insulation and the 0.5
            // mm finish become zero-width membranes. The 5 mm membrane becomes a 5 mm substrate.
            Assert.Equal(new[] { (MaterialFunctionAssignment.Finish1, 1.0), (MaterialFunctionAssignment.Membrane, 0.0), (MaterialFunctionAssignment.Membrane, 0.0), (MaterialFunctionAssignment.Substrate, 5.0), (MaterialFunctionAssignment.Membrane, 0.0) },
                Layers(Type("Membrany")));
        }

        [Fact]
        public void ExistingCompositionIsAskedAboutThenCopiedOverwrittenOrKept()
        {
            Assert.Equal(1, Send("skladby", "insert", Composition()));
            var model = Model();

            // A repeated name changes nothing and gets only an empty reply (-1). The single sent
            // message is an EXISTASK question naming the composition.
            Assert.Equal(-1, Send("skladby", "insert", Composition()));
            var asked = JObject.Parse(sent.Single().Substring("purejson|".Length));
            Assert.Equal(("EXISTASK", "skladba", "Skladba"), ((string)asked["command"], (string)asked["type"], (string)asked["data"]["name"]));
            Assert.Equal(model, Model());

            // createUniqueName adds a second type named "Skladba (2)" that carries the same
            // VALRITRA id.
            Assert.Equal(1, Send("skladby", "insert", Composition(), "createUniqueName"));
            Assert.Equal(101, Type("Skladba (2)").ParametersMap["VALRITRA_ID"].AsInteger());

            // overwrite replaces the layers of the existing "Skladba" in place, here with a single
            // 300 mm layer.
            Assert.Equal(1, Send("skladby", "insert", Composition("Wall", "Skladba", ("Zdivo", "Structure", 300)), "overwrite"));
            Assert.Equal(new[] { (MaterialFunctionAssignment.Structure, 300.0) }, Layers(Type("Skladba")));

            model = Model();
            // getexisting keeps the overwritten layers and adds nothing to the model.
            Assert.Equal(1, Send("skladby", "insert", Composition(), "getexisting"));
            Assert.Equal(new[] { (MaterialFunctionAssignment.Structure, 300.0) }, Layers(Type("Skladba")));
            Assert.Equal(model, Model());
        }

        [Fact]
        public void ApplyGivesTheTypeToTheSelectedElementsOfItsKindAndFailsWithoutOne()
        {
            var model = Model();
            // With nothing selected, apply must not succeed; either 0 or -1 is accepted.
            Assert.NotEqual(1, Send("skladby", "apply", Composition()));
            Assert.Equal(model, Model());

            var wall = Elements(typeof(Wall)).Single().Id;
            var floor = Elements(typeof(Floor)).Single().Id;
            uiApplication.ActiveUIDocument.Selection.SetElementIds(new[] { wall, floor });
            // An unsupported type fails outright and touches neither selected element.
            Assert.Equal(0, Send("skladby", "apply", Composition("Window")));
            Assert.Equal(model, Model());

            Assert.Equal(1, Send("skladby", "apply", Composition()));
            // Only the wall takes the new type; the selected floor keeps the type it had in
            // project.rvt.
            Assert.Equal(("Skladba", "Generic 300"), (((Wall)document.GetElement(wall)).WallType.Name, ((Floor)document.GetElement(floor)).FloorType.Name));
        }

        [Fact]
        public void MaterialsAreReusedByNameAndIdAndInsertedFromMaterialMessages()
        {
            Assert.Equal(1, Send("skladby", "insert", Composition()));
            Assert.Equal(1, Send("skladby", "insert", Composition("Floor")));
            // The floor composition and the repeated Omitka reuse the existing materials. A
            // material message with id 99 under the taken name "Omitka" creates "Omitka (2)".
            Assert.Equal(1, Send("materialy", "insert", new JObject { ["id"] = 99, ["nazev"] = "Omitka" }));

            var materials = Elements(typeof(Material));
            Assert.Equal(new[] { "Omitka", "EPS", "Zdivo", "Omitka (2)" }, materials.Select(m => m.Name));
            Assert.Equal(new[] { 11, 12, 13, 99 }, materials.Select(m => m.ParametersMap["VALRITRA_ID"].AsInteger()));
        }

        [Fact]
        public void UnsupportedTypeOrMissingLayersFailAndLeaveTheModel()
        {
            var model = Model();
            var noMaterials = Composition();
            noMaterials.Remove("bim_materials");
            var noThicknesses = Composition();
            noThicknesses.Remove("MaterialsThicknesses");

            foreach (var data in new[] { Composition("Window"), noMaterials, noThicknesses })
            {
                // A Window type, missing bim_materials or missing MaterialsThicknesses each give
                // FAILED and leave the model as it was.
                Assert.Equal(0, Send("skladby", "insert", data));
                Assert.Equal(model, Model());
            }
        }

        [Fact]
        public void DatabaseIsAvailableOnlyWithAnOpenDocument()
        {
            Assert.True(new AvailabilityOpenedDocument().IsCommandAvailable(uiApplication, new CategorySet()));
            // A UIApplication whose ActiveUIDocument was never set has no open document, so the
            // command is unavailable.
            Assert.False(new AvailabilityOpenedDocument().IsCommandAvailable(new UIApplication(new Application()), new CategorySet()));
        }
    }
}
