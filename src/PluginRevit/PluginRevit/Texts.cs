using Autodesk.Revit.DB;

namespace PluginRevit
{
    class Texts
    {
        public static readonly string startPluginButton_text = "Databáze\nproduktů";
        public static readonly string startPluginButton_tooltip = "Doplněk umožňující využívat při projektování skladby a systémy z BIM databáze VALRITRA.";
        

        public static readonly string startElbenexEnergetikaButton_tooltip = "Energetika";
        public static readonly string startElbenexEnergetikaButton_text = "EN";

        public static readonly string startElbenexTeptech1dButton_tooltip = "Tepelná technika 1D";
        public static readonly string startElbenexTeptech1dButton_text = "1D";

        public static readonly string startElbenexTeptech2dButton_tooltip = "Tepelná technika 2D";
        public static readonly string startElbenexTeptech2dButton_text = "2D";

        public static readonly string startElbenexAkustikaButton_tooltip = "Akustika";
        public static readonly string startElbenexAkustikaButton_text = "AKU";

        public static readonly string startElbenexAntiradonButton_tooltip = "Antiradon";
        public static readonly string startElbenexAntiradonButton_text = "RN";

        public static readonly string startElbenexStandardyButton_tooltip = "Standardy materiálů";
        public static readonly string startElbenexStandardyButton_text = "SM";

        public static readonly string startElbenexHydroizolaceButton_tooltip = "Hydroizolace";
        public static readonly string startElbenexHydroizolaceButton_text = "HY";

        
        public static readonly string error_CANT_LOAD_ACTIVE_DOCUMENT = "Nepodařilo se načíst aktivní dokument";
        public static readonly string error_DEFAULT_TITLE = "Chyba";

    }





}
