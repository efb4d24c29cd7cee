/*
 * Turns a composition record, received as dynamic JSON, into settings of a Revit host type. The
 * Extract methods pull single fields from data.revit.plugin_data, and the two material-function
 * methods translate between JSON names and MaterialFunctionAssignment. The two Fill methods build
 * a compound structure from parallel lists of materials, millimetre thicknesses and functions.
 * They resolve each layer's material through materialManager.Insert with the action getexisting,
 * set the layers before the shell counts, and write the structure back to the type. Validation
 * errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;

namespace PluginRevit {
	partial class Compositions : Controller, IController {
		/// <summary>
		/// Takes the order as a number or as a numeric string, because the string cast works on
		/// both: 1 and "1" each give 1. A missing field, a missing revit or plugin_data object, or
		/// a non-numeric string ends in an exception, which returns false with index 0.
		/// </summary>
		static bool ExtractVariableLayerIndex(dynamic data, out int index) {
			index = 0;

			try {
				if (!int.TryParse((string) data.revit.plugin_data.variable_layer_order, out index))
					index = (int) data.revit.plugin_data.variable_layer_order;
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Follows the same rules as the variable layer order, but reads structural_layer_order.
		/// </summary>
		static bool ExtractStructuralLayerIndex(dynamic data, out int index) {
			index = 0;

			try {
				if (!int.TryParse((string) data.revit.plugin_data.structural_layer_order, out index))
					index = (int) data.revit.plugin_data.structural_layer_order;
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when the field is missing or null, and also when it holds an object or
		/// array, because the string cast throws on those.
		/// </summary>
		static bool ExtractType(dynamic data, out string type) {
			type = null;

			try {
				type = (string) data.revit.plugin_data.type;
			} catch {
				return false;
			}
			return type != null;
		}

		/// <summary>
		/// Needs an array of at least two integers. For example, [2, 1] gives (2, 1). A shorter
		/// array, non-numeric entries or a missing path make it return false with a null tuple.
		/// </summary>
		static bool ExtractCoreBoundary(dynamic data, out Tuple<int, int> boundaries) {
			boundaries = null;

			try {
				boundaries = new Tuple<int, int>((int) data.revit.plugin_data.core_boundary[0], (int) data.revit.plugin_data.core_boundary[1]);
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Keys must match exactly, including case. An unknown name returns false and leaves
		/// function at its default, None. A null name makes the dictionary throw
		/// ArgumentNullException.
		/// </summary>
		static bool DecodeMaterialFunction(out MaterialFunctionAssignment function, string stringValue) {
			Dictionary<string, MaterialFunctionAssignment> mapping = new Dictionary<string, MaterialFunctionAssignment> {
				{ "Finish1", MaterialFunctionAssignment.Finish1 },
				{ "Finish2", MaterialFunctionAssignment.Finish2 },
				{ "Insulation", MaterialFunctionAssignment.Insulation },
				{ "Membrane", MaterialFunctionAssignment.Membrane },
				{ "None", MaterialFunctionAssignment.None },
				{ "StructuralDeck", MaterialFunctionAssignment.StructuralDeck },
				{ "Structure", MaterialFunctionAssignment.Structure },
				{ "Substrate", MaterialFunctionAssignment.Substrate }
			};

			return mapping.TryGetValue(stringValue, out function);
		}

		/// <summary>
		/// Maps the same eight values back to the same names, so encoding a decoded name gives that
		/// name again.
		/// </summary>
		static bool EncodeMaterialFunction(MaterialFunctionAssignment function, out string stringValue) {
			Dictionary<MaterialFunctionAssignment, string> mapping = new Dictionary<MaterialFunctionAssignment, string> {
				{ MaterialFunctionAssignment.Finish1, "Finish1" },
				{ MaterialFunctionAssignment.Finish2, "Finish2" },
				{ MaterialFunctionAssignment.Insulation, "Insulation"},
				{ MaterialFunctionAssignment.Membrane, "Membrane" },
				{ MaterialFunctionAssignment.None, "None" },
				{ MaterialFunctionAssignment.StructuralDeck, "StructuralDeck" },
				{ MaterialFunctionAssignment.Structure, "Structure" },
				{ MaterialFunctionAssignment.Substrate, "Substrate" }
			};

			return mapping.TryGetValue(function, out stringValue);
		}

		/// <summary>
		/// "Both" maps to ExteriorAndInterior. "Do_not_weap", any other string and a missing field
		/// (null) all fall to None. Unlike the index helpers, nothing here catches a missing revit
		/// or plugin_data object.
		/// </summary>
		static OpeningWrappingCondition ExtractWrappingAtInserts(dynamic data) {
			switch ((string) data.revit.plugin_data.wrapping_at_inserts) {
			case "Exterior":
				return OpeningWrappingCondition.Exterior;
			case "Interior":
				return OpeningWrappingCondition.Interior;
			case "Both":
				return OpeningWrappingCondition.ExteriorAndInterior;
			case "Do_not_weap":
				return OpeningWrappingCondition.None;
			default:
				return OpeningWrappingCondition.None;
			}
		}

		/// <summary>
		/// "None", any unlisted string and a missing field all give NoEndCap.
		/// </summary>
		static EndCapCondition ExtractEndCapCondition(dynamic data) {
			switch ((string) data.revit.plugin_data.wrapping_at_ends) {
			case "Exterior":
				return EndCapCondition.Exterior;
			case "Interior":
				return EndCapCondition.Interior;
			case "None":
				return EndCapCondition.NoEndCap;
			default:
				return EndCapCondition.NoEndCap;
			}
		}

		/// <summary>
		/// Reads the three lists in step by one index, so they need at least as many entries as
		/// materials; a shorter list throws ArgumentOutOfRangeException. A negative
		/// variableLayerIndex leaves the structure's variable layer unchanged.
		/// </summary>
		RoofType FillCSforRoofType(
			RoofType element,
			List<dynamic> materials,
			List<double> thicknesses,
			List<MaterialFunctionAssignment> materialFunctions,
			int layersAboveWrap,
			int layersBelowWrap,
			int variableLayerIndex
		) {
			Logger.Info("New roofType created named " + element.Name);
			CompoundStructure cs = element.GetCompoundStructure();
			List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();

			int i = 0;
			foreach (dynamic data in materials) {
				dynamic options = new JObject();
				options.action = "getexisting";

				// Reads thickness and function at the same index before the increment. With i = 0,
				// the layer takes thicknesses[0] (millimetres, converted to feet) and
				// materialFunctions[0]; the next material then uses 1.
				CompoundStructureLayer layer = new CompoundStructureLayer(
					Utils.ConvertMmToFeet(thicknesses[i]),
					materialFunctions[i++],
					new ElementId(materialManager.Insert(data, options))
				);

				layers.Add(layer);
			}

			cs.SetLayers(layers);

			if (variableLayerIndex >= 0) {
				cs.VariableLayerIndex = variableLayerIndex;
			}

			Logger.Info("Layers Above Wrap " + layersAboveWrap);
			Logger.Info("Layers Below Wrap " + layersBelowWrap);
			// These calls come after SetLayers because the shell counts refer to the new layer
			// list.
			cs.SetNumberOfShellLayers(ShellLayerType.Exterior, layersAboveWrap);
			cs.SetNumberOfShellLayers(ShellLayerType.Interior, layersBelowWrap);

			IDictionary<int, CompoundStructureError> errors = null;
			IDictionary<int, int> layer_ids = null;
			// The boolean result is not used: each reported error is logged with its layer index,
			// and the structure is stored anyway.
			cs.IsValid(document, out errors, out layer_ids);
			foreach (KeyValuePair<int, CompoundStructureError> error in errors) {
				Logger.Error(string.Format("Layer {0} error {1}", error.Key, Enum.GetName(typeof(CompoundStructureError), error.Value)));
			}

			// GetCompoundStructure hands out a copy, so none of the changes reach the type until
			// this call.
			element.SetCompoundStructure(cs);

			return element;
		}

		/// <summary>
		/// Does the same as the roof version, except that it never sets a variable layer and it
		/// marks layer 0 as wrapping.
		/// </summary>
		CeilingType FillCSforCeilingType(
			CeilingType element,
			List<dynamic> materials,
			List<double> thicknesses,
			List<MaterialFunctionAssignment> materialFunctions,
			int layersAboveWrap,
			int layersBelowWrap
		) {
			Logger.Info("New ceilingType created named " + element.Name);
			CompoundStructure cs = element.GetCompoundStructure();
			List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();

			int i = 0;
			foreach (dynamic data in materials) {
				dynamic options = new JObject();
				options.action = "getexisting";

				CompoundStructureLayer layer = new CompoundStructureLayer(
					Utils.ConvertMmToFeet(thicknesses[i]),
					materialFunctions[i++],
					new ElementId(materialManager.Insert(data, options))
				);

				layers.Add(layer);
			}

			cs.SetLayers(layers);

			Logger.Info("Layers Above Wrap " + layersAboveWrap);
			Logger.Info("Layers Below Wrap " + layersBelowWrap);
			cs.SetNumberOfShellLayers(ShellLayerType.Exterior, layersAboveWrap);
			cs.SetNumberOfShellLayers(ShellLayerType.Interior, layersBelowWrap);
			cs.SetParticipatesInWrapping(0, true);

			IDictionary<int, CompoundStructureError> errors = null;
			IDictionary<int, int> layer_ids = null;
			cs.IsValid(document, out errors, out layer_ids);
			foreach (KeyValuePair<int, CompoundStructureError> error in errors) {
				Logger.Error(string.Format("Layer {0} error {1}", error.Key, Enum.GetName(typeof(CompoundStructureError), error.Value)));
			}

			element.SetCompoundStructure(cs);

			return element;
		}
	}
}
