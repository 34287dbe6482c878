// Stand-in for the game's server: answers the networking client's endpoints on 127.0.0.1 with real state.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TorvaRa.Networking;

namespace MinoLioServer
{
	/// <summary>
	/// HTTP side: one POST per call, the body a gzip or plain MinoLioMessage whose body's type picks
	/// the handler; replies are MKResponseData with the payload's JSON as a string, errors a 4xx/5xx
	/// with {"Message": ...}. The caller is named by the UserId header only.
	/// </summary>
	public partial class MinoLioStandInServer
	{
		public const int DefaultPort = 5580;
		public const int DefaultTcpPort = 5581;

		/// <summary>
		/// Thrown by handlers; the message reaches the client unchanged.
		/// </summary>
		public class ServerError : Exception
		{
			public readonly int Status;
			public ServerError( string message, int status = 400 ) : base( message ) { Status = status; }
		}

		/// <summary>
		/// Lets only the wire types' assembly and corlib (collections of them) through $type.
		/// </summary>
		class WireTypesBinder : DefaultSerializationBinder
		{
			public override Type BindToType( string assemblyName, string typeName )
			{
				var type = base.BindToType( assemblyName, typeName );
				if ( !Allowed( type ) ) throw new JsonSerializationException( "Type not allowed: " + typeName );
				return type;
			}

			static bool Allowed( Type t )
			{
				if ( t.IsArray ) return Allowed( t.GetElementType() );
				if ( t.Assembly == typeof( MKRequestBody ).Assembly ) return true;
				return t.Assembly == typeof( object ).Assembly && t.Namespace.StartsWith( "System" ) && t.GetGenericArguments().All( Allowed );
			}
		}

		public static readonly JsonSerializerSettings WireSettings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.All,
			SerializationBinder = new WireTypesBinder(),
		};

		readonly Dictionary<Type, (string endpoint, Func<string, MKRequestBody, object> handle)> handlers = new Dictionary<Type, (string, Func<string, MKRequestBody, object>)>();
		HttpListener listener;
		RealtimePeer realtime;
		string stateFile;

		public ServerState State { get; private set; } = new ServerState();
		public int Port { get; private set; }
		public int TcpPort { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
		public RealtimePeer Realtime { get { return realtime; } }
		/// <summary>How far this server's clock runs ahead of the machine's, in the serverTimestamp of replies.</summary>
		public long ClockSkewMs { get; set; }

		public MinoLioStandInServer()
		{
			RegisterUsers();
			RegisterUserData();
			RegisterUserFiles();
			RegisterGifts();
			RegisterLeaderboards();
			RegisterTeams();
			RegisterContent();
		}

		void On<T>( string endpoint, Func<string, T, object> handle ) where T : MKRequestBody
		{
			handlers[ typeof( T ) ] = (endpoint, ( caller, body ) => handle( caller, (T) body ));
		}

		/// <summary>
		/// Port 0 picks a free port. The state file, if given and present, is loaded, and rewritten
		/// after every call.
		/// </summary>
		public void Start( int port = DefaultPort, int tcpPort = DefaultTcpPort, string stateFile = null )
		{
			this.stateFile = stateFile;
			if ( stateFile != null && File.Exists( stateFile ) )
				State = JsonConvert.DeserializeObject<ServerState>( File.ReadAllText( stateFile ), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace } ) ?? new ServerState();

			Port = port == 0 ? FreePort() : port;
			listener = new HttpListener();
			listener.Prefixes.Add( Url );
			listener.Start();
			_ = Task.Run( Listen );

			realtime = new RealtimePeer();
			TcpPort = realtime.Start( tcpPort );
		}

		public void Stop()
		{
			listener?.Close();
			listener = null;
			realtime?.Stop();
		}

		/// <summary>
		/// Runs an edit of the state under the same lock the calls take, then saves.
		/// </summary>
		public void Edit( Action<ServerState> edit )
		{
			lock ( State )
			{
				edit( State );
				Save();
			}
		}

		static int FreePort()
		{
			var probe = new TcpListener( IPAddress.Loopback, 0 );
			probe.Start();
			int port = ( (IPEndPoint) probe.LocalEndpoint ).Port;
			probe.Stop();
			return port;
		}

		void Save()
		{
			if ( stateFile != null )
				File.WriteAllText( stateFile, JsonConvert.SerializeObject( State, Formatting.Indented ) );
		}

		async Task Listen()
		{
			var l = listener;
			while ( l.IsListening )
			{
				HttpListenerContext context;
				try { context = await l.GetContextAsync(); }
				catch ( Exception ) { return; }
				_ = Task.Run( () => Serve( context ) );
			}
		}

		void Serve( HttpListenerContext context )
		{
			var request = context.Request;
			bool gzip = ( request.Headers[ "Accept-Encoding" ] ?? "" ).Contains( "gzip" );
			int status = 200;
			string reply;
			byte[] raw = null;
			try
			{
				if ( request.HttpMethod == "GET" )
				{
					lock ( State ) raw = GetBundleFile( request.Url.AbsolutePath );
					reply = null;
				}
				else
				{
					var payload = Dispatch( request.Url.AbsolutePath, request.Headers[ "UserId" ], ReadBody( request ) );
					reply = JsonConvert.SerializeObject( new MKResponseData( Now() + ClockSkewMs, JsonConvert.SerializeObject( payload ) ) );
				}
			}
			catch ( ServerError e )
			{
				status = e.Status;
				reply = JsonConvert.SerializeObject( new { e.Message } );
			}
			catch ( Exception e )
			{
				Console.Error.WriteLine( "[MinoLioServer] " + e );
				status = 500;
				reply = JsonConvert.SerializeObject( new { Message = Errors.SERVER_EXCEPTION } );
			}

			var response = context.Response;
			response.StatusCode = status;
			byte[] bytes = raw ?? Encoding.UTF8.GetBytes( reply );
			if ( raw == null )
			{
				response.ContentType = "application/json";
				if ( gzip )
				{
					bytes = Gzip( bytes );
					response.AddHeader( "Content-Encoding", "gzip" );
				}
			}
			response.ContentLength64 = bytes.Length;
			try { response.OutputStream.Write( bytes, 0, bytes.Length ); response.Close(); }
			catch ( Exception ) { response.Abort(); }
		}

		static string ReadBody( HttpListenerRequest request )
		{
			var buffer = new MemoryStream();
			request.InputStream.CopyTo( buffer );
			byte[] bytes = buffer.ToArray();
			if ( bytes.Length > 1 && bytes[ 0 ] == 0x1f && bytes[ 1 ] == 0x8b )
				using ( var unzip = new GZipStream( new MemoryStream( bytes ), CompressionMode.Decompress ) )
				{
					buffer = new MemoryStream();
					unzip.CopyTo( buffer );
					bytes = buffer.ToArray();
				}
			return Encoding.UTF8.GetString( bytes );
		}

		static byte[] Gzip( byte[] bytes )
		{
			var output = new MemoryStream();
			using ( var zip = new GZipStream( output, CompressionLevel.Fastest ) )
				zip.Write( bytes, 0, bytes.Length );
			return output.ToArray();
		}

		/// <summary>
		/// Parses the envelope, checks that the body type belongs to the posted endpoint and runs its
		/// handler under the state lock.
		/// </summary>
		object Dispatch( string path, string userIdHeader, string json )
		{
			MinoLioMessage message;
			try { message = JsonConvert.DeserializeObject<MinoLioMessage>( json, WireSettings ); }
			catch ( JsonException ) { message = null; }
			if ( message == null || message.body == null )
				throw new ServerError( Errors.UNABLE_TO_PARSE_BODY );

			string endpoint = path.TrimEnd( '/' ).Split( '/' ).Last();
			if ( !handlers.TryGetValue( message.body.GetType(), out var handler ) || !string.Equals( handler.endpoint, endpoint, StringComparison.OrdinalIgnoreCase ) )
				throw new ServerError( "No handler for " + message.body.GetType().Name + " at /" + endpoint, 404 );

			lock ( State )
			{
				string caller = userIdHeader != null && State.users.ContainsKey( userIdHeader ) ? userIdHeader : null;
				var result = handler.handle( caller, message.body );
				Save();
				return result;
			}
		}

		/// <summary>
		/// The caller of a user-scoped call: refused when the UserId header names no known user.
		/// </summary>
		static string Need( string caller )
		{
			if ( caller == null ) throw new ServerError( Errors.USER_NOT_FOUND, 401 );
			return caller;
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		/// <summary>
		/// UTC now cut to whole milliseconds, so a date survives the client's epoch-ms comparisons.
		/// </summary>
		public static DateTime UtcNow()
		{
			return DateTimeOffset.FromUnixTimeMilliseconds( Now() ).UtcDateTime;
		}
	}
}
