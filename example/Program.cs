using System;
using UnityEngine;

/// <summary>
/// The start: `dotnet run --project example -- single|plus|garage [--server-full]`, with a script of
/// the player's input on standard input, one command a line (# starts a comment).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "single";
        if (mode != "single" && mode != "plus" && mode != "garage")
        {
            Console.Error.WriteLine("usage: single|plus|garage [--server-full] < script");
            return 2;
        }
        if (Array.IndexOf(args, "--server-full") >= 0) PhotonServer.RefuseConnections = DisconnectCause.MaxCcuReached;

        var host = new Host(mode, Console.Out);
        host.Start();
        string line;
        for (int number = 1; (line = Console.ReadLine()) != null && !Application.quitRequested; number++)
        {
            try
            {
                host.Execute(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("line {0}: {1}", number, e.Message);
            }
        }
        if (Application.quitRequested) Console.WriteLine("quit");
        return 0;
    }
}
