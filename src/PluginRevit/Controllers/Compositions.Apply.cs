/*
 * Retypes the current selection: it builds an element type from the given data through Insert,
 * then assigns that type to each selected wall, floor or roof whose kind matches it. Ceilings are
 * only logged, and the new type's id is returned.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace PluginRevit
{
    internal partial class Compositions : Controller, IController
    {

        public override int Apply(dynamic data, dynamic options = null)
        {
            ElementSet selectedElementSet = new ElementSet();
            foreach (ElementId id in uiDocument.Selection.GetElementIds())
            {
                selectedElementSet.Insert(document.GetElement(id));
            }
            // Checked before Insert runs, so an empty selection throws without creating any type.
            if (selectedElementSet.IsEmpty)
            {
                string msg = "Please select at least one wall/floor/roof.";
                Logger.Error(msg);
                throw new Exception(msg);
            }
            int id_return;
            ElementType elementType;
            id_return = Insert(data, options);
            // If the id does not resolve to an ElementType, this is null and no element gets
            // retyped.
            elementType = document.GetElement(new ElementId(id_return)) as ElementType;
            foreach (Element element in selectedElementSet)
            {
                // An element whose kind doesn't match the type, such as a wall given a floor type,
                // is skipped without a log.
                if (element is Wall && elementType is WallType)
                {
                    (element as Wall).WallType = elementType as WallType;
                }
                else if (element is Floor && elementType is FloorType)
                {
                    (element as Floor).FloorType = elementType as FloorType;
                }
                else if (element is RoofBase && elementType is RoofType)
                {
                    (element as RoofBase).RoofType = elementType as RoofType;
                }
                else if (element is Ceiling)
                {
                    Logger.Error("I have no idea how bind compoundStructure to Ceiling, just RoofBase at this moment.");
                }
                else if (element is CeilingAndFloor)
                {
                    Logger.Error("I have no idea how bind compoundStructure to CeilingAndFloor, just RoofBase at this moment.");
                }
            }
            return id_return;
        }
    }
}
