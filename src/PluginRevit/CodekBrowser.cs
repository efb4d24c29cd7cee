/*
 * Starts cefsimple.exe from a folder next to the add-in assembly and points it at one VALRITRA
 * tool's web page. No pipe name is passed, so the page has no channel back to Revit. Each subclass
 * supplies only the tool segment of the URL. When ProcessHost.Start reports false the failure is
 * only logged, and Revit is still told the command succeeded.
 */
namespace PluginRevit
{
    /*
     * Opens a VALRITRA calculation tool in our browser, with no pipe
     */
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    abstract class CodekBrowser : Autodesk.Revit.UI.IExternalCommand
    {
        protected abstract string tool { get; }

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            var assemblyFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Cuts the path at its last dot, so the browser is looked for in a folder named like
            // the assembly: C:\Addins\PluginRevit.dll gives C:\Addins\PluginRevit\cefsimple.exe.
            assemblyFolder = assemblyFolder.Substring(0, assemblyFolder.LastIndexOf('.'));

            var url = "https://valritra.example/www/" + tool + "/?os=win&build=1.000";

            if (!new ProcessHost().Start(null, assemblyFolder + "\\cefsimple.exe", "--url=\"" + url + "\""))
            {
                Logger.Error("process.Start " + tool);
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    class CodekBrowserEnergetika : CodekBrowser { protected override string tool => "energetika"; }

    class CodekBrowserTeptech1d : CodekBrowser { protected override string tool => "teptech1d"; }

    class CodekBrowserTeptech2d : CodekBrowser { protected override string tool => "teptech2d"; }

    class CodekBrowserAkustika : CodekBrowser { protected override string tool => "akustika"; }

    class CodekBrowserAntiradon : CodekBrowser { protected override string tool => "antiradon"; }

    class CodekBrowserStandardy : CodekBrowser { protected override string tool => "standardy"; }

    class CodekBrowserHydroizolace : CodekBrowser { protected override string tool => "hydroizolace"; }
}
