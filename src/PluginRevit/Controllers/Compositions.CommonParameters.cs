/*
 * Copies shared fields from a JSON item description onto a Revit element. The item id goes to a
 * project parameter. Selected entries from property groups under "data_bim" go to built-in
 * parameters, and a wall type also gets its interior or exterior function. Each group is checked
 * on its own, so a missing group skips only its own parameters.
 */
using System.Windows.Controls;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows.Automation.Peers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Autodesk.Revit.DB.Structure;
using System.CodeDom;
using System.Resources;

namespace PluginRevit
{
    partial class Compositions : Controller, IController
    {
        /// <summary>
        /// data is indexed as a Newtonsoft JSON object, where a missing key yields null; the null
        /// and JObject checks below rely on that.
        /// </summary>
        public void FillCommonParameters(Element el, dynamic data)
        {

            SetProjectParameter<int>(el, "VALRITRA_ID", data.id);


            if (data["data_bim"] != null
                && data["data_bim"] is JObject 
                && data["data_bim"]["CommonVALRITRA"] != null
                && data["data_bim"]["CommonVALRITRA"] is JObject)
            {
                SetBuiltInParameter<string>(el, BuiltInParameter.ALL_MODEL_DESCRIPTION, data["data_bim"]["CommonVALRITRA"]["ShortDescription"]);
                SetBuiltInParameter<string>(el, BuiltInParameter.ALL_MODEL_URL, data["data_bim"]["CommonVALRITRA"]["Datasheet"]);
            }

            if (data["data_bim"] != null
                && data["data_bim"] is JObject
                && data["data_bim"]["Pset_ManufacturerTypeInformation"] != null
                && data["data_bim"]["Pset_ManufacturerTypeInformation"] is JObject)
            {
                SetBuiltInParameter<string>(el, BuiltInParameter.ALL_MODEL_MANUFACTURER, data["data_bim"]["Pset_ManufacturerTypeInformation"]["Manufacturer"]);
                SetBuiltInParameter<string>(el, BuiltInParameter.ALL_MODEL_MODEL, data["data_bim"]["Pset_ManufacturerTypeInformation"]["ModelReference"]);
            }

            if (data["data_bim"] != null
                && data["data_bim"] is JObject
                && data["data_bim"]["Common"] != null
                && data["data_bim"]["Common"] is JObject)
            {

                // The fire rating is written for any element type, while the function below
                // applies only to wall types.
                SetBuiltInParameter<string>(el, BuiltInParameter.FIRE_RATING, data["data_bim"]["Common"]["FireRating"]);

                if (el is WallType)
                {
                    var wall = el as WallType;

                    // When the flag is absent, the wall type keeps its current function.
                    if (data["data_bim"]["Common"]["IsExternal"] != null)
                    {
                        // The flag is cast to int: 0 gives Interior, and any other number, e.g. 1,
                        // gives Exterior.
                        if ((int)data["data_bim"]["Common"]["IsExternal"] == 0)
                        {
                            wall.Function = WallFunction.Interior;
                            return;
                        }
                        wall.Function = WallFunction.Exterior;
                    }
                }
            }
        }

    }
}
