/*
 * Hands the Revit context to the base Controller, then builds a Materials instance from the same
 * four arguments.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json;

namespace PluginRevit
{
    partial class Compositions : Controller, IController
    {
        public Compositions(Browser browser, ExternalCommandData commandData, EventHandler evHandler, Document sampleDoc) : base(browser, commandData, evHandler, sampleDoc)
        {
            // The Materials instance shares this controller's browser, command data, event handler
            // and document.
            materialManager = new Materials(browser, commandData, evHandler, sampleDoc);
        }
    }
}
