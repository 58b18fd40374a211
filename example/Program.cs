using System;
using System.Globalization;

namespace ArcadeHost
{
    /// <summary>
    /// Boots the plugin as the game would, then reads one command a line from standard input.
    /// Usage: dotnet run --project example -- [--scrap N] [--casino X,Y,Z[,YAW]] &lt; moves.txt
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int scrap = 200;
            string casino = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--scrap": scrap = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "--casino": casino = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine($"Unknown option {args[i]}");
                        return 2;
                }
            }

            Game game = Game.Boot(scrap, casino);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                game.Run(line);
            }
            return 0;
        }
    }
}
