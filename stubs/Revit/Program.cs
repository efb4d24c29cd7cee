// Stand-in for Revit itself: opens a project file, makes it the active document with all its walls, floors, roofs
// and ceilings selected, loads the add-in from the .addin manifests beside it as Revit does, runs one of its commands
// as a click on its button would, and prints the model.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Revit.exe <project file> <command class>");
            return 2;
        }
        var application = new Application();
        var document = application.OpenDocumentFile(args[0]);
        var uiDocument = new UIDocument(document);
        uiDocument.Selection.SetElementIds(new FilteredElementCollector(document).OfClass(typeof(HostObject)).Select(e => e.Id).ToList());
        var commandData = new ExternalCommandData { Application = new UIApplication(application) { ActiveUIDocument = uiDocument } };

        var folder = AppDomain.CurrentDomain.BaseDirectory;
        Assembly addin = null;
        foreach (var entry in Directory.GetFiles(folder, "*.addin").SelectMany(manifest => XDocument.Load(manifest).Root.Elements("AddIn")))
        {
            addin = Assembly.LoadFrom(Path.Combine(folder, (string)entry.Element("Assembly")));
            var main = addin.GetType((string)entry.Element("FullClassName"), true);
            Activator.CreateInstance(main);
            // Main.OnStartup builds the ribbon, whose button icons go through WPF imaging, which Mono lacks: it is not
            // called, and Main.version, which it records, is set here in its place.
            main.GetField("version").SetValue(null, application.VersionNumber);
        }

        var command = (IExternalCommand)Activator.CreateInstance(addin.GetType(args[1], true));
        string message = null;
        Console.WriteLine($"Revit: {args[1]} {command.Execute(commandData, ref message, new ElementSet())} {message}");
        Print(document);
        return 0;
    }

    static void Print(Document document)
    {
        foreach (HostObjAttributes type in new FilteredElementCollector(document).OfClass(typeof(HostObjAttributes)))
        {
            var parameters = type.ParametersMap.Where(p => p.HasValue).Select(p => p.Name + " = " + p.AsString());
            Console.WriteLine($"{type.GetType().Name} \"{type.Name}\" {(type as WallType)?.Function} {string.Join(", ", parameters)}");
            var structure = type.GetCompoundStructure();
            foreach (var layer in structure.GetLayers())
                Console.WriteLine($"  {layer.Function} {Math.Round(layer.Width * 304.8, 1)} mm {document.GetElement(layer.MaterialId)?.Name}");
            Console.WriteLine($"  shell layers {structure.GetNumberOfShellLayers(ShellLayerType.Exterior)} exterior, {structure.GetNumberOfShellLayers(ShellLayerType.Interior)} interior; " +
                $"structural layer {structure.StructuralMaterialIndex}, variable layer {structure.VariableLayerIndex}; end cap {structure.EndCap}, openings wrapping {structure.OpeningWrapping}");
        }
        foreach (HostObject element in new FilteredElementCollector(document).OfClass(typeof(HostObject)))
            Console.WriteLine($"{element.GetType().Name} \"{element.Name}\": {document.GetElement(element.GetTypeId())?.Name ?? "no type"}");
    }
}
