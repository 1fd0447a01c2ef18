/*
 * Entry point of the stand-in game server: dotnet run --project stubs/GameServer -- <port> [rpc-id ...]
 * listens on 127.0.0.1:<port> (0: any free port, printed) and treats the given IDs as RPCs.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int nPort = args.Length > 0 ? int.Parse(args[0]) : 0;
			List<uint> oVecRpcID = new List<uint>();
			for (int i = 1; i < args.Length; i++)
			{
				oVecRpcID.Add(uint.Parse(args[i]));
			}
			using (CGameServer oServer = new CGameServer(nPort, oVecRpcID))
			{
				Console.WriteLine("Stand-in game server on 127.0.0.1:{0}, RPC IDs [{1}]; Ctrl+C stops it.", oServer.Port, string.Join(", ", oVecRpcID));
				ManualResetEvent oStop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; oStop.Set(); };
				oStop.WaitOne();
			}
			return 0;
		}
	}
}
