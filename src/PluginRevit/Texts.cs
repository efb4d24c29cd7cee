/*
 * Static read-only Czech UI strings: ribbon button labels and tooltips, plus texts for error
 * dialogs. Being static readonly fields, they are set once and shared by every caller.
 */
using Autodesk.Revit.DB;

namespace PluginRevit
{
    class Texts
    {
        /// <summary>
        /// The embedded \n splits the label onto two lines on the button.
        /// </summary>
        public static readonly string startPluginButton_text = "Databáze\nproduktů";
        public static readonly string startPluginButton_tooltip = "Doplněk umožňující využívat při projektování skladby a systémy z BIM databáze VALRITRA.";
        

        /// <summary>
        /// Each Codek pair gives a short button label and a tooltip naming the topic, e.g. "1D"
        /// with "Tepelná technika 1D".
        /// </summary>
        public static readonly string startCodekEnergetikaButton_tooltip = "Energetika";
        public static readonly string startCodekEnergetikaButton_text = "EN";

        public static readonly string startCodekTeptech1dButton_tooltip = "Tepelná technika 1D";
        public static readonly string startCodekTeptech1dButton_text = "1D";

        public static readonly string startCodekTeptech2dButton_tooltip = "Tepelná technika 2D";
        public static readonly string startCodekTeptech2dButton_text = "2D";

        public static readonly string startCodekAkustikaButton_tooltip = "Akustika";
        public static readonly string startCodekAkustikaButton_text = "AKU";

        public static readonly string startCodekAntiradonButton_tooltip = "Antiradon";
        public static readonly string startCodekAntiradonButton_text = "RN";

        public static readonly string startCodekStandardyButton_tooltip = "Standardy materiálů";
        public static readonly string startCodekStandardyButton_text = "SM";

        public static readonly string startCodekHydroizolaceButton_tooltip = "Hydroizolace";
        public static readonly string startCodekHydroizolaceButton_text = "HY";

        
        public static readonly string error_CANT_LOAD_ACTIVE_DOCUMENT = "Nepodařilo se načíst aktivní dokument";
        /// <summary>
        /// Browser.onError uses this as its title when the event carries no "title" value.
        /// </summary>
        public static readonly string error_DEFAULT_TITLE = "Chyba";

    }





}
