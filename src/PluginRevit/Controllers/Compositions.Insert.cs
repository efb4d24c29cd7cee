/*
 * Builds or reuses a layered Revit type (wall, floor/slab, ceiling or roof) from dynamic
 * composition data and returns its integer element id. The type string picks the Revit type class,
 * and a type is looked up by name and id. If none is found, a uniquely named one is created. If
 * one is found, the caller's action option decides whether to create a new type, reuse it, or
 * stop. With no action, an EXISTASK pipe message is sent and -1 is returned. The method then reads
 * the core boundaries, layer indices, materials, functions and thicknesses, adjusts the membrane
 * layers, and passes the parallel lists to the fill method for the type before setting common
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json;

namespace PluginRevit
{
    internal partial class Compositions : Controller, IController
    {
        /// <summary>
        /// Returns the filled type's id on success, 0 on any missing or invalid input, and -1 after
        /// asking the pipe peer what to do with an existing type. The "getexisting" action returns
        /// the existing id without touching its layers.
        /// </summary>
        public override int Insert(dynamic data, dynamic options = null)
        {
            string nazev = data.nazev;
            Logger.Info(nazev);
            string type = null;

            if (ExtractType(data, out type) == false)
                return 0;

            Logger.Info($"type {type}");

            // An unsupported type leaves eltype null and only logs an error. No fill branch below
            // matches such a type, so if execution gets that far the method returns 0.
            Type eltype = null;
            if (type == "Wall")
                eltype = typeof(WallType);
            else if (type == "Slab" || type == "Floor")
                eltype = typeof(FloorType);
            else if (type == "Ceiling")
                eltype = typeof(CeilingType);
            else if (type == "Roof")
                eltype = typeof(RoofType);
            else
                Logger.Error($"Unsupported type {type}");

            Element elementType = null;

            try
            {
                // The id is read with an indexer and cast to int, so a missing or non-numeric id
                // throws into the empty catch below and leaves elementType null.
                elementType = GetByNameAndValritraId(eltype, nazev, (int)data["id"], document);

                if (elementType == null)
                {
                    elementType = CreateUniqueNamed(eltype, nazev);
                }
                else
                {
                    Logger.Info("composition exists");
                    // With "overwrite", or any unrecognised action, the existing type is kept and
                    // execution falls through to refill its layers. Only "createUniqueName"
                    // creates a second, new type.
                    if (options != null && options.action != null)
                    {
                        string action = options.action;
                        Logger.Info("Action is coming: " + action);
                        if (action == "createUniqueName")
                        {
                            elementType = CreateUniqueNamed(eltype, nazev);
                        }
                        else if (action == "overwrite")
                        {
                        }
                        else if (action == "getexisting")
                        {
                            return elementType.Id.IntegerValue;
                        }
                    }
                    else
                    {
                        // With no action given, the peer is asked and -1 is returned. The caller
                        // is expected to call again with options.action set.
                        Logger.Info("asking");
                        PipeMessage messageObj = new PipeMessage();
                        messageObj.command = "EXISTASK";
                        messageObj.subtype = "skladba";
                        messageObj.data.name = elementType.Name.ToString();

                        Event message = new Event("sendPipeMessage");
                        message.set("message", messageObj.createPipeString("purejson"));
                        evHandler.trigger(message);

                        return -1;
                    }
                }
            }
            catch
            {
            }

            // The empty catch above swallows lookup and creation failures, so a null type here
            // ends the method with 0.
            if (elementType == null)
                return 0;

            if (ExtractCoreBoundary(data, out Tuple<int,int> boundaries) == false)
            {
                Logger.Error("CoreBoundary is not part of the composite.");
                return 0;
            }
            int layersAboveWrap = boundaries.Item1;
            int layersBelowWrap = boundaries.Item2;
            Logger.Info($"Jadro\n\tlayersAboveWrap {layersAboveWrap}\n\tlayersBelowWrap {layersBelowWrap}");

            // Stays -8 for types that do not read a structural index (Ceiling, Roof). It becomes
            // -1 when the type reads one but the data lacks it.
            int structuralIndex = -8;
            if (type == "Wall" || type == "Floor" || type == "Slab" )
            {
                if (ExtractStructuralLayerIndex(data, out structuralIndex) == false)
                {

                    Logger.Info("StructuralLayerIndex is not part of the composite."); 
                    structuralIndex = -1;
                }
            }
            Logger.Info($"Structural index {structuralIndex}");

            // Likewise -8 for Wall and Ceiling, and -1 for Floor, Slab or Roof data without a
            // variable index.
            int variableIndex = -8;
            if (type == "Floor" || type == "Slab" || type == "Roof")
            {
                if (ExtractVariableLayerIndex(data, out variableIndex) == false)
                {
                    Logger.Info("VariableLayerIndex is not part of the composite.");
                    variableIndex = -1;
                }

                Logger.Info($"Variable index {variableIndex}");
            }
            if (data.bim_materials == null)
            {

                Logger.Error("bim_materials is not part of the composite.");
                return 0;
            }

            // The names, material data and functions lists are filled together, one entry per
            // material, so they stay index-aligned. The thickness list must follow the same order.
            List<string> layersNames = new List<string>();
            List<dynamic> elementy = new List<dynamic>();
            List<double> layersThicknesses = new List<double>();
            List<MaterialFunctionAssignment> layersFunctions = new List<MaterialFunctionAssignment>();
            // Each material needs data.nazev and vazba.plugin_data.revit.MaterialFunction. The
            // first entry that fails aborts the whole insert with 0.
            foreach (dynamic element in data.bim_materials)
            {
                try
                {
                    layersNames.Add((string)element.data.nazev);
                    elementy.Add(element.data);
                    DecodeMaterialFunction(out var func, (string)element.vazba.plugin_data.revit.MaterialFunction);
                    layersFunctions.Add(func);
                }
                catch(Exception ex)
                {
                    Logger.Error($"Composite layers {ex.Message}");
                    return 0;
                }

            }

            if (data.MaterialsThicknesses == null)
            {
                Logger.Error("MaterialsThicknesses is not part of the composite.");
                return 0;
            }

            // Each entry is cast to double. The loop below indexes thicknesses by the function
            // count, so there must be at least as many thicknesses as materials.
            foreach (dynamic element in data.MaterialsThicknesses)
            {
                layersThicknesses.Add((double)element);
            }

            // check membrane layers:
            List<string> layersFunctionsAndThicknesses = new List<string>();
            for (int i = 0; i < layersFunctions.Count; i++)
            {
                bool isFinish = layersFunctions[i] == MaterialFunctionAssignment.Finish1 || layersFunctions[i] == MaterialFunctionAssignment.Finish2;
                bool isMem = layersFunctions[i] == MaterialFunctionAssignment.Membrane;

                // Finish layers of 1.0 or more are left alone. For the rest, && binds tighter than
                // ||. A membrane of 5.0 becomes Substrate at 5.0. A membrane of 2.0 becomes a
                // membrane of 0. A Finish1 of 0.5 or a Structure of 3.0 becomes a membrane of 0. A
                // membrane already at 0 is unchanged, and a non-membrane of 4.0 or more is
                // unchanged.
                if (!isFinish || !(layersThicknesses[i] >= 1.0))
                {
                    if (isMem && Math.Abs(layersThicknesses[i]) >= 4.0)
                    {
                        Logger.Warning($"Membrane layer {i} ({layersThicknesses[i]} mm) is too thick, changing function to substrate.");
                        layersFunctions[i] = MaterialFunctionAssignment.Substrate;
                    }
                    else if (isMem && Math.Abs(layersThicknesses[i]) > 0 || (!isMem && Math.Abs(layersThicknesses[i]) < 4.0))
                    {
                        Logger.Warning((layersFunctions[i] == MaterialFunctionAssignment.Membrane ? "M" : "Nonm") +
                            $"embrane layer {i} ({layersThicknesses[i]} mm) is to thin, " +
                            $"changing thickness to 0 and function to membrane.");
                        layersThicknesses[i] = 0;
                        layersFunctions[i] = MaterialFunctionAssignment.Membrane;
                    }
                }


                string functionAndThickness = "";
                // The encoded function name, a tab and the thickness form one entry that is used
                // only for the log below.
                EncodeMaterialFunction(layersFunctions[i], out functionAndThickness);
		        functionAndThickness += $"\t {layersThicknesses[i]}";
                layersFunctionsAndThicknesses.Add(functionAndThickness);
            }

            Logger.Info($"Inserting composite ...");
            Logger.Info("Layers:\r\n - " + string.Join("\r\n - ", layersNames));
            Logger.Info("Functions and Thicknesses:\r\n - " + string.Join("\r\n - ", layersFunctionsAndThicknesses));

            Element filledType = null;
            if (type == "Wall")
            {
                EndCapCondition endCap;
                OpeningWrappingCondition opWrap;
                try
                {
                    // End cap and insert wrapping are read only for walls. Either extraction
                    // throwing ends the method with 0.
                    endCap = ExtractEndCapCondition(data);
                    opWrap = ExtractWrappingAtInserts(data);
                }
                catch
                {
                    Logger.Error("WrappingConditions");
                    return 0;
                }

                // Walls get the structural index only, and floors get both indices. Ceilings get
                // neither, and roofs get only the variable index. The fill methods return null on
                // failure, which leads to 0 below.
                filledType = FillCSforWallType(elementType as WallType, elementy, layersThicknesses, layersFunctions, endCap, opWrap, layersAboveWrap, layersBelowWrap, structuralIndex);
            }
            else if (type == "Slab" || type == "Floor")
            {
                filledType = FillCSforFloorType(elementType as FloorType, elementy, layersThicknesses, layersFunctions, layersAboveWrap, layersBelowWrap, structuralIndex, variableIndex);
            }
            else if (type == "Ceiling")
            {
                filledType = FillCSforCeilingType(elementType as CeilingType, elementy, layersThicknesses, layersFunctions, layersAboveWrap, layersBelowWrap);
            }
            else if (type == "Roof")
            {
                filledType = FillCSforRoofType(elementType as RoofType, elementy, layersThicknesses, layersFunctions, layersAboveWrap, layersBelowWrap, variableIndex);
            }            

            if (filledType != null)
            {
                try
                {
                    // A failure while setting common parameters is only logged, and the filled
                    // type's id is still returned.
                    FillCommonParameters(filledType, data);
                }
                catch(Exception ex)
                {
                    Logger.Error($"Exception from FillCommonParameters {ex.Message}.");
                }
                return filledType.Id.IntegerValue;
            }
            else
            {
                return 0;
            }
        }
    }
}
