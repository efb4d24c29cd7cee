/*
 * Creates and finds Revit floor and wall types that carry layered compound structures.
 * CreateUniqueNamed copies the first copyable type of the requested class that has a compound
 * structure from sampleDoc into the target document, and names the copy through GetUniqueName.
 * FillCSforFloorType and FillCSforWallType read a type's existing compound structure, so they need
 * a type that already has one, such as such a copy. They replace its layers with ones built from
 * materials resolved through materialManager, apply structural, variable and shell settings, log
 * validation errors and write the structure back. GetByNameAndValritraId finds an existing type by
 * base name plus the VALRITRA_ID project parameter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpfPoint = System.Windows.Point;
namespace PluginRevit
{
    partial class Compositions : Controller, IController
    {
        /// <summary>
        /// Resolves each layer's material description to an integer element id through Insert. It
        /// must be set before either fill method runs, because both call it for every material.
        /// </summary>
        Materials materialManager;

        

        /// <summary>
        /// materials, thicknesses and materialFunctions are parallel lists read at the same index
        /// i. thicknesses and materialFunctions need at least as many entries as materials, or
        /// indexing throws. A negative structuralLayerIndex or variableLayerIndex leaves that
        /// setting as the copied structure had it. The same element instance is returned after its
        /// structure is written back.
        /// </summary>
        Autodesk.Revit.DB.FloorType FillCSforFloorType(Autodesk.Revit.DB.FloorType element, List<object> materials, List<double> thicknesses, List<MaterialFunctionAssignment> materialFunctions, int layersAboveWrap, int layersBelowWrap, int structuralLayerIndex, int variableLayerIndex)
        {
            Logger.Info("New floorType created named " + element.Name);

            CompoundStructure stack = element.GetCompoundStructure();
            List<CompoundStructureLayer> newLayers = new List<CompoundStructureLayer>();
            int i = 0;

            // The element type is dynamic, so the Insert overload is chosen at run time from each
            // material's actual type. A new options object is built for every call.
            foreach (dynamic material in materials)
            {
                JObject options = new JObject();
                options["action"] = "getexisting";

                int materialId = materialManager.Insert(material, options);




                ElementId id = new ElementId(materialId);
                // Thicknesses arrive in millimetres and go through Utils.ConvertMmToFeet because
                // Revit stores lengths internally in feet.
                CompoundStructureLayer layer = new CompoundStructureLayer(Utils.ConvertMmToFeet(thicknesses[i]), materialFunctions[i], id);
                i += 1;
                newLayers.Add(layer);
            }

            // SetLayers replaces every existing layer. The structural, variable and wrapping
            // indexes below are zero-based positions in newLayers.
            stack.SetLayers(newLayers);

            if (structuralLayerIndex >= 0)
            {
                stack.StructuralMaterialIndex = structuralLayerIndex;

            }


            if (variableLayerIndex >= 0)
            {

                stack.VariableLayerIndex = variableLayerIndex;
            }

            Logger.Info("Layers Above Wrap " + layersAboveWrap);
            Logger.Info("Layers Below Wrap " + layersBelowWrap);
            // The exterior shell count takes the layers-above value and the interior count takes
            // the layers-below value.
            stack.SetNumberOfShellLayers(ShellLayerType.Exterior, layersAboveWrap);
            stack.SetNumberOfShellLayers(ShellLayerType.Interior, layersBelowWrap);
            // Layer 0, the first entry in materials, is marked to take part in wrapping.
            stack.SetParticipatesInWrapping(0, true);

            IDictionary<int, CompoundStructureError> errors = null;
            IDictionary<int, int> layerIds = null;


            // IsValid fills errors with entries keyed by layer index. Its result only drives
            // logging: SetCompoundStructure still runs when errors are reported.
            stack.IsValid(document, out errors, out layerIds);

            foreach (var error in errors)
            {
                Logger.Error(string.Format("Layer {0} error {1}", error.Key, Enum.GetName(typeof(CompoundStructureError), error.Value)));
            }
            Logger.Error(JsonConvert.SerializeObject(errors));


            element.SetCompoundStructure(stack);

            return element;
        }




        /// <summary>
        /// Follows the same layer-building steps as FillCSforFloorType. It differs in two ways: it
        /// sets end-cap and insert-wrapping conditions, and it has no variable-layer index.
        /// </summary>
        public Autodesk.Revit.DB.WallType FillCSforWallType(Autodesk.Revit.DB.WallType element, List<object> materials, List<double> thicknesses,
            List<MaterialFunctionAssignment> materialFunctions, EndCapCondition endCap, OpeningWrappingCondition wrappingAtInserts, int layersAboveWrap, int layersBelowWrap, int structuralLayerIndex)
        {
            Logger.Info("New wallType created named " + element.Name);

            CompoundStructure stack = element.GetCompoundStructure();
            List<CompoundStructureLayer> newLayers = new List<CompoundStructureLayer>();
            int i = 0;
            foreach (dynamic material in materials)
            {
                JObject options = new JObject();
                options["action"] = "getexisting";

                int materialId = materialManager.Insert(material, options);


                ElementId id = new ElementId(materialId);
                CompoundStructureLayer layer = new CompoundStructureLayer(Utils.ConvertMmToFeet(thicknesses[i]), materialFunctions[i], id);
                i += 1;
                newLayers.Add(layer);
            }

            stack.SetLayers(newLayers);

            if (structuralLayerIndex >= 0)
            {
                stack.StructuralMaterialIndex = structuralLayerIndex;

            }
            stack.EndCap = endCap;

            stack.OpeningWrapping = wrappingAtInserts;
            Logger.Info("Layers Above Wrap " + layersAboveWrap);
            Logger.Info("Layers Below Wrap " + layersBelowWrap);
            stack.SetNumberOfShellLayers(ShellLayerType.Exterior, layersAboveWrap);
            stack.SetNumberOfShellLayers(ShellLayerType.Interior, layersBelowWrap);
            stack.SetParticipatesInWrapping(0, true);

            IDictionary<int, CompoundStructureError> errors = null;
            IDictionary<int, int> layerIds = null;


            stack.IsValid(document, out errors, out layerIds);

            foreach (var error in errors)
            {
                Logger.Error(string.Format("Layer {0} error {1}", error.Key, Enum.GetName(typeof(CompoundStructureError), error.Value)));
            }

            element.SetCompoundStructure(stack);



            return element;
        }

        /// <summary>
        /// Copies from sampleDoc whatever doc is. The loop casts every collected element to
        /// HostObjAttributes, so t must be a type class such as WallType or FloorType. Every
        /// failure path logs and returns null. Revit only lets CopyElements modify doc inside an
        /// open transaction there.
        /// </summary>
        Element CreateUniqueNamed(Type t, string name, Autodesk.Revit.DB.Document doc = null)
        {
            if (doc == null)
            {
                doc = this.document;
            }


            Element copyEl = null;



            var typeCollector = new FilteredElementCollector(sampleDoc).OfClass(t);
            foreach (HostObjAttributes c in typeCollector)
            {
                if (!c.CanBeCopied)
                {

                    continue;
                }
                if (c.GetCompoundStructure() == null)
                {

                    continue;
                }
                copyEl = c;
                break;
            }
            if (copyEl == null)
            {
                Logger.Error("No copyable wall with compound structure.");
                return null;
            }

            // The unique name is computed before the copy exists, so the copy does not collide
            // with itself.
            var finalName = GetUniqueName(t, name, doc);



            ElementId copyId = copyEl.Id;
            Element newElement = null;
            List<ElementId> ids = new List<ElementId>();
            ids.Add(copyId);
            ICollection<ElementId> copied = null;
            try
            {
                // A null transform and null options copy the type into doc with default handling.
                copied = ElementTransformUtils.CopyElements(sampleDoc, ids, doc, null, null);
            }
            catch (Exception e)
            {
                Logger.Error($"CopyElements {e.Message}");
                return null;
            }
            if (copied == null || copied.Count != 1)
            {
                Logger.Error($"copied && copied.Count == {(copied == null ? -1 : copied.Count)}");
                return null;
            }
            ElementId newId = copied.First();
            // A copied id that is not positive is treated as a failed copy.
            if (newId.IntegerValue > 0)
            {
                newElement = doc.GetElement(newId);
                if (newElement == null)
                {
                    Logger.Error("New element cannot be copied:" + newId.IntegerValue.ToString());
                    return null;
                }

                newElement.Name = finalName;



                return newElement;
            }
            else
            {
                Logger.Error("New element cannot be copied.");
                return null;
            }
        }

        /// <summary>
        /// Each name is logged in collector order, then the whole list is logged again, sorted and
        /// joined with CRLF.
        /// </summary>
        public Autodesk.Revit.UI.Result DumpWallTypes(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var typeCollector = new FilteredElementCollector(document);
            typeCollector.OfClass(typeof(WallType));
            var names = new List<string>();
            foreach (WallType wType in typeCollector)
            {
                var name = wType.Name;
                names.Add(name);
                Logger.Info(name);
            }
            names.Sort();
            Logger.Info("WallTypes:\r\n" + string.Join("\r\n", names));

            return Result.Succeeded;
        }

        /// <summary>
        /// Cancels with a dialog when nothing is selected. Otherwise it starts a transaction, walks
        /// the selection until the first Wall, and commits. Any exception is copied into message
        /// and the transaction is rolled back.
        /// </summary>
        public Autodesk.Revit.UI.Result Test(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Transaction trans = new Transaction(uiDocument.Document, "Create CompoundStructure for Wall");
            try
            {
                ElementSet selectedElements = new ElementSet();
                foreach (ElementId id in uiDocument.Selection.GetElementIds())
                {
                    selectedElements.Insert(uiDocument.Document.GetElement(id));
                }
                if (selectedElements.IsEmpty)
                {
                    TaskDialog.Show("Error", "Please select one wall at least.");
                    return Result.Cancelled;
                }
                trans.Start();

                if (selectedElements.IsEmpty) return Result.Failed;
                foreach (Element element in selectedElements)
                {
                    if (element is Autodesk.Revit.DB.Wall)
                    {
                        break;
                    }




                }

                trans.Commit();
                return Result.Succeeded;
            }
            catch (System.Exception e)
            {
                message = e.Message;
                trans.RollBack();
                return Result.Failed;
            }
        }


        /// <summary>
        /// Returns the first element in the Materials category whose name matches exactly, cast to
        /// Material, or null when none does. It queries uiDocument.Document, not the document
        /// field.
        /// </summary>
        private Material GetMaterial(string name)
        {
            var materials = new FilteredElementCollector(uiDocument.Document);
            materials.WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Materials));

            var filtered = materials.Where((element) => element.Name == name);

            if (filtered.Count() == 0)
            {
                return null;
            }
            return filtered.First() as Material;
        }

        /// <summary>
        /// Appends " (n)" starting at 2 until the name is free, comparing exact, case-sensitive
        /// names of types of class t in doc. Example: if "Wall" and "Wall (2)" exist, "Wall" is
        /// tried, then "Wall (2)", and "Wall (3)" is returned.
        /// </summary>
        public string GetUniqueName(Type t, string name, Autodesk.Revit.DB.Document doc)
        {
            if (doc == null)
            {
                doc = this.document;
            }

            List<string> names = new List<string>();

            var typeCollector = new FilteredElementCollector(doc).OfClass(t);
            foreach (HostObjAttributes c in typeCollector)
            {
                names.Add(c.Name);
            }

            var finalName = name;
            int i = 2;
            while (names.FindIndex(x => x == finalName) != -1)
            {
                finalName = name + $" ({i})";
                i++;
            }


            return finalName;
        }


        /// <summary>
        /// Among types of class t whose VALRITRA_ID equals id, an exact name match is returned at
        /// once. Otherwise the match with the lowest copy number wins: with "Floor (3)" and "Floor
        /// (2)" present, "Floor (2)" is returned. It returns null when nothing matches.
        /// </summary>
        public Element GetByNameAndValritraId(Type t, string name, int id, Autodesk.Revit.DB.Document doc = null)
        {
            if (doc == null)
            {
                doc = this.document;
            }
            Element found = null;
            int minCopyNumber = -1;
            int copyNumber = -1;
            string copyNumberText = "";
            // Matches the escaped name alone or followed by " (digits)". Group 2 holds the digits
            // and is empty when there is no suffix.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(name) + "( \\((\\d*)\\))?$");
            Logger.Info("getting by name and valritra id - " + name + " | " + id);
            Logger.Info(name);
            var typeCollector = new FilteredElementCollector(doc).OfClass(t);
            foreach (HostObjAttributes c in typeCollector)
            {
                // Any exception for a single type, for instance while reading its VALRITRA_ID, is
                // logged as a warning, and the loop moves on to the next type.
                try
                {
                    var match = regex.Match(c.Name);
                    Logger.Info(c.Name + " | " + match.Success + " | " + this.GetProjectParameter(c, "VALRITRA_ID").AsInteger() + "(" + (this.GetProjectParameter(c, "VALRITRA_ID").AsInteger() == id) + ")");

                    if (match.Success && this.GetProjectParameter(c, "VALRITRA_ID").AsInteger() == id)
                    {
                        Logger.Info("EXISTING FOUND: " + c.Name + " | " + match.Groups[2]);

                        copyNumberText = match.Groups[2].Value;
                        // An empty group with a name equal to name returns at once. A name ending
                        // in " ()" also leaves the group empty, so int.Parse("") throws and the
                        // catch skips that type.
                        if (copyNumberText == "")
                        {
                            copyNumber = 0;

                            if (c.Name == name)
                            {
                                return c;
                            }
                        }
                        copyNumber = int.Parse(copyNumberText);



                        // minCopyNumber of -1 means no candidate has been kept yet, so the first
                        // match is always kept.
                        if (copyNumber < minCopyNumber || minCopyNumber == -1)
                        {
                            minCopyNumber = copyNumber;
                            found = c;
                        }




                    }

                }
                catch (Exception ex)
                {
                    Logger.Warning(ex.Message);
                }

            }

            return found;


        }

    }
}
