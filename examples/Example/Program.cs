/*
 * The example plays a game using the library: the first argument picks the half to run
 * (`scene`: a unit walks around a wall).
 */
using System;

namespace OBBENOR.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string strWhat = args.Length > 0 ? args[0] : "";
            switch (strWhat)
            {
                case "scene":
                    return SceneExample.Run();
                default:
                    Console.WriteLine("usage: Example scene");
                    return 1;
            }
        }
    }
}
