/*
 * Starts the client executable as a child process and, when a pipe id is given, creates the pipe
 * and waits for that child through IPCHost. Dispose kills the child and closes the pipe.
 */
using System;
using System.Diagnostics;


namespace PluginRevit
{
    class ProcessHost : IPCHost, IDisposable
    {
        public ProcessHost() 
        {

        }

        public bool Start(string pipeId, string clientExecutable = "MultiProcessIPCClient", string additionalCommandLine = "")
        {
            // Both counters are reset so the watcher in WaitForClient starts its state and its 30
            // s timeout afresh.
            this.running = 0;
            this.checkRunningTime = 0;
            string commandLine = "";
            if (pipeId != null)
            {
                commandLine += "--pipe=" + pipeId;
                // The pipe is created before the child starts, so it already exists when the
                // client tries to connect.
                CreatePipe(pipeId);
            }

            commandLine += " --pluginapp=revit";
            commandLine += " --pluginappversion=" + Main.version;
            // With pipe id 'p1' the line reads '--pipe=p1 --pluginapp=revit --pluginappversion='
            // followed by Main.version, a space and the extra text.
            commandLine += " " + additionalCommandLine;

            ProcessStartInfo pInfo = new ProcessStartInfo(clientExecutable, commandLine);
            childProcess = Process.Start(pInfo);

            // Does not need to wait for client when no pipe in parameters
            if (pipeId != null)
            {
             
                return WaitForClient();
            }

            return true;
        
        }

        public void Dispose()
        {
            try
            {
                // Kill and DestroyPipe sit in separate try blocks so the pipe is still released
                // when Kill throws, for example because the child has already exited.
                this.childProcess.Kill();
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Process {0} is Close error: {1}", this.PipeId, e.Message));
            }

            try
            {
                this.DestroyPipe();
                Console.WriteLine(string.Format("Process {0} is Closed", this.PipeId));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Process {0} is Close error: {1}", this.PipeId, e.Message));
            }
            
        }
    }
}
