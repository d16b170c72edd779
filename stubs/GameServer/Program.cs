// Stand-in for the game server: a small HTTP server on 127.0.0.1 speaking RPCService's protocol (the
// initkey key exchange, RPCEncrypt/RPCDecrypt under the agreed key, JSON or BSON as RPCOptions says,
// replies as key="value"; lines) and answering every request through the game's ServiceEmulator, so
// the reply logic is the game's own.
//
//   GameServer [port] [--json | --bson]      port 8088 and RPCOptions' type when not given
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using BrimeviaLib;

namespace GameServer
{
	public static class Program
	{
		public const int DefaultPort = 8088;

		public static int Main(string[] args)
		{
			int port = DefaultPort;
			string type = new RPCOptions().type;
			foreach (string arg in args)
			{
				if (arg == "--bson" || arg == "--json")
					type = arg.Substring(2);
				else if (!int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
				{
					Console.Error.WriteLine("usage: GameServer [port] [--json | --bson]");
					return 2;
				}
			}

			// The tables the emulator answers from (posts and gifts, random levels), loaded as the
			// game's InitStage loads them.
			DataStructList.instance.init();
			CSVHandler.instance.loadFile("ServerPostManager", (name, data) => ServerPostManager.instance = (ServerPostManager)DataParser.instance.CSVParser(data).targetObj);
			CSVHandler.instance.loadFile("RandomLevelInfoManager", (name, data) => RandomLevelInfoManager.instance = (RandomLevelInfoManager)DataParser.instance.CSVParser(data).targetObj);
			Serve(Listen(port, type), new Server(type));
			return 0;
		}

		public static HttpListener Listen(int port, string type)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("GameServer: listening on http://127.0.0.1:" + port + "/index.php (" + type + ")");
			return listener;
		}

		/// <summary>
		/// Answers requests until the listener is stopped.
		/// </summary>
		public static void Serve(HttpListener listener, Server server)
		{
			// One request at a time, so the emulator's store is never used by two at once.
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (HttpListenerException)
				{
					// Stopped while waiting.
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				try
				{
					server.Handle(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("GameServer: " + e);
					context.Response.StatusCode = 500;
				}
				finally
				{
					context.Response.Close();
				}
			}
		}
	}

	/// <summary>
	/// A client's session: its key once the exchange is done, and its ServiceEmulator session (the
	/// player logged in on it). The cookie GARRELIN_SID names it.
	/// </summary>
	public class Session
	{
		public System.Numerics.BigInteger privateKey;
		public byte[] key;
		public ServiceEmulator emulator = new ServiceEmulator();
	}

	public class Server
	{
		public const string CookieName = "GARRELIN_SID";
		private const int KeyLength = 128;

		private readonly string type;
		private readonly System.Numerics.BigInteger prime;
		private readonly System.Numerics.BigInteger generator = 2;
		private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		private readonly RPCEncrypt encrypt = new RPCEncrypt();
		private readonly RPCDecrypt decrypt = new RPCDecrypt();

		public Server(string type)
		{
			this.type = type;
			prime = SafePrime(KeyLength);
		}

		public void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string body = string.Empty;
			if (request.HasEntityBody)
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
			}
			Dictionary<string, string> form = ParseForm(body);
			Session session = FindSession(request);

			string reply;
			if (form.ContainsKey("initkey") && form["initkey"] == "1")
			{
				session = new Session();
				string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
				sessions[id] = session;
				context.Response.AppendCookie(new Cookie(CookieName, id, "/"));
				reply = KeyExchangeStart(session, form.ContainsKey("encrypt") && form["encrypt"] == "true");
			}
			else if (form.ContainsKey("initkey") && form["initkey"] == "2")
			{
				reply = session != null ? KeyExchangeFinish(session, form.ContainsKey("encrypt") ? form["encrypt"] : null) : Error("no key exchange started on this session");
			}
			else if (form.ContainsKey("params"))
			{
				reply = session != null ? Call(session, form["params"]) : Error("unknown session");
			}
			else
			{
				// A plain GET, as ServerSessionMgr.CheckServer sends: the server is up.
				reply = Lines(0, string.Empty, string.Empty);
			}

			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Step 1: keylen, and with encrypt the server's public number y = g^x mod p with p and g,
		/// all as decimal text. The output is plain, as no key exists yet.
		/// </summary>
		private string KeyExchangeStart(Session session, bool withEncrypt)
		{
			Dictionary<string, object> output = new Dictionary<string, object>();
			output["keylen"] = KeyLength;
			if (withEncrypt)
			{
				session.privateKey = Random(KeyLength - 1);
				Dictionary<string, object> numbers = new Dictionary<string, object>();
				numbers["y"] = System.Numerics.BigInteger.ModPow(generator, session.privateKey, prime).ToString(CultureInfo.InvariantCulture);
				numbers["p"] = prime.ToString(CultureInfo.InvariantCulture);
				numbers["g"] = generator.ToString(CultureInfo.InvariantCulture);
				output["encrypt"] = numbers;
			}
			Console.WriteLine("GameServer: key exchange started");
			return Lines(0, string.Empty, Encode(output, null));
		}

		/// <summary>
		/// Step 2: the client's public number; the key is (client number)^x mod p as 16 bytes,
		/// big-endian and zero-padded on the left, as RPCService builds it. The reply is the first
		/// one under the key.
		/// </summary>
		private string KeyExchangeFinish(Session session, string clientNumber)
		{
			if (clientNumber == null || session.privateKey.IsZero)
				return Error("no client number");
			System.Numerics.BigInteger client = System.Numerics.BigInteger.Parse(clientNumber, CultureInfo.InvariantCulture);
			byte[] sharedKey = System.Numerics.BigInteger.ModPow(client, session.privateKey, prime).ToByteArray(true, true);
			byte[] key = new byte[16];
			for (int i = 1; i <= Math.Min(sharedKey.Length, 16); i++)
			{
				key[16 - i] = sharedKey[Math.Min(sharedKey.Length, 16) - i];
			}
			session.key = key;
			Console.WriteLine("GameServer: key agreed");
			return Lines(0, string.Empty, Encode(new Dictionary<string, object>(), key));
		}

		/// <summary>
		/// A request: decoded with the session's key (or plain while it has none), answered by the
		/// session's ServiceEmulator, encoded the same way.
		/// </summary>
		private string Call(Session session, string text)
		{
			Dictionary<string, object> pack;
			try
			{
				pack = Decode(text, session.key);
			}
			catch (Exception e)
			{
				return Error("cannot read the request: " + e.Message);
			}
			if (pack == null || !pack.ContainsKey("mode"))
				return Error("the request has no mode");

			Dictionary<string, object> reply = session.emulator.handleMsg(pack);
			Console.WriteLine("GameServer: " + pack["mode"] + " -> " + reply["mode"] + " " + fastJSON.JSON.Instance.ToJSON(reply["params"]));
			return Lines(0, string.Empty, Encode(reply, session.key));
		}

		private string Encode(Dictionary<string, object> output, byte[] key)
		{
			if (type == "bson")
			{
				byte[] bson = Metsys.Bson.BSON.ToBSON(output);
				if (key == null)
					return encrypt.getEncodingString(bson);
				encrypt.encrypt(bson, key);
				return encrypt.getString();
			}
			string json = fastJSON.JSON.Instance.ToJSON(output);
			if (key == null)
				return encrypt.getEncodingString(json);
			encrypt.encrypt(json, key);
			return encrypt.getString();
		}

		private Dictionary<string, object> Decode(string text, byte[] key)
		{
			if (type == "bson")
			{
				byte[] bson;
				if (key == null)
					bson = decrypt.getDecodingBytes(text);
				else
				{
					decrypt.decrypt(text, key);
					bson = decrypt.getBytes();
				}
				return Metsys.Bson.BSON.Parse<Dictionary<string, object>>(bson);
			}
			string json;
			if (key == null)
				json = decrypt.getDecodingString(text);
			else
			{
				decrypt.decrypt(text, key);
				json = decrypt.getString();
			}
			return fastJSON.JSON.Instance.Parse(json) as Dictionary<string, object>;
		}

		/// <summary>
		/// An RPC error (RPCError.DATA_FORMAT); the client drops the session and starts again.
		/// </summary>
		private static string Error(string message)
		{
			Console.WriteLine("GameServer: error: " + message);
			return Lines(RPCError.DATA_FORMAT, Base64.encode("[Server] " + message), string.Empty);
		}

		/// <summary>
		/// The reply lines RPCService parses, each key="value"; on its own line.
		/// </summary>
		private static string Lines(int errno, string errstr, string output)
		{
			return "errno=\"" + errno + "\";\r\nerrstr=\"" + errstr + "\";\r\noutput=\"" + output + "\";\r\n";
		}

		private Session FindSession(HttpListenerRequest request)
		{
			string id = null;
			Cookie cookie = request.Cookies[CookieName];
			if (cookie != null)
				id = cookie.Value;
			// The WWW path of URLLoader sends the cookie under its own header.
			string header = request.Headers["GARRELIN_COOKIE"];
			if (id == null && header != null && header.StartsWith(CookieName + "="))
				id = header.Substring(CookieName.Length + 1).Trim();
			Session session;
			if (id != null && sessions.TryGetValue(id, out session))
				return session;
			return null;
		}

		/// <summary>
		/// An application/x-www-form-urlencoded body as URLRequestData writes it.
		/// </summary>
		private static Dictionary<string, string> ParseForm(string body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int i = pair.IndexOf('=');
				string name = i < 0 ? pair : pair.Substring(0, i);
				string value = i < 0 ? string.Empty : pair.Substring(i + 1);
				form[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
			}
			return form;
		}

		/// <summary>
		/// A random prime p of the given bit length with (p-1)/2 prime too.
		/// </summary>
		private static System.Numerics.BigInteger SafePrime(int bits)
		{
			while (true)
			{
				System.Numerics.BigInteger q = Random(bits - 1);
				if (!IsProbablePrime(q))
					continue;
				System.Numerics.BigInteger p = 2 * q + 1;
				if (IsProbablePrime(p))
					return p;
			}
		}

		/// <summary>
		/// A random odd number of exactly the given bit length.
		/// </summary>
		private static System.Numerics.BigInteger Random(int bits)
		{
			byte[] bytes = RandomNumberGenerator.GetBytes((bits + 7) / 8);
			System.Numerics.BigInteger number = new System.Numerics.BigInteger(bytes, true, true);
			System.Numerics.BigInteger top = System.Numerics.BigInteger.One << (bits - 1);
			return (number & ((top << 1) - 1)) | top | 1;
		}

		/// <summary>
		/// Miller-Rabin with 32 random bases.
		/// </summary>
		private static bool IsProbablePrime(System.Numerics.BigInteger n)
		{
			if (n < 4)
				return n == 2 || n == 3;
			foreach (int small in new int[] { 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 })
			{
				if (n % small == 0)
					return n == small;
			}
			System.Numerics.BigInteger d = n - 1;
			int r = 0;
			while (d.IsEven)
			{
				d >>= 1;
				r++;
			}
			for (int round = 0; round < 32; round++)
			{
				System.Numerics.BigInteger a = 2 + Random((int)n.GetBitLength() - 1) % (n - 3);
				System.Numerics.BigInteger x = System.Numerics.BigInteger.ModPow(a, d, n);
				if (x == 1 || x == n - 1)
					continue;
				bool composite = true;
				for (int i = 1; i < r; i++)
				{
					x = System.Numerics.BigInteger.ModPow(x, 2, n);
					if (x == n - 1)
					{
						composite = false;
						break;
					}
				}
				if (composite)
					return false;
			}
			return true;
		}
	}
}
