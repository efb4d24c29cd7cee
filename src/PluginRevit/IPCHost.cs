/*
 * Hosts the server end of a named pipe to one child process and exchanges text messages with it.
 * CreatePipe must run before WaitForClient, which blocks for a connection while a watcher thread
 * polls childProcess. If the child exits or 30 seconds pass, the watcher connects to the pipe
 * itself with validConnection cleared, so the wait returns. RecieveMessageFromPipe refuses to read
 * once validConnection is false, so a self-made connection never yields messages. running and
 * checkRunningTime are shared with the watcher thread and need resetting before each wait, as
 * ProcessHost.Start does.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Linq;

namespace PluginRevit
{   
    class IPCHost
    {
        private NamedPipeServerStream namedPipe;
        /// <summary>
        /// Size in bytes of both the input and output buffers the pipe is created with.
        /// </summary>
        private static int BUFFER_SIZE = 32768;
        private string pipeId;
        public Process childProcess;

        /// <summary>
        /// Watcher state: 0 until the watcher first finds the child alive, then 1; it is raised
        /// again when the child is found gone, and the loop stops once it passes 2.
        /// </summary>
        public int running;
        /// <summary>
        /// Milliseconds the watcher has waited, counted in 500 ms steps; reaching 30000 cancels the
        /// wait.
        /// </summary>
        public int checkRunningTime;

        public string PipeId { get { return this.pipeId; } }
        /// <summary>
        /// Cleared just before the host connects to its own pipe to cancel a wait, so later reads
        /// fail at once instead of reading from that throwaway client.
        /// </summary>
        public bool validConnection = true;

        public IPCHost()
        {
  
        }

        ~IPCHost()
        {
            DestroyPipe();
        }

        public bool CreatePipe(string pipeId)
        {
            this.pipeId = pipeId;

            // A maxNumberOfServerInstances of -1 means the allowed maximum. Message mode keeps
            // each write as one message on Windows; on Unix only byte mode is used, so readers
            // there cannot rely on message boundaries.
            namedPipe = new NamedPipeServerStream(pipeId, PipeDirection.InOut, -1, Environment.OSVersion.Platform == PlatformID.Unix ? PipeTransmissionMode.Byte : PipeTransmissionMode.Message, PipeOptions.WriteThrough, BUFFER_SIZE, BUFFER_SIZE);

            return true;
        }

        public bool WaitForClient()
        {
            try
            {
                // Reset before each wait so that an earlier cancelled wait does not block reads on
                // a new connection.
                validConnection = true;
                var checkThread = new System.Threading.Thread(CheckIfBrowserIsRunning);
                checkThread.Start();

                // Returns both for the real child and for the watcher's throwaway client, and this
                // method returns true either way, so callers tell them apart by validConnection.
                namedPipe.WaitForConnection();
                checkThread.Abort();
                checkThread.Join();

                Console.WriteLine(string.Format("Guest {0} is connected.", pipeId));
            }
            catch (Exception e)
            {
                // Error encountered while tring to create communication pipe
                Console.WriteLine(string.Format("createPipe error: {0}", e.Message));
                return false;
            }

            return true;
        }


        public void CheckIfBrowserIsRunning()
        {
            bool FlagForClosingPipe = false;
            while (running <= 2 && !namedPipe.IsConnected)
            {
                // The timeout only raises the flag; the self-connect further down is what actually
                // ends the wait.
                if (checkRunningTime >= 30000)
                {
                    FlagForClosingPipe = true;
                }

                // With running at 0 and no child process set, nothing changes here, so only the 30
                // s timeout can end the wait.
                if (this.running == 0)
                {
                    if (this.childProcess != null && !this.childProcess.HasExited)
                    {
                        this.running++;
                    }
                    else if(this.childProcess != null && this.childProcess.HasExited)
                    {
                        this.running += 2;
                        FlagForClosingPipe = true;
                    }                
                }
                else if (this.childProcess == null || (this.childProcess != null && this.childProcess.HasExited))
                {
                    FlagForClosingPipe = true;
                    this.running++;
                }

                if (FlagForClosingPipe)
                {
                    // Connecting a client to our own pipe is what releases the blocked
                    // WaitForConnection; Connect gives up after 100 ms.
                    using (var ns = new NamedPipeClientStream(this.pipeId))
                    {
                        this.validConnection = false;
                        ns.Connect(100);
                    }
                    break;
                }

                Thread.Sleep(500);
                // Sixty 500 ms iterations reach the 30000 ms limit, so the timeout fires about 30
                // s after the wait began.
                checkRunningTime += 500;
            }
        }


        /// <summary>
        /// Uses the same self-connect cancellation as the watcher, but after a fixed 10 s delay
        /// with no look at the child; the calling thread is blocked for that time.
        /// </summary>
        public void PipeWaitForConnectionTimeout()
        {
            Thread.Sleep(10 * 1000);
            if (!namedPipe.IsConnected)
            {
                using (var ns = new NamedPipeClientStream(this.pipeId))
                {
                    this.validConnection = false;
                    ns.Connect(100);
                }
                
            }
        }

        /// <summary>
        /// Also run by the finalizer; nulling the field makes repeated calls do nothing. Returns
        /// false only if Dispose throws.
        /// </summary>
        public bool DestroyPipe()
        {
            if (namedPipe != null)
            {
                try
                {
                    namedPipe.Dispose();
                    namedPipe = null;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        public bool SendMessageToPipe(String toSend)
        {
            try
            {
                // Text is encoded with the windows-1250 code page; any failure, including an unset
                // pipe, yields false.
                byte[] buf = Encoding.GetEncoding("windows-1250").GetBytes(toSend);
                namedPipe.Write(buf, 0, buf.Length);
            }
            catch
            {
                // Error on write
                return false;
            }


            return true;
        }

     
        public bool RecieveMessageFromPipe(ref string message)
        {
            bool closingMessage = false;
            // A wait cancelled by the host's own connection has no real client behind it, so
            // reading is refused.
            if (!validConnection)
            {
                return false;
            }

            try
            {
                int BUFFER_SIZE = 512;
                var buffer = new byte[BUFFER_SIZE];
                StringBuilder builder = new StringBuilder();
                // One decoder is kept across chunks so a UTF-8 character split between two
                // 512-byte reads still decodes correctly.
                Decoder decoder = Encoding.UTF8.GetDecoder();

                while (true)
                {
                    int bytesRead = namedPipe.Read(buffer, 0, BUFFER_SIZE);
                    if (bytesRead < BUFFER_SIZE)
                    {
                        // Trimming to the bytes actually read keeps leftover bytes from the
                        // previous chunk out of the decoded text.
                        buffer = buffer.Take(bytesRead).ToArray();
                    }

                    var chars = new char[decoder.GetCharCount(buffer, 0, buffer.Length)];
                    decoder.GetChars(buffer, 0, buffer.Length, chars, 0);
                    builder.Append(new string(chars));

                    // Message is greater than BUFFER_SIZE
                    if (bytesRead >= BUFFER_SIZE && (namedPipe.ReadMode == PipeTransmissionMode.Byte || !namedPipe.IsMessageComplete))
                    {
                        // A full 512-byte read means more may follow: always in byte mode, and in
                        // message mode only while IsMessageComplete is false. For example, a
                        // 1200-byte message reads 512, 512, then 176 and stops. Reading goes on
                        // only while the child runs; otherwise the partial text is kept but the
                        // call returns false.
                        if (this.childProcess != null && !this.childProcess.HasExited)
                        {
                            continue;
                        } else
                        {
                            Logger.Info("client down");
                            closingMessage = true;
                        }
                        
                    }

                    break;
                }

                // message is assigned even when the call then returns false for a client that has
                // gone.
                message = builder.ToString();
                if (String.IsNullOrEmpty(message))
                {
                    return false;
                }

                Console.WriteLine(string.Format("{0}: Received: {1}.", this.PipeId, message));
            }
            catch (Exception e)
            {
                // Read error
                Console.WriteLine("AsyncReceive ERROR: {0}", e.Message);
                return false;
            }

            if (closingMessage)
            {
                return false;
            }

            return true;
        }
    }
}
