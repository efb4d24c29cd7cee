/*
 * Returns the integer element id of the material carrying the requested id in its VALRITRA_ID
 * project parameter. It reuses a material named with the requested name, optionally followed by a
 * numeric suffix. Otherwise it creates one under the first unused name and tags it with the id.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PluginRevit {
	class Materials : Controller, IController {
		public Materials(Browser browser, ExternalCommandData commandData, EventHandler evHandler, Document sampleDoc) : base(browser, commandData, evHandler, sampleDoc) {
		}

		public override int Insert(dynamic data, dynamic options = null) {
			string nazev = data.nazev;
			int id = (int) data.id;
			Regex regex = new Regex("^" + Regex.Escape(nazev) + "( \\((\\d*)\\))?$");
			FilteredElementCollector materials = new FilteredElementCollector(document).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Materials));

			foreach (Element material in materials) {
				if (regex.IsMatch(material.Name) && GetProjectParameter(material, "VALRITRA_ID").AsInteger() == id)
					return material.Id.IntegerValue;
			}

			string name = nazev;
			// For "Beton", with "Beton" and "Beton (2)" already taken by any material, the loop
			// tries "Beton (2)" and then settles on "Beton (3)".
			for (int i = 2; materials.Any(m => m.Name == name); i++)
				name = nazev + $" ({i})";

			ElementId newId = Material.Create(document, name);
			SetProjectParameter<int>(document.GetElement(newId), "VALRITRA_ID", id);
			Logger.Info("New material created named " + name);
			return newId.IntegerValue;
		}
	}
}
