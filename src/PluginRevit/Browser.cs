/*
 * Launches a separate browser executable next to the add-in assembly, talks to it over a named
 * pipe, and serves its requests until the pipe stops delivering messages. Execute maps event names
 * to handlers, starts the process, then blocks in BrowserMessageCommunicationLoop, so it does not
 * return until that loop ends. Each incoming message is raised as a "receivePipeMessage" event.
 * receivePipeMessage picks a controller by subtype and invokes its Insert, Replace or Apply method
 * by reflection inside a Revit transaction. It reports the outcome through the shared ok field,
 * which the loop turns into a reply.
 */
using System;
using System.Threading;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PluginRevit
{
    /*
     * Simple class for invoking our browser
     */
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    class Browser : Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Kept so receivePipeMessage can reach the application later and open the sample document.
        /// </summary>
        public ExternalCommandData commandData;
        public EventHandler evHandler;
        private ProcessHost process;
        /// <summary>
        /// Result handed from receivePipeMessage back to the loop: -1 means send an empty reply, 0
        /// failure, 1 success; it is reset to -1 before each message.
        /// </summary>
        private int ok = -1;
        private bool running = true;

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            this.commandData = commandData;
            
            evHandler = new EventHandler();
            // Handlers are registered before the process starts, so events raised inside the loop
            // find them.
            evHandler.on("receivePipeMessage", new EventCallBack(this.receivePipeMessage));
            evHandler.on("sendPipeMessage", new EventCallBack(this.onSendPipeMessage));
            evHandler.on("error", new EventCallBack(this.onError));

            process = new ProcessHost();
            
            var assemblyFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Cuts at the last dot, e.g. "...\PluginRevit.dll" becomes "...\PluginRevit", so the
            // executable is looked up in a folder named after the assembly.
            assemblyFolder = assemblyFolder.Substring(0, assemblyFolder.LastIndexOf('.'));
            
            var url = "https://valritra.example/www/bimplugin/?os=win&build=1.000";

            if (!process.Start("BrowserPipeName", assemblyFolder + "\\cefsimple.exe", "--url=\""+url+"\""))
            {
                // A failed start is only logged; the loop below still checks validConnection
                // before reading.
                Logger.Error("process.Start, probably CreatePipe.");
            }


            // Execute reports Succeeded whatever happened in the session.
            BrowserMessageCommunicationLoop();
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        // helper
        public void CheckIfBrowserIsRunning()
        {
            while (running)
            {
                // Polls every 500 ms and stops once there is no child process or it has exited.
                if (process.childProcess == null || (process.childProcess != null && process.childProcess.HasExited))
                {
                    Logger.Info("process failed");
                    running = false;
                    break;
                }

                Thread.Sleep(500);
            }
        }

        public void BrowserMessageCommunicationLoop()
        {

            Logger.Info("message loop started");

            if(!process.validConnection)
            {
                Logger.Info("message loop ended - invalid connection");
                return;
            }

            string message = null;

            running = true;
            // A false return from RecieveMessageFromPipe ends the session.
            while (process.RecieveMessageFromPipe(ref message))
            {

                Logger.Info(String.Format("Message of {0} chars incomming.", message.Length));
                // Resetting first means a message that no handler decides stays at -1.
                this.ok = -1;
                var ev = new Event("receivePipeMessage");
                ev.set("message", new PipeMessage(message));
                evHandler.trigger(ev);

                // -1 covers commands other than insert/replace/apply, a method returning -1, and
                // exceptions caught in receivePipeMessage; the browser still gets one reply per
                // message.
                if (this.ok == -1)
                {
                    process.SendMessageToPipe(""); // send empty message
                    continue;
                }

                // Any decided outcome becomes a JSON reply whose command is "OK" for 1 and
                // "FAILED" for 0.
                var rmsg = new PipeMessage(null);
                
                rmsg.command = "FAILED";
                if (this.ok == 1)
                {
                    rmsg.command = "OK";
                }

                process.SendMessageToPipe(rmsg.createPipeString("purejson"));
            }
            Logger.Info("message loop ended");
        }

        public PipeMessage getBrowserResponse(PipeMessage msg)
        {
            // Sends the request, then returns the first message read; the while body runs at most
            // once.
            process.SendMessageToPipe(msg.createPipeString("purejson"));

            string message = null;

            while (process.RecieveMessageFromPipe(ref message))
            {
                Logger.Info("getBrowserResponse");
                Logger.Info(message);
                return new PipeMessage(message);
            }

            // Reached when nothing could be read, so message may still be null.
            return new PipeMessage(message);
        }

        public void receivePipeMessage(Event ev)
        {
            
            // This local shadows the field and starts at 0, so a missing controller or method ends
            // as a failure.
            int ok = 0;
            PipeMessage msg = ev.get("message");
            try
            {
                if (msg.command != null)
                {
                    if (msg.command == "insert" || msg.command == "replace" || msg.command == "apply")
                    {
                       if(msg.subtype != null && msg.data != null)
                        {
                            var assemblyFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;                            
                            assemblyFolder = assemblyFolder.Substring(0, assemblyFolder.LastIndexOf('.'));                            
                            // The sample file named with Main.version is opened again for every
                            // action message and handed to the controller.
                            Document sampleDoc = commandData.Application.Application.OpenDocumentFile(assemblyFolder + "\\sample" + Main.version + ".rvt");

                            // "insert" becomes "Insert", matching the controller method names.
                            string methodName = char.ToUpper(msg.command[0]) + msg.command.Substring(1);
                                                        
                            Controller controller = null;
           
                            // "skladby" maps to Compositions and "materialy" to Materials; "okna"
                            // and any other subtype leave controller null, which yields this.ok =
                            // 0.
                            switch (msg.subtype)
                            {
                                case "skladby":
                                    controller = new Compositions(this, commandData, evHandler, sampleDoc);
                                    break;
                                case "materialy":
                                    controller = new Materials(this, commandData, evHandler, sampleDoc);
                                    break;
                                case "okna":
                                default:                                    
                                    break;

                            }
                            
                            if(controller != null)
                            {
                                Logger.Info("Starting transactions");
                                // Here we have to stick transactions
                                Autodesk.Revit.DB.Transaction t = new Transaction(controller.document);
                                t.Start("controllerProcess");

                                try
                                {
                                    var func = controller.GetType().GetMethod(methodName);

                                    if (func != null)
                                    {
                                        // The found method must return an int for this cast, and
                                        // it receives data and options as its two arguments.
                                        ok = (int)func.Invoke(controller, new object[] { msg.data, msg.options });
                                    }

                                    // Only a positive result commits; 0 or a negative value rolls
                                    // the changes back.
                                    if (ok > 0)
                                    {
                                        t.Commit();
                                    }
                                    else
                                    {
                                        t.RollBack();
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    // The transaction is rolled back before rethrowing so it is
                                    // not left open; the outer catch then logs it.
                                    t.RollBack();
                                    throw Ex;
                                }
                            }
                        }

                        if (ok > 0)
                        {
                            this.ok = 1;
                            Logger.Info("Success!");
                        }
                        else if(ok == -1)
                        {
                            // Only reachable when the invoked method returned -1, which leads to
                            // an empty reply.
                            this.ok = -1;
                        }
                        else
                        {
                            Logger.Error("Unexpected error happend (ok = false)");
                            this.ok = 0;
                        }
  
                    }
                }
            }
            catch (Exception Ex)
            {
                // Returning here skips the assignments above, so this.ok keeps -1 and the loop
                // sends an empty reply.
                Logger.Error(Ex.Message);
                return;
            }

        }


        public void onError(Event ev)
        {
            // These defaults stay in place whenever ev.get throws for a missing field.
            string title = Texts.error_DEFAULT_TITLE;
            string message = "Došlo k neočekávané chybě";
            try
            {
                title = ev.get("title");
            }
            catch 
            {

            }

            try
            {
                message = ev.get("message");
            }
            catch { }

            Autodesk.Revit.UI.TaskDialog.Show(title, message);
        }


        public void onSendPipeMessage(Event ev)
        {
            // The event's "message" value goes to the pipe unchanged.
            process.SendMessageToPipe(ev.get("message"));
        }

    }


}
