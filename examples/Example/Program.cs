/*
 * The example plays the game that uses the library; the first argument picks the half to run.
 */
using System;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			switch (args.Length > 0 ? args[0] : "")
			{
				case "net":
					return NetworkExample.Run(args);
				default:
					Console.WriteLine("usage: Example net [address] [port]");
					return 1;
			}
		}
	}
}
