/*
 * Stand-in for the product's server: the key-file, authorisation and audit server that CryptionTool
 * talks to over HTTP. The real server cannot be had here. This one does the same jobs from a folder
 * of its own, with no canned answers. It listens on loopback only.
 *
 *   mono StandInServer.exe <port> <folder> <id> <password>
 *
 * It serves every path under http://127.0.0.1:<port>/ (write 127.0.0.1 in the URL: HttpListener refuses
 * "localhost" with 400). Each request needs HTTP Basic credentials
 * <id>:<password>. Without them the reply is 401 with WWW-Authenticate: Basic.
 * Text is Encoding.Default, as in the client (UTF-8 on Mono).
 *
 * Folder layout (files are read again on every request, so they can be edited while it runs):
 *   keyfile.hcf  the key file that is served: an HCF made by CryptionTool (see notes formats.md §2)
 *   keyfile.txt  what the server says about keyfile.hcf: "key=value" lines; blank lines and lines
 *                starting with # are skipped
 *                  name=<key-file name>     the client stores it and sends it back (ASCII is safest)
 *                  version=<version>        compared part by part on '.', as numbers where both are numbers
 *                  user=<USER_NAME>         the user the client switches to; it must be in the key file
 *   allow.txt    authorisation list, one rule a line: user<TAB>category<TAB>item[<TAB>flag]
 *                flag 02 = before encryption, 01 = before decryption; none = both.
 *                "*" matches anything. # starts a comment. Anything not listed is refused.
 *   audit.log    written by the server: one line per FILE_INFO record:
 *                  received (yyyy-MM-dd HH:mm:ss)<TAB>record<TAB>KANSA_ENCRYPTION_KEY (as sent)
 *                The record is MD5 (Base64), name, length, user and creation time, split by TABs.
 *
 * Routes. The request header DOWNLOAD_AUTHORIZATION_FLAG picks the route, not the path:
 *   GET,  flag 00    key-file update: reply with 6 TAB-separated fields, and the header RESPONSE_LENGTH
 *   POST, flag 01/02 authorisation: reply with 200 and the header AUTH_RESULT = Base64 "OK" or "NG"
 *   POST, no flag    audit: the body is a BinaryFormatter Hashtable; the reply is a Hashtable
 *                    with RESPONSE_FLAG "OK", or "NG" plus ERROR_MESSAGE
 *
 * Ctrl+C stops the listener and exits. A killed process leaves no half-written state, because each
 * audit request is appended in one write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace StandInServer
{
	internal static class Program
	{
		const string Realm = "CryptionTool stand-in server";
		const int MaxBody = 16 * 1024 * 1024;
		static readonly Encoding Def = Encoding.Default;
		static string folder;
		static string credentials;

		static int Main(string[] args)
		{
			int port;
			if (args.Length != 4 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
			{
				Console.Error.WriteLine("usage: mono StandInServer.exe <port> <folder> <id> <password>");
				return 2;
			}
			folder = Path.GetFullPath(args[1]);
			Directory.CreateDirectory(folder);
			credentials = args[2] + ":" + args[3];

			string prefix = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			try
			{
				listener.Start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("cannot listen on " + prefix + ": " + e.Message);
				return 1;
			}
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				listener.Stop();
			};
			Console.WriteLine("StandInServer listening on " + prefix + " folder " + folder);

			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch (Exception)
				{
					break;
				}
				Handle(ctx);
			}
			listener.Close();
			Console.WriteLine("StandInServer stopped");
			return 0;
		}

		static void Handle(HttpListenerContext ctx)
		{
			HttpListenerRequest rq = ctx.Request;
			HttpListenerResponse rs = ctx.Response;
			string flag = rq.Headers["DOWNLOAD_AUTHORIZATION_FLAG"];
			string note;
			try
			{
				byte[] body = ReadBody(rq);
				if (body == null)
				{
					note = Send(rs, 413, null, "body too large");
				}
				else if (!Authorised(rq.Headers["Authorization"]))
				{
					rs.AddHeader("WWW-Authenticate", "Basic realm=\"" + Realm + "\"");
					note = Send(rs, 401, null, "no valid Basic credentials");
				}
				else if (flag == "00" && rq.HttpMethod == "GET")
				{
					note = KeyFile(rq, rs);
				}
				else if ((flag == "01" || flag == "02") && rq.HttpMethod == "POST")
				{
					note = Authorise(rq, rs, flag, body);
				}
				else if (flag == null && rq.HttpMethod == "POST")
				{
					note = Audit(rs, body);
				}
				else
				{
					note = Send(rs, 400, null, "unknown request");
				}
			}
			catch (Exception e)
			{
				note = "error: " + e.Message;
				try
				{
					Send(rs, 500, null, null);
				}
				catch (Exception)
				{
					rs.Abort();
				}
			}
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + rq.HttpMethod + " " + rq.Url.AbsolutePath
				+ " flag=" + (flag ?? "-") + " -> " + rs.StatusCode + " " + note);
		}

		// Key-file update: the 6 TAB-separated fields that MainForm.KeyFileUpdate.cs and
		// MainForm.AutoUpdateAndTray.cs split.
		static string KeyFile(HttpListenerRequest rq, HttpListenerResponse rs)
		{
			string clientName = HeaderText(rq.Headers["XML_ENCRYPTED_FILENAME"]);
			string clientVersion = HeaderText(rq.Headers["ENCRYPTIONKEY_FILEVERSION"]);
			Dictionary<string, string> info = ReadInfo(Path.Combine(folder, "keyfile.txt"));
			string hcf = Path.Combine(folder, "keyfile.hcf");
			string error = null;
			byte[] data = null;
			if (info == null || !info.ContainsKey("name") || !info.ContainsKey("version") || !info.ContainsKey("user"))
			{
				error = "サーバの keyfile.txt に name, version, user がありません。";
			}
			else if (!File.Exists(hcf))
			{
				error = "サーバに暗号キーファイル (keyfile.hcf) がありません。";
			}
			else
			{
				data = File.ReadAllBytes(hcf);
				if (data.Length < 14 || Def.GetString(data, 0, 14) != "ENCRYPTEDBYHNS")
				{
					error = "サーバの keyfile.hcf は暗号キーファイルではありません。";
				}
			}

			string text;
			string note;
			if (error != null)
			{
				// f0 "01": the manual update shows Base64-decoded f5.
				text = "01\t\t\t\t\t" + ToB64(error);
				note = "01 " + error;
			}
			else
			{
				string state;
				if (clientName.Length == 0 || clientName != info["name"])
				{
					state = "1";
				}
				else
				{
					int c = CompareVersions(clientVersion, info["version"]);
					state = c < 0 ? "1" : c == 0 ? "0" : "2";
				}
				// f5 goes with "2" as well: the manual update offers to go back to the server's file.
				text = "00\t" + state + "\t" + ToB64(info["user"]) + "\t" + ToB64(info["name"]) + "\t" + ToB64(info["version"])
					+ "\t" + (state == "0" ? "" : Convert.ToBase64String(data));
				note = "00 " + state + " client \"" + clientName + "\" " + clientVersion + ", server \"" + info["name"] + "\" "
					+ info["version"] + ", user " + info["user"];
			}
			byte[] reply = Def.GetBytes(text);
			rs.AddHeader("RESPONSE_LENGTH", reply.Length.ToString());
			return Send(rs, 200, reply, note);
		}

		// Authorisation: allow.txt decides (MainForm.MailAndEncryptionInfo.cs Authentication).
		static string Authorise(HttpListenerRequest rq, HttpListenerResponse rs, string flag, byte[] body)
		{
			string category, item, user, paths;
			try
			{
				category = FromB64(rq.Headers["AUTH_CATAGORY_NAME"] ?? "");
				item = FromB64(rq.Headers["AUTH_ITEM_NAME"] ?? "");
				user = FromB64(rq.Headers["AUTH_USERNAME"] ?? "");
				paths = FromB64(Encoding.ASCII.GetString(body));
			}
			catch (FormatException)
			{
				return Send(rs, 400, null, "bad Base64");
			}
			string result = Allowed(user, category, item, flag) ? "OK" : "NG";
			rs.AddHeader("AUTH_RESULT", ToB64(result));
			return Send(rs, 200, null, result + " user=" + user + " category=" + category + " item=" + item
				+ " paths=" + paths.Replace("\t", " | "));
		}

		static bool Allowed(string user, string category, string item, string flag)
		{
			string list = Path.Combine(folder, "allow.txt");
			if (!File.Exists(list))
			{
				return false;
			}
			foreach (string line in File.ReadAllLines(list, Encoding.UTF8))
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
				{
					continue;
				}
				string[] f = line.Split('\t');
				if (f.Length >= 3 && Matches(f[0], user) && Matches(f[1], category) && Matches(f[2], item)
					&& (f.Length < 4 || f[3].Trim().Length == 0 || Matches(f[3], flag)))
				{
					return true;
				}
			}
			return false;
		}

		static bool Matches(string rule, string value)
		{
			rule = rule.Trim();
			return rule == "*" || rule == value;
		}

		// Audit: a Hashtable in, a Hashtable out (MainForm.AutoUpdateAndTray.cs SaveKansaFileInfos,
		// MainForm.ZipAndRemote.cs HashtableBinder).
		static string Audit(HttpListenerResponse rs, byte[] body)
		{
			Hashtable request = null;
			try
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new HashtableBinder();
				request = bf.Deserialize(new MemoryStream(body)) as Hashtable;
			}
			catch (Exception)
			{
			}
			ArrayList records = request == null ? null : request["FILE_INFO"] as ArrayList;
			string key = request == null ? null : request["KANSA_ENCRYPTION_KEY"] as string;
			string error = null;
			StringBuilder lines = new StringBuilder();
			if (request == null)
			{
				error = "監査要求を読めません。";
			}
			else if (!"savefileinfo".Equals(request["FLAG"]))
			{
				error = "監査要求の FLAG が不正です: " + request["FLAG"];
			}
			else if (string.IsNullOrEmpty(key))
			{
				error = "監査要求に KANSA_ENCRYPTION_KEY がありません。";
			}
			else if (records == null || records.Count == 0)
			{
				error = "監査要求にファイル情報 (FILE_INFO) がありません。";
			}
			else
			{
				string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				foreach (object record in records)
				{
					if (!(record is string))
					{
						error = "監査要求のファイル情報が文字列ではありません。";
						break;
					}
					lines.Append(now + "\t" + ((string)record).Replace("\r", " ").Replace("\n", " ") + "\t" + key + "\n");
				}
			}

			Hashtable reply = new Hashtable();
			string note;
			if (error == null)
			{
				File.AppendAllText(Path.Combine(folder, "audit.log"), lines.ToString(), new UTF8Encoding(false));
				reply["RESPONSE_FLAG"] = "OK";
				note = "OK, " + records.Count + " record(s) appended to audit.log";
			}
			else
			{
				reply["RESPONSE_FLAG"] = "NG";
				reply["ERROR_MESSAGE"] = error;
				note = "NG " + error;
			}
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, reply);
			return Send(rs, 200, ms.ToArray(), note);
		}

		// The same types the client's HashtableBinder allows; nothing else is built from the body.
		sealed class HashtableBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type != null && (type == typeof(Hashtable) || type == typeof(ArrayList) || type == typeof(string)
					|| type == typeof(object[]) || type == typeof(string[]) || type.IsPrimitive))
				{
					return type;
				}
				throw new SerializationException(typeName);
			}
		}

		static bool Authorised(string header)
		{
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			try
			{
				return FromB64(header.Substring(6).Trim()) == credentials;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		// The whole body, or null when it is larger than MaxBody.
		static byte[] ReadBody(HttpListenerRequest rq)
		{
			MemoryStream ms = new MemoryStream();
			byte[] buffer = new byte[8192];
			int n;
			while ((n = rq.InputStream.Read(buffer, 0, buffer.Length)) > 0)
			{
				ms.Write(buffer, 0, n);
				if (ms.Length > MaxBody)
				{
					return null;
				}
			}
			return ms.ToArray();
		}

		static Dictionary<string, string> ReadInfo(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}
			Dictionary<string, string> info = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				int eq = line.IndexOf('=');
				if (line.TrimStart().StartsWith("#") || eq < 0)
				{
					continue;
				}
				string value = line.Substring(eq + 1).Trim();
				if (value.Length > 0)
				{
					info[line.Substring(0, eq).Trim().ToLowerInvariant()] = value;
				}
			}
			return info;
		}

		// Part by part on '.', as numbers where both parts are numbers; a missing part counts as 0.
		static int CompareVersions(string a, string b)
		{
			string[] x = a.Split('.');
			string[] y = b.Split('.');
			for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
			{
				string p = i < x.Length ? x[i].Trim() : "0";
				string q = i < y.Length ? y[i].Trim() : "0";
				long m, n;
				int c = long.TryParse(p, out m) && long.TryParse(q, out n) ? m.CompareTo(n) : string.CompareOrdinal(p, q);
				if (c != 0)
				{
					return c;
				}
			}
			return 0;
		}

		static string Send(HttpListenerResponse rs, int status, byte[] body, string note)
		{
			body = body ?? new byte[0];
			rs.StatusCode = status;
			rs.ContentLength64 = body.Length;
			rs.OutputStream.Write(body, 0, body.Length);
			rs.Close();
			return note;
		}

		// These two headers come as plain text. Mono's client sends UTF-8 bytes and HttpListener reads them
		// as Latin-1, so undo that when the bytes are valid UTF-8.
		static string HeaderText(string value)
		{
			if (value == null)
			{
				return "";
			}
			byte[] bytes = new byte[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] > 0xFF)
				{
					return value.Trim();
				}
				bytes[i] = (byte)value[i];
			}
			try
			{
				return new UTF8Encoding(false, true).GetString(bytes).Trim();
			}
			catch (ArgumentException)
			{
				return value.Trim();
			}
		}

		static string ToB64(string text)
		{
			return Convert.ToBase64String(Def.GetBytes(text));
		}

		static string FromB64(string b64)
		{
			return Def.GetString(Convert.FromBase64String(b64));
		}
	}
}
