// Stand-in for the game's server: the command that starts it (--port N, --tcp-port N, --state FILE).
using System;
using System.Threading;

namespace MinoLioServer
{
	public static class Program
	{
		public static int Main( string[] args )
		{
			int port = MinoLioStandInServer.DefaultPort, tcpPort = MinoLioStandInServer.DefaultTcpPort;
			string stateFile = null;
			for ( int i = 0; i + 1 < args.Length; i += 2 )
			{
				switch ( args[ i ] )
				{
					case "--port": port = int.Parse( args[ i + 1 ] ); break;
					case "--tcp-port": tcpPort = int.Parse( args[ i + 1 ] ); break;
					case "--state": stateFile = args[ i + 1 ]; break;
					default:
						Console.Error.WriteLine( "usage: MinoLioServer [--port N] [--tcp-port N] [--state FILE]" );
						return 2;
				}
			}

			var server = new MinoLioStandInServer();
			server.Start( port, tcpPort, stateFile );
			Console.WriteLine( "[MinoLioServer] listening on " + server.Url + " and tcp 127.0.0.1:" + server.TcpPort );

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += ( s, e ) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += ( s, e ) => stop.Set();
			stop.Wait();
			server.Stop();
			return 0;
		}
	}
}
