// Stand-in for the game's two servers (see README): the account server that the sign-in plug-in asks
// (POST /account/, form field "op", JSON answers) and the game-logic server that GameConnection asks
// (POST /gamelogic/, form field "cmd", PHP-serialized answers). One HTTP listener on 127.0.0.1 only,
// state in memory; Stop() closes the listener and keeps the state, so Start() again goes on with it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
	public partial class Server
	{
		public const string ACCOUNT_PATH = "/account/";
		public const string GAME_PATH = "/gamelogic/";

		private readonly object _lock = new object();
		private HttpListener _listener;
		private int _inFlight;

		public readonly ServerData data;
		public int Port { get; private set; }

		/// <summary>Milliseconds each answer is held back (tests of a slow server).</summary>
		public int AnswerDelayMs;

		/// <summary>Every request as "account op" or "game cmd", in the order received.</summary>
		public readonly List<string> RequestLog = new List<string>();

		/// <summary>The most requests that were in flight at the same time.</summary>
		public int MaxInFlight { get; private set; }

		public Action<string> Log;

		public Server() : this(ServerData.DefaultFile)
		{
		}

		public Server(string dataFile)
		{
			data = ServerData.Load(dataFile);
		}

		/// <summary>The address to give the game (--online): account and game paths lie under it.</summary>
		public string Url
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		public bool IsRunning
		{
			get { return _listener != null; }
		}

		/// <summary>A port on 127.0.0.1 that is free now.</summary>
		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Start(int port)
		{
			if (_listener != null)
			{
				return;
			}
			Port = port;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(Url);
			listener.Start();
			_listener = listener;
			Task.Run(() => acceptLoop(listener));
			print("listening on " + Url);
		}

		public void Stop()
		{
			HttpListener listener = _listener;
			_listener = null;
			if (listener != null)
			{
				listener.Abort();
				print("stopped");
			}
		}

		private void print(string line)
		{
			if (Log != null)
			{
				Log(line);
			}
		}

		private async Task acceptLoop(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => handle(context));
			}
		}

		private void handle(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				int inFlight = Interlocked.Increment(ref _inFlight);
				lock (_lock)
				{
					MaxInFlight = Math.Max(MaxInFlight, inFlight);
				}
				if (AnswerDelayMs > 0)
				{
					Thread.Sleep(AnswerDelayMs);
				}
				string path = context.Request.Url.AbsolutePath;
				if (context.Request.HttpMethod != "POST" || (path != ACCOUNT_PATH && path != GAME_PATH))
				{
					response.StatusCode = 404;
					response.Close();
					return;
				}
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				NameValueCollection form = HttpUtility.ParseQueryString(body);
				byte[] answer;
				lock (_lock)
				{
					if (path == ACCOUNT_PATH)
					{
						RequestLog.Add("account " + form["op"]);
						answer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(accountRequest(form, context)));
						response.ContentType = "application/json; charset=utf-8";
					}
					else
					{
						RequestLog.Add("game " + form["cmd"]);
						answer = PHPSerializer.Serialize(gameRequest(form));
						response.ContentType = "text/plain; charset=utf-8";
					}
				}
				print(RequestLog[RequestLog.Count - 1]);
				if (_listener == null)
				{
					// stopped while the request was being read: no answer
					response.Abort();
					return;
				}
				response.ContentLength64 = answer.Length;
				response.OutputStream.Write(answer, 0, answer.Length);
				response.Close();
			}
			catch (Exception e)
			{
				print("request failed: " + e.Message);
				try
				{
					response.Abort();
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				Interlocked.Decrement(ref _inFlight);
			}
		}

		private static int intField(NameValueCollection form, string key)
		{
			int value;
			return int.TryParse(form[key], out value) ? value : 0;
		}
	}
}
