// The host: does the engine's part and no more. It starts the servers' stand-in on 127.0.0.1, points the game's
// addresses at it, registers the scenes, runs frames and reads typed lines (from stdin or a file) to drive the screens.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 8085;
        string save = ".player", script = null;
        bool server = true;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--save") save = args[++i];
            else if (args[i] == "--no-server") server = false;
            else script = args[i];
        }
        Game.Start(port, Path.GetFullPath(save), server);
        Console.WriteLine("Commands: show | click <name or label> | type <field> <text> | set <slider/scrollbar/toggle> <value> | wait <seconds> | until <text> | gone <text> | quit");
        TextReader input = script == null ? Console.In : File.OpenText(script);
        for (string line; (line = input.ReadLine()) != null;)
        {
            if (script != null) Console.WriteLine("> " + line);
            if (line.Trim() == "quit" || Game.Quit) break;
            Console.WriteLine(Shell.Run(line));
        }
        Game.Stop();
        return 0;
    }
}
