/*
 * Entry point of the stand-in game server:
 *   dotnet run --project stubs/GameServer -- <port> [rpc-id ...] [-z] [-k key] [-s]
 * listens on 127.0.0.1:<port> for TCP and UDP (0: any free ports, printed) and treats the given IDs
 * as RPCs; -z compresses frames, -k encrypts them with the key, -s echoes raw stream links.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int nPort = args.Length > 0 ? int.Parse(args[0]) : 0;
			List<uint> oVecRpcID = new List<uint>();
			bool bCompress = false, bStreamEcho = false;
			byte[] pKey = null;
			for (int i = 1; i < args.Length; i++)
			{
				if (args[i] == "-z")
				{
					bCompress = true;
				}
				else if (args[i] == "-s")
				{
					bStreamEcho = true;
				}
				else if (args[i] == "-k" && i + 1 < args.Length)
				{
					pKey = Encoding.UTF8.GetBytes(args[++i]);
				}
				else
				{
					oVecRpcID.Add(uint.Parse(args[i]));
				}
			}
			using (CGameServer oServer = new CGameServer(nPort, oVecRpcID))
			{
				oServer.Compress = bCompress;
				oServer.EncryptKey = pKey;
				oServer.StreamEcho = bStreamEcho;
				Console.WriteLine("Stand-in game server on 127.0.0.1: TCP {0}, UDP {1}, RPC IDs [{2}]; Ctrl+C stops it.", oServer.Port, oServer.UdpPort, string.Join(", ", oVecRpcID));
				ManualResetEvent oStop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; oStop.Set(); };
				oStop.WaitOne();
			}
			return 0;
		}
	}
}
