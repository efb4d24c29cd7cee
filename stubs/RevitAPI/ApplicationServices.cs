// Stand-in for Revit's API, namespaces Autodesk.Revit.ApplicationServices, .Attributes and .Exceptions, and the
// namespaces that PluginRevit imports without using anything from them: only what PluginRevit calls.
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public string VersionNumber => "2024";

        // A document file is plain text, one element a line: Class|Name, or Class|Name|Type name for a placed element.
        // Types get an empty compound structure. The path may use '\' as PluginRevit writes it.
        public Document OpenDocumentFile(string filePath)
        {
            var document = new Document();
            foreach (var line in File.ReadAllLines(filePath.Replace('\\', Path.DirectorySeparatorChar)).Where(l => l.Trim() != ""))
            {
                var fields = line.Trim().Split('|');
                var element = (Element)Activator.CreateInstance(typeof(Element).Assembly.GetType("Autodesk.Revit.DB." + fields[0], true));
                element.Name = fields[1];
                if (fields.Length > 2)
                    ((HostObject)element).typeId = document.Elements.First(e => e is ElementType && e.Name == fields[2]).Id;
                document.Add(element);
            }
            return document;
        }
    }

    public class ControlledApplication
    {
        public string VersionNumber => "2024";
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB.Structure { internal class Placeholder { } }

namespace Autodesk.Revit.DB.Architecture { internal class Placeholder { } }

namespace Autodesk.Revit.DB.IFC { internal class Placeholder { } }

namespace Autodesk.Revit.DB.Analysis { internal class Placeholder { } }
