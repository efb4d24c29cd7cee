/*
 * Holds the Revit context a plugin controller works against: the constructor stores the browser,
 * command data and event handler, then reads the UI application, active UI document, application
 * and document from the command data. Failures are raised as an "error" Event, with a message and
 * title, through the event handler instead of being thrown. The parameter helpers convert a
 * dynamic value to T, write it to an element and return whether that worked.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace PluginRevit
{
    class Controller : IController
    {
        public EventHandler evHandler;
        public Browser browser;
        public ExternalCommandData commandData;
        public UIApplication uiApp;
        public UIDocument uiDocument;
        public Autodesk.Revit.ApplicationServices.Application app;
        public Document document;
        public Document sampleDoc;

        public double ToMetricUnitWeight = 0.010764;

        public Controller(Browser browser, ExternalCommandData commandData, EventHandler evHandler, Document sampleDoc)
        {
            this.browser = browser;
            this.commandData = commandData;
            this.evHandler = evHandler;

            // evHandler must be assigned before this call, because a failure here is reported
            // through triggerError, which calls evHandler.trigger.
            setDocumentVars();

            this.sampleDoc = sampleDoc;
        }

        protected void setDocumentVars()
        {
            // Any exception while reading the active document is caught and turned into an error
            // event, so construction still completes; fields assigned before the failure keep
            // their values.
            try
            {
                uiApp = commandData.Application;
                uiDocument = uiApp.ActiveUIDocument;
                app = commandData.Application.Application;
                document = uiApp.ActiveUIDocument.Document;
            }
            catch
            {
                triggerError(Texts.error_CANT_LOAD_ACTIVE_DOCUMENT);
            }
        }

        /// <summary>
        /// Insert, Apply and Replace do nothing and return 0 unless a derived class overrides them.
        /// </summary>
        public virtual int Insert(dynamic data, dynamic options = null)
        {
            return 0;
        }

        public virtual int Apply(dynamic data, dynamic options = null)
        {
            return 0;
        }

        public virtual int Replace(dynamic data, dynamic options = null)
        {
            return 0;
        }

        protected void triggerError(string message, string title = null)
        {
            if (title == null)
                title = Texts.error_DEFAULT_TITLE;

            Event error = new Event("error");
            error.set("message", message);
            error.set("title", title);

            evHandler.trigger(error);
        }

        protected bool SetProjectParameter<T>(Element el, string param, dynamic value)
        {
            if (el == null || value == null)
            {
                return false;
            }

            try
            {
                // Casting to T fixes the runtime type, so dynamic dispatch picks the matching
                // Parameter.Set overload; a failed cast or Set is caught and returns false.
                value = (T) value;
                el.ParametersMap[param].Set(value);
            }
            catch
            {
                return false;
            }

            return true;
        }

        protected Parameter GetProjectParameter(Element el, string param)
        {
            return el.ParametersMap[param];
        }

        protected bool SetBuiltInParameter<T>(Element el, BuiltInParameter param, dynamic value)
        {
            if (el == null || value == null)
            {
                return false;
            }

            try
            {
                // Works like SetProjectParameter, but finds the parameter by its BuiltInParameter
                // id instead of by name.
                value = (T) value;
                el.get_Parameter(param).Set(value);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
