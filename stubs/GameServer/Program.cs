// Stands in for the game's server (the real one can't be had): HTTP on 127.0.0.1 with the load-balancer answer, the RSA/RC4
// handshake of ClientSession, one encrypted DEObjectData request at a time (handled by GameServerActions) and the spreadsheet bundle.
// Usage: GameServer <port> <dataDir>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

static class Program {
	class Session {
		public RC4 requestRC4;
		public RC4 responseRC4;
		public byte[] lastRequest;
		public byte[] lastResponse;
	}

	const string bundlePath = "/spreadsheets.zip";

	static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
	static DEObjectData publicRSA;
	static RSAParameters privateRSA;

	static void Main(string[] args) {
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		int port = int.Parse(args[0]);
		string address = "127.0.0.1:" + port;
		GameServerActions actions = new GameServerActions(args[1], "http://" + address + bundlePath);
		RSA.GenerateKeyPair(1024, out publicRSA, out privateRSA);

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://" + address + "/");
		listener.Start();
		Console.WriteLine("Game server on http://" + address + "/, data in " + Path.GetFullPath(args[1]));

		while (true) {
			HttpListenerContext context = listener.GetContext();
			byte[] reply;
			try {
				if (context.Request.QueryString["lb_cmd"] == "get")
					reply = Encoding.UTF8.GetBytes(address);
				else if (context.Request.Url.AbsolutePath == bundlePath)
					reply = actions.bundle;
				else
					reply = HandlePost(ReadBody(context.Request), actions);
			} catch (Exception e) {
				Console.WriteLine(e);
				context.Response.StatusCode = 500;
				reply = Encoding.UTF8.GetBytes(e.Message);
			}
			context.Response.ContentLength64 = reply.Length;
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	static byte[] ReadBody(HttpListenerRequest request) {
		MemoryStream body = new MemoryStream();
		request.InputStream.CopyTo(body);
		return body.ToArray();
	}

	static byte[] HandlePost(byte[] body, GameServerActions actions) {
		DEObjectData message = DEObjectData.FromBytes(body);

		if (message.ContainsKey(DE.newSessionIdentifier)) {
			string sessionId = Guid.NewGuid().ToString("N");
			string secret = RC4.CreateSecret(32);
			sessions[sessionId] = new Session { responseRC4 = new RC4(secret) };
			DEObjectData answer = new DEObjectData();
			answer.SetString("rc4Secret", secret);
			answer.SetString("sessionId", sessionId);
			answer.SetData("publicRSA", publicRSA);
			return RSA.EncryptToTransferrableData(answer, message.GetData(DE.newSessionIdentifier)).ToBytes();
		}

		Session session = sessions[message.GetString(DE.sessionIdIdentifier)];
		if (message.ContainsKey("____CR-4")) {
			DEObjectData secretData = RSA.DecryptFromTransferrableData(message.GetData("____CR-4"), privateRSA);
			session.requestRC4 = new RC4(secretData.GetString("rc4Secret"));
			DEObjectData status = new DEObjectData();
			status.SetString("status", "ok");
			return status.ToBytes();
		}

		// ClientSession re-sends the same bytes after 60 s without an answer: give the same answer instead of acting twice.
		if (session.lastRequest != null && CryptographicOperations.FixedTimeEquals(session.lastRequest, body))
			return session.lastResponse;

		string digest;
		DEObjectData request = session.requestRC4.DecodeWithChecksum(message.GetData("E"), out digest);
		DEObjectData response = actions.Handle(request);
		session.lastRequest = body;
		session.lastResponse = session.responseRC4.EncodeWithChecksum(response).ToBytes();
		return session.lastResponse;
	}
}
