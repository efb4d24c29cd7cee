// Stand-in for the browser program cefsimple.exe and the VALRITRA web app in it. It prints the page it would show.
// With --pipe it connects to that pipe and, in place of the web app's user, sends each line of its standard input
// as one message (purejson|{...}), and prints every message the add-in sends.
using System;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

class Program
{
    static void Main(string[] args)
    {
        string Option(string name) => args.Where(a => a.StartsWith("--" + name + "=")).Select(a => a.Substring(name.Length + 3).Trim('"')).FirstOrDefault();

        Console.WriteLine("cefsimple: page " + Option("url"));
        if (Option("pipe") == null)
            return;

        using (var pipe = new NamedPipeClientStream(".", Option("pipe"), PipeDirection.InOut))
        {
            pipe.Connect(10000);
            var answered = new AutoResetEvent(false);
            new Thread(() =>
            {
                var buffer = new byte[32768];
                try
                {
                    for (int read; (read = pipe.Read(buffer, 0, buffer.Length)) > 0; answered.Set())
                        Console.WriteLine("cefsimple: received " + Encoding.GetEncoding("windows-1250").GetString(buffer, 0, read));
                }
                catch (Exception) { } // the pipe closed
            }) { IsBackground = true }.Start();

            for (string line; (line = Console.In.ReadLine()) != null; )
            {
                if (line.Trim() == "")
                    continue;
                var bytes = Encoding.UTF8.GetBytes(line);
                pipe.Write(bytes, 0, bytes.Length);
                // the add-in answers some messages with an empty message, which a byte-mode pipe does not carry
                answered.WaitOne(TimeSpan.FromSeconds(3));
            }
        }
    }
}
