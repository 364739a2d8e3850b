using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start: builds the scene, then reads one command a line from standard input until it ends.
    /// The game's log goes to standard error; what the commands print goes to standard output.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataPath = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".citybuilder");
            var game = new GameHost(dataPath, Console.Out);
            string line;
            while (!game.Quit && (line = Console.ReadLine()) != null)
            {
                game.Run(line);
            }
            return 0;
        }
    }
}
