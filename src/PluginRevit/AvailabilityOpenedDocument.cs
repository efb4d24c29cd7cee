using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PluginRevit
{
    /*
     * "Databáze produktů" is available only while a document is open
     */
    class AvailabilityOpenedDocument : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Revit calls this to enable the button. A null ActiveUIDocument means no document is
            // open, so the command stays disabled.
            return applicationData.ActiveUIDocument != null;
        }
    }
}
