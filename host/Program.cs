using System;

namespace Nositel.Host
{
    /// <summary>
    /// The start: loads the game scene, then reads one command a line from standard input until its
    /// end or Application.Quit. Commands: wait S, click NAME, point X Y, press, release, screen,
    /// load N, select NAME INDEX, type NAME TEXT.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var session = new Session(Console.Out);
            string line;
            while (!session.Quit && (line = Console.ReadLine()) != null)
                session.Run(line);
            if (session.Quit) Console.WriteLine("Quit.");
        }
    }
}
