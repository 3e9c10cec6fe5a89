// The start: reads typed commands from standard input, one a line, and prints what each shows.
// Arguments: an optional random seed, and --log to print the game's log to standard error.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        UnityEngine.Debug.Quiet = !args.Contains("--log");
        foreach (string arg in args)
        {
            if (int.TryParse(arg, out int seed)) { UnityEngine.Random.InitState(seed); }
        }

        var host = new Host();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            string output = host.Execute(line);
            if (output.Length > 0) { Console.WriteLine(output); }
            if (line.Trim() == "quit") { break; }
        }
    }
}
