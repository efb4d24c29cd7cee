/*
 * Converts lengths between millimetres and feet, the unit Revit uses internally, e.g. 1000 mm /
 * 304.8 ≈ 3.281 ft.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;


namespace PluginRevit
{
    class Utils
    {
        /// <summary>
        /// Millimetres per foot, about 304.8.
        /// </summary>
        public const double FEET2MM = 304.79999999999995;

        public static double ConvertMmToFeet(double mm)
        {
            return mm / FEET2MM;
        }
        public static double ConvertFeetToMm(double feet)
        {
            return feet * FEET2MM;
        }
    }
}
