// Does the engine's part for the XR client: builds the scene, runs the loop and applies the commands typed on
// standard input (see Commands.Help) until the input ends. "aude" runs ExampleRunner's scene instead.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            var folder = Scene.CopyConfig();
            bool end = false, failed = false;
            if (args.Length > 0 && args[0] == "aude")
            {
                // The example reads ./unified_config.properties.
                Directory.SetCurrentDirectory(folder);
                Engine.Log = TextWriter.Synchronized(new Watch(Engine.Log, l => { end |= l.Contains("________ END TEST _________"); failed |= l.StartsWith("Error:"); }));
                Scene.BuildAude();
                while (!end && !failed && Time.time < 600) Engine.Run(0.1f);
            }
            else
            {
                Scene.Build();
                var lines = new BlockingCollection<string>();
                new Thread(() =>
                {
                    for (string l; (l = Console.ReadLine()) != null;) lines.Add(l);
                    lines.CompleteAdding();
                }) { IsBackground = true }.Start();
                while (!lines.IsCompleted && !Application.quitRequested)
                    if (!lines.TryTake(out var line, 20)) Engine.Step();
                    else if (!Commands.Execute(line)) break;
                end = true;
            }
            Engine.Run(0.2f);
            Directory.Delete(folder, true);
            // The listeners that the scripts started keep threads that would hold the process open.
            Environment.Exit(end ? 0 : 1);
        }

        /// <summary>Passes the log through and shows each line to `seen` (the end of the example, or an uncaught error).</summary>
        sealed class Watch(TextWriter output, Action<string> seen) : TextWriter
        {
            public override Encoding Encoding => output.Encoding;
            public override void Write(char value) => output.Write(value);
            public override void WriteLine(string value)
            {
                output.WriteLine(value);
                seen(value ?? "");
            }
        }
    }
}
