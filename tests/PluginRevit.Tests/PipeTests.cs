/*
 * Drives a ProcessHost as a named-pipe server while a background task plays the client, which
 * connects and writes at the same time. The host must create the pipe, wait for the client,
 * receive, reply and destroy the pipe in that order.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PluginRevit.Tests
{
    public class PipeTests
    {
        [Fact]
        public void MessageLongerThanTheReadBufferArrivesWholeAndTheAnswerReachesTheClient()
        {
            // the test is the browser program: alive, connected, sending one message and reading the answer
            var host = new ProcessHost { childProcess = Process.GetCurrentProcess() };
            host.CreatePipe("PluginRevitTestPipe");
            var message = "purejson|" + new string('ř', 750); // two bytes a letter: one falls across the read buffer's end
            var client = Task.Run(() =>
            {
                using (var pipe = new NamedPipeClientStream(".", "PluginRevitTestPipe", PipeDirection.InOut))
                {
                    // waits up to ten seconds for the host's pipe to accept the connection
                    pipe.Connect(10000);
                    var bytes = Encoding.UTF8.GetBytes(message);
                    pipe.Write(bytes, 0, bytes.Length);
                    var buffer = new byte[100];
                    // the reply is plain ASCII, so decoding it as windows-1250 gives back the same
                    // text the host sent
                    return Encoding.GetEncoding("windows-1250").GetString(buffer, 0, pipe.Read(buffer, 0, buffer.Length));
                }
            });

            Assert.True(host.WaitForClient());
            string received = null;
            Assert.True(host.RecieveMessageFromPipe(ref received));
            Assert.Equal(message, received);
            Assert.True(host.SendMessageToPipe("purejson|OK"));
            // Result blocks until the client task has read the reply
            Assert.Equal("purejson|OK", client.Result);
            host.DestroyPipe();
        }
    }
}
