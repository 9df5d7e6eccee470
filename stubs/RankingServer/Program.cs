// Stand-in for the ranking server: a small HTTP server on 127.0.0.1 that answers RemoteApi's
// requests from what it has stored (records, reports, queued data), each reply framed
// "length,payload". It keeps everything in memory and logs every request and reply to a file.
// Usage: RankingServer [port (8765)] [log file (ranking-server.log)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

class Record
{
	public int Id;
	public string Board;
	public string Name;
	public string Code = string.Empty;
	public string State = "new";
	public List<KeyValuePair<string, string>> Fields;
	public string Row => Id + "," + Name + "," + State;
}

class Message
{
	public int Seq;
	public string Group, Target, Sender, Kind, Data;
}

static class RankingServer
{
	const int PageSize = 10;
	static readonly List<Record> records = new List<Record>();
	static readonly List<List<KeyValuePair<string, string>>> reports = new List<List<KeyValuePair<string, string>>>();
	static readonly List<Message> messages = new List<Message>();
	static StreamWriter log;

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
		log = new StreamWriter(args.Length > 1 ? args[1] : "ranking-server.log", true) { AutoFlush = true };
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("ranking server on http://127.0.0.1:" + port + "/");
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			string raw = context.Request.RawUrl;
			int mark = raw.IndexOf('?');
			string path = (mark < 0 ? raw : raw.Substring(0, mark)).Trim('/');
			List<KeyValuePair<string, string>> query = Parse(mark < 0 ? string.Empty : raw.Substring(mark + 1));
			string body = Answer(path, query);
			bool page = path.EndsWith("96630142");
			if (body != null && !page)
			{
				body = body.Length + "," + body;
			}
			log.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " GET " + raw + " -> " + (body ?? "404"));
			byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
			context.Response.StatusCode = body == null ? 404 : 200;
			context.Response.ContentType = (page ? "text/html" : "text/plain") + "; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	/// <summary>
	/// The query as ordered pairs, each decoded once: keys repeat, and the data field stays
	/// once-encoded as the client sent it encoded twice.
	/// </summary>
	static List<KeyValuePair<string, string>> Parse(string text)
	{
		List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
		foreach (string part in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int equals = part.IndexOf('=');
			pairs.Add(new KeyValuePair<string, string>(WebUtility.UrlDecode(equals < 0 ? part : part.Substring(0, equals)),
				equals < 0 ? string.Empty : WebUtility.UrlDecode(part.Substring(equals + 1))));
		}
		return pairs;
	}

	/// <summary>
	/// The payload for one request, or null for an unknown script.
	/// </summary>
	static string Answer(string path, List<KeyValuePair<string, string>> q)
	{
		string[] all(string key) => q.Where(p => p.Key == key).Select(p => p.Value).ToArray();
		string first(string key) => all(key).FirstOrDefault();
		bool has(string key) => first(key) != null;
		int number(string key) => int.TryParse(first(key), out int n) ? n : 0;
		string board = first("mode") + "," + first("course") + "," + first("reverse");
		Record own = records.Find(r => r.Id == number("hiscore_id"));
		List<Record> ranking = records.Where(r => r.Board == board).ToList();

		switch (path)
		{
			case "submit":
				// 91: no name to register; 90: the name belongs to another record on this board.
				string name = first("name2");
				if (string.IsNullOrEmpty(name))
				{
					return "91";
				}
				if (ranking.Exists(r => r.Name == name && r.Id != number("time")))
				{
					return "90";
				}
				Record record = records.Find(r => r.Id == number("time"));
				if (record == null)
				{
					record = new Record { Id = records.Count + 1, Board = board };
					records.Add(record);
				}
				record.Name = name;
				record.Code = first("customer_code") ?? string.Empty;
				record.Fields = q;
				return record.Id.ToString();
			case "record":
				if (has("exec") && has("Create"))
				{
					// Heartbeat: exec=0 checks the record, exec=1 marks it entered.
					if (own != null && first("exec") == "1")
					{
						own.State = "entered";
					}
					return own == null ? "0" : "1";
				}
				if (has("exec"))
				{
					// Notice: how many reports name this record.
					return reports.Count(r => r.First(p => p.Key == "hiscore_id").Value == first("hiscore_id")).ToString();
				}
				// Status and items: the record of a group id, those of a customer code, else the caller's own.
				IEnumerable<Record> found = has("hiscore_group_id") ? records.Where(r => r.Id == number("hiscore_group_id"))
					: has("customer_code") ? records.Where(r => r.Code == first("customer_code"))
					: records.Where(r => r == own);
				return string.Join("\\", found.Select(r => r.Row));
			case "list":
				if (has("front_num"))
				{
					// A window of max_num rows from front_num, rows joined by backslashes.
					IEnumerable<Record> rows = has("customer_code") ? ranking.Where(r => r.Code == first("customer_code")) : ranking;
					return string.Join("\\", rows.Skip(number("front_num")).Take(number("max_num")).Select(r => r.Row));
				}
				// A page after the cursor: the next cursor (0 at the end), then the rows.
				List<Record> pageRows = ranking.Where(r => r.Id > number("max_num")).Take(PageSize).ToList();
				bool more = pageRows.Count > 0 && ranking.Exists(r => r.Id > pageRows.Last().Id);
				return (more ? pageRows.Last().Id : 0) + string.Concat(pageRows.Select(r => "\\" + r.Row));
			case "data":
				string[] ids = all("hiscore_id");
				if (has("data"))
				{
					// Sent to the first hiscore_id by the last one; max_num is the kind.
					messages.Add(new Message { Seq = messages.Count + 1, Group = first("random_num"), Target = ids[0], Sender = ids[ids.Length - 1], Kind = first("max_num"), Data = first("data") });
					return "1";
				}
				// Polled: what came for this hiscore_id in this group after sequence max_num.
				List<Message> waiting = messages.Where(m => m.Group == first("random_num") && m.Target == ids[0] && m.Seq > number("max_num")).ToList();
				return (waiting.Count > 0 ? waiting.Last().Seq : number("max_num")) + "," + string.Join("\\", waiting.Select(m => m.Sender + "," + m.Kind + "," + m.Data));
			case "query":
				return ranking.Count.ToString();
			case "96629492":
				// A report about a stored record is kept; any other fails.
				if (own == null)
				{
					return "0";
				}
				reports.Add(q);
				return "1";
			case "en/96630142":
				return "<html><body>" + (own == null ? "no record" : WebUtility.HtmlEncode(own.Row)) + "</body></html>";
		}
		return null;
	}
}
