/*
 * Entry point: runs the game loop, disposing the game afterward.
 */
using System;

namespace WaveStuffs
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using var game = new MainGame();
            game.Run();
        }
    }
}
