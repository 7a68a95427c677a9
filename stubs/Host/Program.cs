// Stand-in for the host program (the game with BepInEx): loads the built plug-in from a plugins
// folder as BepInEx's chainloader does, builds a small level and the game's objects, and runs
// frames on a fixed step with input read from a scenario file. It prints what a player would
// see or get: log lines, on-screen text, sounds, network traffic, files written and state.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Host <scenario file> <run folder>");
                return 2;
            }
            var runner = new Runner(Path.GetFullPath(args[1]));
            runner.Start();
            runner.Execute(File.ReadAllLines(args[0]));
            return runner.Failed ? 1 : 0;
        }
    }
}
