using System;
using UnityEngine;

// The start: `dotnet run --project host [-- --seed N]`, then one command a line on standard input.
public static class Program
{
    public static void Main(string[] args)
    {
        int? seed = null;
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
        ForgeHost.Start(seed);
        string line;
        while (PlayerLoop.Running && (line = Console.ReadLine()) != null)
            Console.Write(ForgeHost.Execute(line));
    }
}
