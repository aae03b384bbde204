// Host stand-in (the Unity runtime's part): runs the app in real time at 30 frames a second and reads one
// command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Player
{
    static class Program
    {
        static int Main(string[] args)
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            var host = new Host(Environment.GetEnvironmentVariable("APP_PERSISTENT_DATA_PATH"));
            Engine.log -= Console.WriteLine;
            reader.Start();
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            long frames = 0;
            while (!host.Quit)
            {
                if (clock.Elapsed.TotalSeconds >= waitUntil)
                {
                    if (commands.IsCompleted) break;
                    if (commands.TryTake(out var line))
                    {
                        Console.WriteLine("> " + line);
                        host.Execute(line, seconds => waitUntil = clock.Elapsed.TotalSeconds + seconds);
                    }
                }
                Engine.Frame();
                frames++;
                Console.Write(host.TakeOutput());
                double ahead = frames * Engine.FrameTime - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            Console.Write(host.TakeOutput());
            return 0;
        }
    }
}
