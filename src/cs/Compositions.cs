using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json;

namespace PluginRevit
{
    partial class Compositions : Controller, IController
    {
    }
}
