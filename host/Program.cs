// The program's start: `Host [--save DIR] [SCRIPT]` runs the game and reads the commands from SCRIPT or stdin.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = "save", script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
                else script = args[i];
            }
            if (script != null && !File.Exists(script)) { Console.Error.WriteLine($"host: no script {script}"); return 1; }
            var session = new Session(save);
            session.start();
            using var input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
                if (!session.exec(line)) break;
            return 0;
        }
    }
}
