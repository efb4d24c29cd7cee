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
        Materials materialManager;

        

        Autodesk.Revit.DB.FloorType FillCSforFloorType(Autodesk.Revit.DB.FloorType element, List<object> materials, List<double> thicknesses, List<MaterialFunctionAssignment> materialFunctions, int layersAboveWrap, int layersBelowWrap, int structuralLayerIndex, int variableLayerIndex)
        {
            Logger.Info("New floorType created named " + element.Name);

            CompoundStructure stack = element.GetCompoundStructure();
            List<CompoundStructureLayer> newLayers = new List<CompoundStructureLayer>();
            int index_ = 0;

            foreach (dynamic message in materials)
            {
                JObject jsonOut = new JObject();
                jsonOut["action"] = "getexisting";

                int id_ = materialManager.Insert(message, jsonOut);




                ElementId id = new ElementId(id_);
                CompoundStructureLayer layer_ = new CompoundStructureLayer(Utils.ConvertMmToFeet(thicknesses[index_]), materialFunctions[index_], id);
                index_ += 1;
                newLayers.Add(layer_);
            }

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
            stack.SetNumberOfShellLayers(ShellLayerType.Exterior, layersAboveWrap);
            stack.SetNumberOfShellLayers(ShellLayerType.Interior, layersBelowWrap);
            stack.SetParticipatesInWrapping(0, true);

            IDictionary<int, CompoundStructureError> a_out = null;
            IDictionary<int, int> b_out = null;


            stack.IsValid(document, out a_out, out b_out);

            foreach (var it in a_out)
            {
                Logger.Error(string.Format("Layer {0} error {1}", it.Key, Enum.GetName(typeof(CompoundStructureError), it.Value)));
            }
            Logger.Error(JsonConvert.SerializeObject(a_out));


            element.SetCompoundStructure(stack);

            return element;
        }




        public Autodesk.Revit.DB.WallType FillCSforWallType(Autodesk.Revit.DB.WallType element, List<object> materials, List<double> thicknesses,
            List<MaterialFunctionAssignment> materialFunctions, EndCapCondition endCap, OpeningWrappingCondition wrappingAtEnds, int layersAboveWrap, int layersBelowWrap, int structuralLayerIndex)
        {
            Logger.Info("New wallType created named " + element.Name);

            CompoundStructure stack = element.GetCompoundStructure();
            List<CompoundStructureLayer> newLayers = new List<CompoundStructureLayer>();
            int index_ = 0;
            foreach (dynamic message in materials)
            {
                JObject jsonOut = new JObject();
                jsonOut["action"] = "getexisting";

                int id_ = materialManager.Insert(message, jsonOut);


                ElementId id = new ElementId(id_);
                CompoundStructureLayer layer_ = new CompoundStructureLayer(Utils.ConvertMmToFeet(thicknesses[index_]), materialFunctions[index_], id);
                index_ += 1;
                newLayers.Add(layer_);
            }

            stack.SetLayers(newLayers);

            if (structuralLayerIndex >= 0)
            {
                stack.StructuralMaterialIndex = structuralLayerIndex;

            }
            stack.EndCap = endCap;

            stack.OpeningWrapping = wrappingAtEnds;
            Logger.Info("Layers Above Wrap " + layersAboveWrap);
            Logger.Info("Layers Below Wrap " + layersBelowWrap);
            stack.SetNumberOfShellLayers(ShellLayerType.Exterior, layersAboveWrap);
            stack.SetNumberOfShellLayers(ShellLayerType.Interior, layersBelowWrap);
            stack.SetParticipatesInWrapping(0, true);

            IDictionary<int, CompoundStructureError> a_out = null;
            IDictionary<int, int> b_out = null;


            stack.IsValid(document, out a_out, out b_out);

            foreach (var it in a_out)
            {
                Logger.Error(string.Format("Layer {0} error {1}", it.Key, Enum.GetName(typeof(CompoundStructureError), it.Value)));
            }

            element.SetCompoundStructure(stack);



            return element;
        }

        Element CreateUniqueNamed(Type t, string name, Autodesk.Revit.DB.Document doc = null)
        {
            if (doc == null)
            {
                doc = this.document;
            }


            List<string> lines = new List<string>();
            Element copyEl = null;



            var wallTypeCollector = new FilteredElementCollector(sampleDoc).OfClass(t);
            foreach (HostObjAttributes c in wallTypeCollector)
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
                lines.Add(c.Name);
                break;
            }
            string message = string.Join("\n ", lines);
            if (copyEl == null)
            {
                Logger.Error("No copyable wall with compound structure.");
                return null;
            }

            var finalName = GetUniqueName(t, name, doc);



            ElementId copyId = copyEl.Id;
            object newObject = null;
            List<ElementId> listCopy = new List<ElementId>();
            listCopy.Add(copyId);
            ICollection<ElementId> copied = null;
            try
            {
                copied = ElementTransformUtils.CopyElements(sampleDoc, listCopy, doc, null, null);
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
            if (newId.IntegerValue > 0)
            {
                newObject = doc.GetElement(newId);
                if (newObject == null)
                {
                    Logger.Error("New element cannot be copied:" + newId.IntegerValue.ToString());
                    return null;
                }

                var newElem = newObject as Element;

                newElem.Name = finalName;



                return newElem;
            }
            else
            {
                Logger.Error("New element cannot be copied.");
                return null;
            }
        }

        public Autodesk.Revit.UI.Result DumpWallTypes(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var wallTypeCollector = new FilteredElementCollector(document);
            wallTypeCollector.OfClass(typeof(WallType));
            var lclWTList = new List<string>();
            foreach (object o in wallTypeCollector)
            {
                var wType = (WallType)o;
                var name = wType.Name;
                lclWTList.Add(name);
                Logger.Info(name);
            }
            var lclWallTypes = lclWTList.ConvertAll((string r) => r.ToString());
            lclWallTypes.Sort();
            Logger.Info("WallTypes:\r\n" + string.Join("\r\n", lclWallTypes));

            return Result.Succeeded;
        }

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


        private Material GetMaterial(string name)
        {
            var lclFilt = new FilteredElementCollector(uiDocument.Document);
            lclFilt.WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Materials));

            var filtered = lclFilt.Where((element) => element.Name == name);

            if (filtered.Count() == 0)
            {
                return null;
            }
            return filtered.First() as Material;
        }

        public string GetUniqueName(Type t, string name, Autodesk.Revit.DB.Document doc)
        {
            if (doc == null)
            {
                doc = this.document;
            }

            List<string> list_ = new List<string>();

            var wallTypeCollector = new FilteredElementCollector(doc).OfClass(t);
            foreach (HostObjAttributes c in wallTypeCollector)
            {
                list_.Add(c.Name);
            }

            var finalName = name;
            int i = 2;
            while (list_.FindIndex(x => x == finalName) != -1)
            {
                finalName = name + $" ({i})";
                i++;
            }


            return finalName;
        }


        public Element GetByNameAndValritraId(Type t, string name, int id, Autodesk.Revit.DB.Document doc = null)
        {
            if (doc == null)
            {
                doc = this.document;
            }
            Element theEl = null;
            int minCoppy = -1;
            int coppy = -1;
            String sCoppy = "";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(name) + "( \\((\\d*)\\))?$");
            Logger.Info("getting by name and valritra id - " + name + " | " + id);
            Logger.Info(name);
            var wallTypeCollector = new FilteredElementCollector(doc).OfClass(t);
            foreach (HostObjAttributes c in wallTypeCollector)
            {
                try
                {
                    var match = regex.Match(c.Name);
                    Logger.Info(c.Name + " | " + match.Success + " | " + this.GetProjectParameter(c, "VALRITRA_ID").AsInteger() + "(" + (this.GetProjectParameter(c, "VALRITRA_ID").AsInteger() == id) + ")");

                    if (match.Success && this.GetProjectParameter(c, "VALRITRA_ID").AsInteger() == id)
                    {
                        Logger.Info("EXISTING FOUND: " + c.Name + " | " + match.Groups[2]);

                        sCoppy = match.Groups[2].Value.ToString();
                        if (sCoppy == "")
                        {
                            coppy = 0;

                            if (c.Name == name)
                            {
                                return c;
                            }
                        }
                        coppy = int.Parse(sCoppy);



                        if (coppy < minCoppy || minCoppy == -1)
                        {
                            minCoppy = coppy;
                            theEl = c;
                        }




                    }

                }
                catch (Exception ex)
                {
                    Logger.Warning(ex.Message);
                }

            }

            return theEl;


        }

    }
}
