/*
 * The example plays a game using the library: the first argument picks the half to run
 * (`net`: a session with the stand-in game server; `scene`: a unit walks around a wall).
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
                case "net":
                    return NetworkExample.Run(args);
                case "scene":
                    return SceneExample.Run();
                default:
                    Console.WriteLine("usage: Example net [address] [port] | Example scene");
                    return 1;
            }
        }
    }
}
