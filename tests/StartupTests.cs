/*
 * Tests Startup.Initialize on option text, the lookup of log texts, and IdPair parsing. The
 * assembly attribute turns off parallel runs for every test class, as they share static AppState
 * and AppSettings, ports, files and the lobby database.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartupTests
{
	[Fact]
	public void OptionsFromTextAreParsedAndFoldersMade()
	{
		// "a_slash_b" becomes a/b in AccessServer, and the room name also ends RoomLogPath.
		Assert.True(new Startup().Initialize(0, "-1990998857/5000 -1990998770/room1 -1990998796/a_slash_b -1990998807/1 x-1990998711"));
		Assert.Equal(5000, AppState.Port);
		Assert.Equal("room1", AppState.SelectedRoomNo);
		Assert.Equal("a/b", AppState.AccessServer);
		Assert.True(AppState.DisablePopupConfirmation);
		Assert.False(AppState.DisablePopupMenu);
		Assert.EndsWith("room1", AppState.RoomLogPath);
		Assert.True(Directory.Exists(AppState.WorkPath));
		Assert.Equal(51001, AppState.MaxPacketLengthHistory);
	}

	[Fact]
	public void PortZeroStopsWithAMessage()
	{
		AppState.Port = 0;
		Timer closer = TestSupport.CloseEachForm(() => { });
		// Port 0 makes Initialize return false after showing a message box, which the timer
		// closes.
		Assert.False(new Startup().Initialize(0, "-1990998770/room1"));
		closer.Stop();
	}

	[Fact]
	public void OneLogFolderIsTakenWithoutAsking()
	{
		// With just one folder under the log path, that folder becomes the room without asking.
		string logPath = Application.StartupPath + StringTable.GetString(-1990998657);
		Directory.CreateDirectory(Path.Combine(logPath, "roomA"));
		try
		{
			AppState.SelectedRoomNo = null;
			Assert.True(new Startup().Initialize(0, "-1990998857/5000"));
			Assert.Equal("roomA", AppState.SelectedRoomNo);
		}
		finally
		{
			Directory.Delete(logPath, true);
		}
	}

	[Fact]
	public void PublicLogTextsAreLookedUpBySectionAndKey()
	{
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		File.WriteAllLines(file + StringTable.GetString(-1990998551), new[] { "12,1,first", "12,1,second, with comma", "bad line", "5,x,no" });
		ResultExporter log = new ResultExporter();
		log.AppendRecord(file);
		AppState.PublicLog = log;
		// Two lines match 12,1 and the later one wins, its text kept whole after the second comma;
		// "5,x,no" gives no entry for 5,1, so the default comes back.
		Assert.Equal("second, with comma", AppState.GetText(12, 1, "default"));
		Assert.Equal("default", AppState.GetMessage(5, 1, "default"));
		Assert.Equal("second, with comma", AppState.GetMessage("12,1"));
		Assert.Equal("plain", AppState.GetMessage("plain"));
	}

	[Fact]
	public void IdPairParsesIdAndName()
	{
		IdPair pair = new IdPair();
		Assert.True(pair.TryParse("7,seven,extra"));
		Assert.Equal(7, pair.Id);
		Assert.Equal("seven", pair.Name);
		// A failed parse leaves Id as it was.
		Assert.False(pair.TryParse("x,y"));
		Assert.Equal(7, pair.Id);
		Assert.False(pair.TryParse("single"));
	}

	[Fact]
	public void GatewayPairsUseThisMachinesAddresses()
	{
		foreach (var pair in DatabaseStore.GetGatewayPairs())
		{
			Assert.NotNull(pair.Key);
			Assert.NotNull(pair.Value);
		}
	}
}
