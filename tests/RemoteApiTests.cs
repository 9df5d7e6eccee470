/*
 * Runs RemoteApi against a ranking server process on port 8765 and against a bare HttpListener on
 * 8766. StartServer returns only after the server's first line of output, so the first request
 * comes after the server has written it. The timer from Closer closes each message box RemoteApi
 * shows and counts it in shown; xUnit makes a new instance per test, so the count starts at 0.
 * Each test stops the timer, kills the server and deletes its log in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class RemoteApiTests
{
	private int shown;

	/// <summary>
	/// Starts the ranking server stand-in on the default port, with its log in a new file.
	/// </summary>
	private static Process StartServer(string log)
	{
		string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
		// The stub's build folder is found from this test's bin path: up four levels, then a
		// folder named like the one holding this bin folder.
		string dll = Path.Combine(bin, "../../../../stubs/RankingServer/bin", Path.GetFileName(Path.GetDirectoryName(bin)), "net10.0/RankingServer.dll");
		AppState.AccessServer = "127.0.0.1:8765";
		Process server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" 8765 \"" + log + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
		server.StandardOutput.ReadLine();
		return server;
	}

	/// <summary>
	/// Closes each MessageBox RemoteApi shows, and counts them.
	/// </summary>
	private System.Windows.Forms.Timer Closer()
	{
		return TestSupport.CloseEachForm(() => shown++);
	}

	private static RemoteApi LoggedIn(string name)
	{
		AppSettings.PlayerProfile.PlayerName = name;
		RemoteApi api = new RemoteApi();
		api.LoadConfig();
		api.Login();
		return api;
	}

	[Fact]
	public void LoginReportPageListAndQueuedDataComeBackFromTheServer()
	{
		string log = Path.GetTempFileName();
		Process server = StartServer(log);
		System.Windows.Forms.Timer closer = Closer();
		try
		{
			RemoteApi racer = LoggedIn("racer");
			RemoteApi rival = LoggedIn("rival");
			// Record ids follow login order: racer gets 1, rival gets 2.
			Assert.Equal(1, racer.RecordId);
			Assert.Equal(2, rival.RecordId);
			Assert.True(racer.ConfirmRecord());
			Assert.Equal("1,racer,entered", racer.FetchStatus());
			Assert.Equal("2,rival,new", racer.RequestItem(2));

			Assert.True(rival.SubmitReport(1, "rude", "3"));
			// The report shows one message box, which the timer closes.
			Assert.Equal(1, shown);
			Assert.Equal("1", racer.FetchNotice());
			Assert.Equal(new[] { "1,racer,entered", "2,rival,new" }, racer.ReadPageList());
			Assert.Equal(0, racer.Cursor);

			int[] values = { 1, -2, 300000, 62 };
			Assert.Equal("1", rival.SendValues(7, 1, values));
			Assert.True(racer.LoadQueue());
			int x = 0, y = 0;
			int[] z = null;
			Assert.True(racer.DequeueItem(ref x, ref y, ref z));
			Assert.Equal(new[] { 2, 7 }, new[] { x, y });
			Assert.Equal(values, z);
			Assert.Equal(1, racer.SequenceNumber);
			Assert.Contains("/96629492?mode=1&course=1&reverse=0&cu=en&hiscore_id=1&name=rude&mode=3", File.ReadAllText(log));
		}
		finally
		{
			closer.Stop();
			server.Kill();
			server.WaitForExit();
			File.Delete(log);
		}
	}

	[Fact]
	public void RefusalsBadRepliesAndADownServerFail()
	{
		string log = Path.GetTempFileName();
		Process server = StartServer(log);
		System.Windows.Forms.Timer closer = Closer();
		try
		{
			// An empty name and a second login as racer are both refused with RecordId -1, each
			// with a box.
			Assert.Equal(-1, LoggedIn(string.Empty).RecordId);
			Assert.Equal(1, shown);
			LoggedIn("racer");
			RemoteApi same = LoggedIn("racer");
			Assert.Equal(-1, same.RecordId);
			Assert.Equal(2, shown);
			Assert.False(same.SubmitReport(5, "nobody", "1"));
			Assert.Equal(3, shown);

			server.Kill();
			server.WaitForExit();
			// With the server gone, Login and LoadQueue fail without another box, so shown stays
			// 3.
			Assert.False(same.Login());
			Assert.False(same.LoadQueue());
			Assert.Equal(3, shown);

			// An empty body or "9,abc" ends after 1 request, while "abc" is asked for 5 times;
			// each gives an empty reply.
			Assert.Equal(string.Empty, Reply(string.Empty, 1));
			Assert.Equal(string.Empty, Reply("9,abc", 1));
			Assert.Equal(string.Empty, Reply("abc", 5));
		}
		finally
		{
			closer.Stop();
			if (!server.HasExited)
			{
				server.Kill();
			}
			File.Delete(log);
		}
	}

	/// <summary>
	/// What FetchWithRetry makes of a server that always sends body, after the expected requests.
	/// </summary>
	private static string Reply(string body, int requests)
	{
		HttpListener fake = new HttpListener();
		fake.Prefixes.Add("http://127.0.0.1:8766/");
		fake.Start();
		int hits = 0;
		new Thread(() =>
		{
			try
			{
				// Serves body to every request until fake.Stop makes GetContext throw, which ends
				// the thread; it runs in the background so it cannot hold the process open.
				while (true)
				{
					HttpListenerContext context = fake.GetContext();
					hits++;
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
			}
			catch (Exception)
			{
			}
		}) { IsBackground = true }.Start();
		string reply = new RemoteApi().FetchWithRetry("http://127.0.0.1:8766/");
		fake.Stop();
		Assert.Equal(requests, hits);
		return reply;
	}
}
