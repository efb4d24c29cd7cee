using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace PluginRevit
{
    /// <summary>
    /// Revit reads the transaction mode from this attribute; Manual means any document changes are
    /// made through explicit transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Main : IExternalApplication
    {
		public static string version;

		public Result OnStartup(UIControlledApplication uiApp)
        {
			try{
				// Revit throws ArgumentException when a tab with this name already exists, for
				// example one created by another add-in. The error is only logged and the existing
				// tab is reused.
				uiApp.CreateRibbonTab("VALRITRA");
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException e)
			{
				Logger.Error(string.Format("uiApp.CreateRibbonTab IXBEDEX; {0}", e.Message));
			}

			// Existing panels are looked up by name so that loading again does not add duplicate
			// "BIM" or "SW Valritra" panels.
			var ribbonPanels = uiApp.GetRibbonPanels("VALRITRA");

			var bimPanelFound = false;
			RibbonPanel bimPanel = null;

			var swValritraPanelFound = false;
			RibbonPanel swValritraPanel = null;

			foreach (RibbonPanel r in ribbonPanels)
			{
				if (r.Name == "BIM")
				{
					bimPanel = r;
					bimPanelFound = true;
				}
				else if(r.Name == "SW Valritra")
				{
					swValritraPanel = r;
					swValritraPanelFound = true;
				}
			}

			// Panels are created only when missing. Both are non-null past this point.
			if (!bimPanelFound)
				bimPanel = uiApp.CreateRibbonPanel("VALRITRA", "BIM");

			if (!swValritraPanelFound)
				swValritraPanel = uiApp.CreateRibbonPanel("VALRITRA", "SW Valritra");

			version = uiApp.ControlledApplication.VersionNumber;
			// Every button's class name is resolved in this assembly, so each of those full type
			// names must exist here.
			var path = Assembly.GetExecutingAssembly().Location;

			// Button names must be unique within a panel, or AddItem throws.
			PushButtonData pbd = new PushButtonData("VALRITRA", Texts.startPluginButton_text, path, "PluginRevit.Browser");

			pbd.LargeImage = GetImage(Properties.Resources.icon.GetHbitmap());

			// Only this button gets a custom availability class. The other buttons keep Revit's
			// default availability.
			pbd.AvailabilityClassName = "PluginRevit.AvailabilityOpenedDocument";
			pbd.ToolTip = Texts.startPluginButton_tooltip;

			PushButtonData codekBrowserEnergetika = new PushButtonData("ENE", Texts.startCodekEnergetikaButton_text, path, "PluginRevit.CodekBrowserEnergetika");
			codekBrowserEnergetika.LargeImage = GetImage(Properties.Resources.energetika.GetHbitmap());
			codekBrowserEnergetika.ToolTip = Texts.startCodekEnergetikaButton_tooltip;

			PushButtonData codekBrowserTeptech1d = new PushButtonData("TT1D", Texts.startCodekTeptech1dButton_text, path, "PluginRevit.CodekBrowserTeptech1d");
			codekBrowserTeptech1d.LargeImage = GetImage(Properties.Resources.teptech1d.GetHbitmap());
			codekBrowserTeptech1d.ToolTip = Texts.startCodekTeptech1dButton_tooltip;

			PushButtonData codekBrowserTeptech2d = new PushButtonData("TT2D", Texts.startCodekTeptech2dButton_text, path, "PluginRevit.CodekBrowserTeptech2d");
			codekBrowserTeptech2d.LargeImage = GetImage(Properties.Resources.teptech2d.GetHbitmap());
			codekBrowserTeptech2d.ToolTip = Texts.startCodekTeptech2dButton_tooltip;

			PushButtonData codekBrowserAkustika = new PushButtonData("AKUSTIKA", Texts.startCodekAkustikaButton_text, path, "PluginRevit.CodekBrowserAkustika");
			codekBrowserAkustika.LargeImage = GetImage(Properties.Resources.akustika.GetHbitmap());
			codekBrowserAkustika.ToolTip = Texts.startCodekAkustikaButton_tooltip;

			PushButtonData codekBrowserAntiradon = new PushButtonData("ANTIRADON", Texts.startCodekAntiradonButton_text, path, "PluginRevit.CodekBrowserAntiradon");
			codekBrowserAntiradon.LargeImage = GetImage(Properties.Resources.antiradon.GetHbitmap());
			codekBrowserAntiradon.ToolTip = Texts.startCodekAntiradonButton_tooltip;

			PushButtonData codekBrowserStandardy = new PushButtonData("STANDARDY", Texts.startCodekStandardyButton_text, path, "PluginRevit.CodekBrowserStandardy");
			codekBrowserStandardy.LargeImage = GetImage(Properties.Resources.standardy.GetHbitmap());
			codekBrowserStandardy.ToolTip = Texts.startCodekStandardyButton_tooltip;

			PushButtonData codekBrowserHydroizolace = new PushButtonData("HYDROIZOLACE", Texts.startCodekHydroizolaceButton_text, path, "PluginRevit.CodekBrowserHydroizolace");
			codekBrowserHydroizolace.LargeImage = GetImage(Properties.Resources.hydroizolace.GetHbitmap());
			codekBrowserHydroizolace.ToolTip = Texts.startCodekHydroizolaceButton_tooltip;

			// Items are added only after all button data is complete, because the data is read
			// when the item is created.
			bimPanel.AddItem(pbd);

			swValritraPanel.AddItem(codekBrowserEnergetika);
			swValritraPanel.AddItem(codekBrowserTeptech1d);
			swValritraPanel.AddItem(codekBrowserTeptech2d);
			swValritraPanel.AddItem(codekBrowserAkustika);
			swValritraPanel.AddItem(codekBrowserAntiradon);
			swValritraPanel.AddItem(codekBrowserStandardy);
			swValritraPanel.AddItem(codekBrowserHydroizolace);

			return Result.Succeeded;
		}

        public Result OnShutdown(UIControlledApplication uiApp)
        {
            return Result.Succeeded;
        }

		/// <summary>
		/// Converts a GDI bitmap handle into a WPF image. It takes the whole bitmap
		/// (Int32Rect.Empty), uses no palette and keeps the original size.
		/// </summary>
		private BitmapSource GetImage(IntPtr bm)
		{
			return Imaging.CreateBitmapSourceFromHBitmap(
				bm,
				IntPtr.Zero,
				System.Windows.Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
		}
	}
}
