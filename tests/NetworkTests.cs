using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The network race: a host and a client in this process over loopback, and peers that go wrong.
/// </summary>
public class NetworkTests
{
	private static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Closes the window and the link of the race it shows, so that no later test meets them.
	/// </summary>
	private static void Close(MainWindow window)
	{
		if (window.Screen != null)
		{
			((NetworkLink)typeof(GameScreenBase).GetField("link", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.Screen)).Close();
		}
		window.Close();
	}

	private static MainWindow NewWindow()
	{
		AppState.MaxPacketLength = 50005;
		MainWindow window = new MainWindow();
		window.Show();
		return window;
	}

	/// <summary>
	/// Two windows on a free port choose Network: the first hosts, the second joins; both are
	/// closed after the race.
	/// </summary>
	private static void HostAndClient(Action<MainWindow, BattleControl, MainWindow, BattleControl> race)
	{
		AppState.Port = FreePort();
		MainWindow hostWindow = NewWindow();
		MainWindow clientWindow = NewWindow();
		try
		{
			race(hostWindow, hostWindow.StartNetworkRace(), clientWindow, clientWindow.StartNetworkRace());
		}
		finally
		{
			Close(hostWindow);
			Close(clientWindow);
		}
	}

	[Fact]
	public void AClientJoinsDrivesItsCarOnTheHostAndFollowsTheHostToTheFinish()
	{
		HostAndClient((hostWindow, host, clientWindow, client) =>
		{
			Route remote = host.Battlefield.FindVehicleById(2);
			Assert.Equal(2, host.Battlefield.VehicleCount());
			Assert.Same(client.Battlefield.FindVehicleById(2), client.Battlefield.CurrentVehicle());
			Assert.Equal(1, remote.ClientId());
			// The countdown waits for both.
			host.OnKeyDown(Keys.Enter);
			TestSupport.Run(() => false, 1, host, client);
			int clock = AppSettings.Clock.Now();
			Thread.Sleep(100);
			Assert.Equal(clock, AppSettings.Clock.Now());
			client.OnKeyDown(Keys.Enter);
			TestSupport.Run(() => AppSettings.Clock.Now() > clock, 30, host, client);
			Assert.NotEqual(clock, AppSettings.Clock.Now());
			// The client's key uses the item in its car's slot on the host, and the host's state
			// comes back to the client.
			remote.ItemSlots[1].Kind = ItemKind.Shield;
			remote.ItemSlots[1].Count = 1;
			client.OnKeyDown(Keys.X);
			Route mirror = client.Battlefield.FindVehicleById(2);
			TestSupport.Run(() => remote.ItemSlots[1].Kind == ItemKind.None, 10, host, client);
			Assert.Equal(ItemKind.None, remote.ItemSlots[1].Kind);
			Assert.True(remote.State.HasEffect(CodeValues.Shield), "host's car");
			TestSupport.Run(() => mirror.State.HasEffect(CodeValues.Shield), 10, host, client);
			Assert.True(mirror.State.HasEffect(CodeValues.Shield), "client's car");
			Assert.True(mirror.IsPlayer() && !client.Battlefield.FindVehicleById(1).IsPlayer());
			// Hazards follow the host's.
			Assert.Equal(host.Effects.Count(), client.Effects.Count());
			// To the finish: the computer drives the client's car on the host, the host's car waits.
			// With fewer than two cars running, the host ends the race.
			remote.ControlMode = 0;
			// Fuel and durability to spare, so the computer cannot wreck it on the way.
			remote.State.Fuel = 1000000;
			remote.State.Durability = 1000000;
			host.Battlefield.FindVehicleById(1).Delay(1000000);
			TestSupport.Run(() => client.Battlefield.GetFinishedVehicles().Count > 0, 300, host, client);
			Assert.Same(mirror, client.Battlefield.GetFinishedVehicles()[0]);
			Assert.Same(remote, host.Battlefield.GetFinishedVehicles()[0]);
			// The host ends the race and unlocks the client's results: until then Enter does nothing.
			string header = string.Empty;
			TestSupport.Run(() =>
			{
				AppSettings.Speech.PendingText = string.Empty;
				client.OnKeyDown(Keys.Enter);
				header = AppSettings.Speech.PendingText;
				return header.Length > 0;
			}, 60, host, client);
			Assert.True(header.Contains("won") || header.Contains("place"), header);
			foreach (Route car in host.Battlefield.VehicleList())
			{
				Location at = client.Battlefield.FindVehicleById(car.GetId()).State.Position;
				Assert.True(at.Segment == car.State.Position.Segment && at.Along == car.State.Position.Along, "car " + car.GetId());
			}
			Assert.True(mirror.IsFinished() && mirror.GetPlace() == 1, "finished first on the client");
		});
	}

	[Fact]
	public void AClientsTargetsTakeTheHostsStateKeepTheirOwnHumHandlesAndStopTheirHumsWhenGone()
	{
		EffectBoard hostEffects = new EffectBoard();
		hostEffects.Place(ItemKind.Trap, 1, 2, 3, 1);
		hostEffects.TargetAt(0).SoundHandle = 5;
		EffectBoard clientEffects = new EffectBoard();
		PacketCodec codec = new PacketCodec();
		codec.DecodeEffects(clientEffects, codec.EncodeEffects(hostEffects));
		Target mirror = clientEffects.TargetAt(0);
		mirror.SoundHandle = 9;
		codec.DecodeTargets(new TrafficSimulation(), codec.EncodeTargets(hostEffects), clientEffects);
		Assert.Equal(3, mirror.Position.Along);
		Assert.Equal(9, mirror.SoundHandle);
		// The host takes the target away: the client's hum of it stops.
		mirror.SoundHandle = AppSettings.SoundPlayer.Load("hum", true);
		AppSettings.SoundPlayer.Play(mirror.SoundHandle);
		hostEffects.Remove(hostEffects.TargetAt(0));
		codec.DecodeEffects(clientEffects, codec.EncodeEffects(hostEffects));
		object hum = ((IDictionary)typeof(SoundMixer).GetField("sounds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppSettings.SoundPlayer))[mirror.SoundHandle];
		Assert.Equal(0, hum.GetType().GetField("Device").GetValue(hum));
	}

	[Fact]
	public void TheHostLeavingFromItsStatusMenuEndsBothRoundsAndBringsBothMenusBack()
	{
		HostAndClient((hostWindow, host, clientWindow, client) =>
		{
			host.OnKeyDown(Keys.Enter);
			client.OnKeyDown(Keys.Enter);
			int clock = AppSettings.Clock.Now();
			TestSupport.Run(() => AppSettings.Clock.Now() > clock, 30, host, client);
			// The status menu, its last group (the options), its first entry: leave the race.
			foreach (Keys key in new[] { Keys.Enter, Keys.End, Keys.Right, Keys.Enter })
			{
				host.OnKeyDown(key);
				TestSupport.Run(() => false, 1, host, client);
			}
			Assert.Null(hostWindow.Screen);
			Assert.True(hostWindow.Menu.Visible, "menu");
			// The client is told its host is gone: its round ends too.
			TestSupport.Run(() => clientWindow.Screen == null, 10, client);
			Assert.Null(clientWindow.Screen);
			Assert.True(clientWindow.Menu.Visible, "client's menu");
		});
	}

	[Fact]
	public void AClientThatDropsOrSendsAShortPacketIsLetGoAndTheRaceGoesOn()
	{
		AppState.Port = FreePort();
		MainWindow hostWindow = NewWindow();
		try
		{
			BattleControl host = hostWindow.StartNetworkRace();
			Route remote = host.Battlefield.FindVehicleById(2);
			host.OnKeyDown(Keys.Enter);
			// A client joins, sends a key frame cut short and drops: its car goes to the computer,
			// and the countdown no longer waits for it.
			TcpClient peer = new TcpClient("127.0.0.1", AppState.Port);
			byte[] hello = new byte[16];
			Assert.Equal(16, peer.GetStream().Read(hello, 0, 16));
			Assert.Equal(1, BitConverter.ToInt32(hello, 12));
			byte[] cut = new byte[] { 12, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 37 };
			peer.GetStream().Write(cut, 0, cut.Length);
			peer.Close();
			int clock = AppSettings.Clock.Now();
			TestSupport.Run(() => AppSettings.Clock.Now() > clock, 30, host);
			Assert.Equal(0, remote.ControlMode);
			Assert.Equal(-1, remote.ClientId());
			// Durability to spare, so that neither car wrecks at a corner and ends the race early.
			remote.State.Durability = 1000000;
			host.Battlefield.CurrentVehicle().State.Durability = 1000000;
			// A frame shorter than its head drops the next client too; the host runs on.
			peer = new TcpClient("127.0.0.1", AppState.Port);
			peer.GetStream().Write(new byte[] { 3, 0, 0, 0, 1, 2, 3 }, 0, 7);
			peer.GetStream().ReadTimeout = 5000;
			Assert.Equal(16, peer.GetStream().Read(hello, 0, 16));
			Assert.Equal(0, peer.GetStream().Read(hello, 0, 16));
			peer.Close();
			int column = host.Battlefield.CurrentVehicle().State.Position.Segment;
			TestSupport.Run(() => host.Battlefield.CurrentVehicle().State.Position.Segment != column, 10, host);
			Assert.NotEqual(column, host.Battlefield.CurrentVehicle().State.Position.Segment);
		}
		finally
		{
			Close(hostWindow);
		}
	}
}
