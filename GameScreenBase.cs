using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// A screen of the program, hosted one at a time by the main window: the lifecycle calls, the
/// game loop's hooks, the timed event queue, the sound calls, and the network calls, which answer
/// as a local game.
/// </summary>
public class GameScreenBase : UserControl
{
	/// <summary>
	/// The kind of a timed screen event. Nested so that it hides Control.Layout in the screens.
	/// </summary>
	public enum Layout
	{
		None,
		Picture,
		ClearScreen,
		Speak,
		Say,
		SayOther,
		Narrate,
		Timer,
		Music,
		Sound,
		SoundAtVolume,
		PlaySound,
		Draw,
		Menu,
		Command
	}

	/// <summary>
	/// How the race runs: turn by turn, in real time, or in real time with the engine and texts
	/// silenced.
	/// </summary>
	public enum PlayMode
	{
		TurnBased,
		Realtime,
		Silent
	}

	public PlayMode Mode;
	public int Volume;
	public bool Loaded;
	public bool Locked;
	public bool Skipping;
	public int TutorialStage;
	public bool TutorialLocked;
	public int[] Selection = new int[2];

	/// <summary>
	/// Raised by EndRound with the result: 1 won, 0 neither, -1 lost.
	/// </summary>
	public event Action<int> RoundEnded;

	private sealed class ScheduledEvent
	{
		public Layout Kind;
		public int Value1, Value2, Value3, Extra1, Extra2;
		public List<Card> Lines;
		public object Payload;
		public int Due;
		public bool Skip;
	}

	private List<ScheduledEvent> events = new List<ScheduledEvent>();
	private bool paused;

	public virtual void OnInitialize()
	{
	}

	public virtual void OnActivate()
	{
	}

	public virtual void OnDeactivate()
	{
	}

	public virtual void OnClose()
	{
	}

	public virtual void ProcessEvents()
	{
	}

	public virtual void OnTick()
	{
	}

	public virtual void OnResized()
	{
	}

	public virtual void OnKeyDown(Keys key)
	{
	}

	public virtual void OnScheduled(Layout kind, int value1, int value2, int value3, int extra1, int extra2, object payload, int delay)
	{
	}

	protected override void OnLoad(EventArgs e)
	{
		Loaded = true;
		base.OnLoad(e);
	}

	/// <summary>
	/// Empties the queue, unpauses, and stops the race clock so the round's starts from 0; a screen
	/// calls it before each round.
	/// </summary>
	protected void InitBase()
	{
		events = new List<ScheduledEvent>();
		paused = false;
		AppSettings.Clock.Stop();
	}

	/// <summary>
	/// True while the game loop skips the screen's ticks.
	/// </summary>
	public bool IsPaused()
	{
		return paused;
	}

	protected void SetPaused(bool pause)
	{
		paused = pause;
	}

	protected bool IsBusy()
	{
		return paused;
	}

	/// <summary>
	/// The round's end closes the screen's network link: the screen is in no network game after.
	/// </summary>
	protected void EndRound(int result)
	{
		if (link != null)
		{
			link.Close();
			link = null;
		}
		if (RoundEnded != null)
		{
			RoundEnded(result);
		}
	}

	/// <summary>
	/// Writes to the program's log file: section as the line's section, flag as its key.
	/// </summary>
	protected void Log(string text, int section, bool flag)
	{
		AppState.AppendText(section, flag ? 1 : 0, text);
	}

	// The timed event queue: each event falls due delay ms after it is posted; events due at the
	// same time come out in the order they were posted. Post and Queue are the same queue.

	private void Add(Layout kind, int value1, int value2, int value3, int extra1, int extra2, List<Card> lines, object payload, int delay)
	{
		ScheduledEvent scheduled = new ScheduledEvent();
		scheduled.Kind = kind;
		scheduled.Value1 = value1;
		scheduled.Value2 = value2;
		scheduled.Value3 = value3;
		scheduled.Extra1 = extra1;
		scheduled.Extra2 = extra2;
		scheduled.Lines = lines;
		scheduled.Payload = payload;
		scheduled.Due = Environment.TickCount + delay;
		int index = events.Count;
		while (index > 0 && events[index - 1].Due - scheduled.Due > 0)
		{
			index--;
		}
		events.Insert(index, scheduled);
		OnScheduled(kind, value1, value2, value3, extra1, extra2, payload, delay);
	}

	protected void Post(Layout kind, int value1, int delay)
	{
		Add(kind, value1, 0, 0, 0, 0, null, null, delay);
	}

	protected void Post(Layout kind, SoundEffect effect, int delay)
	{
		Add(kind, (int)effect, 0, 0, 0, 0, null, null, delay);
	}

	protected void Post(Layout kind, MusicTrack track, int delay)
	{
		Add(kind, (int)track, 0, 0, 0, 0, null, null, delay);
	}

	protected void Post(Layout kind, Picture picture, int delay)
	{
		Add(kind, (int)picture, 0, 0, 0, 0, null, null, delay);
	}

	protected void Post(Layout kind, int value1, int value2, int delay)
	{
		Add(kind, value1, value2, 0, 0, 0, null, null, delay);
	}

	protected void Post(Layout kind, int value1, int value2, int value3, int delay)
	{
		Add(kind, value1, value2, value3, 0, 0, null, null, delay);
	}

	protected void Post(Layout kind, int value1, object payload, int delay)
	{
		Add(kind, value1, 0, 0, 0, 0, null, payload, delay);
	}

	protected void Queue(Layout kind, List<Card> lines, int delay)
	{
		Add(kind, 0, 0, 0, 0, 0, lines, null, delay);
	}

	protected void Queue(Layout kind, SoundEffect effect, int delay)
	{
		Add(kind, (int)effect, 0, 0, 0, 0, null, null, delay);
	}

	protected void Queue(Layout kind, SoundEffect effect, int value2, int delay)
	{
		Add(kind, (int)effect, value2, 0, 0, 0, null, null, delay);
	}

	protected void Queue(Layout kind, MusicTrack track, int delay)
	{
		Add(kind, (int)track, 0, 0, 0, 0, null, null, delay);
	}

	protected void Queue(Layout kind, Picture picture, int delay)
	{
		Add(kind, (int)picture, 0, 0, 0, 0, null, null, delay);
	}

	protected void Queue(Layout kind, int value1, int value2, int delay)
	{
		Add(kind, value1, value2, 0, 0, 0, null, null, delay);
	}

	protected void Queue(Layout kind, int value1, int value2, int value3, int delay)
	{
		Add(kind, value1, value2, value3, 0, 0, null, null, delay);
	}

	protected void Queue(Layout kind, int value1, int value2, int value3, int extra1, int delay)
	{
		Add(kind, value1, value2, value3, extra1, 0, null, null, delay);
	}

	/// <summary>
	/// Takes the first event that has fallen due; false when none has.
	/// </summary>
	protected bool NextEvent(ref Layout kind, ref int value1, ref int value2, ref int value3, ref int extra1, ref int extra2, ref List<Card> lines, ref object payload, ref bool skip)
	{
		if (events.Count == 0 || events[0].Due - Environment.TickCount > 0)
		{
			return false;
		}
		ScheduledEvent scheduled = events[0];
		events.RemoveAt(0);
		kind = scheduled.Kind;
		value1 = scheduled.Value1;
		value2 = scheduled.Value2;
		value3 = scheduled.Value3;
		extra1 = scheduled.Extra1;
		extra2 = scheduled.Extra2;
		lines = scheduled.Lines;
		payload = scheduled.Payload;
		skip = scheduled.Skip;
		return true;
	}

	/// <summary>
	/// Every waiting event falls due at once, marked skipped: commands, menus and drawing still
	/// run, sounds, speech and pictures are dropped.
	/// </summary>
	protected void CancelPending()
	{
		int now = Environment.TickCount;
		foreach (ScheduledEvent scheduled in events)
		{
			scheduled.Due = now;
			scheduled.Skip = true;
		}
	}

	/// <summary>
	/// A copy of a drawing message, so a later change of the car or target does not reach it.
	/// </summary>
	protected object CloneMessage(object payload)
	{
		StateMessage message = (StateMessage)payload;
		StateMessage copy = new StateMessage();
		copy.Tick = message.Tick;
		if (message.Status != null)
		{
			copy.Status = new Status();
			copy.Status.CopyFrom(message.Status);
		}
		if (message.Target != null)
		{
			copy.Target = new Target();
			copy.Target.CopyFrom(message.Target);
		}
		return copy;
	}

	// Sound: the screen's sounds go to the program's sound player, which pans them.

	protected bool HasDirectionalSound()
	{
		return true;
	}

	/// <summary>
	/// A looped sound, started unless paused; its handle.
	/// </summary>
	protected int PlaySoundFile(string key, bool paused)
	{
		int sound = AppSettings.SoundPlayer.Load(key, true);
		if (!paused)
		{
			AppSettings.SoundPlayer.Play(sound);
		}
		return sound;
	}

	/// <summary>
	/// A sound played once, panned left (-1), centre (0) or right (1); its handle.
	/// </summary>
	protected int PlaySoundFile(string key, int pan)
	{
		int sound = AppSettings.SoundPlayer.Load(key, false);
		AppSettings.SoundPlayer.SetPan(sound, pan);
		AppSettings.SoundPlayer.Play(sound);
		return sound;
	}

	// Network: with no link the screen plays a local game. Connect opens the link (NetworkLink):
	// the host runs the race, and each client's screen draws what the host sends.

	private NetworkLink link;

	/// <summary>
	/// The host's barriers: for each command, the ids (the host is 0) that are ready for it.
	/// </summary>
	private Dictionary<int, List<int>> ready = new Dictionary<int, List<int>>();

	/// <summary>
	/// Hosts a network game on the port, or joins the one hosted there; this instance's id, which
	/// is its seat in the race.
	/// </summary>
	public int Connect(int port)
	{
		link = new NetworkLink(this);
		AppSettings.Network = link;
		return link.Open(port);
	}

	protected bool IsHost()
	{
		return link != null && link.IsHost;
	}

	protected bool IsClient()
	{
		return link != null && !link.IsHost;
	}

	protected bool IsNetworkGame()
	{
		return link != null;
	}
	protected void Send(int channel, int code, byte value)
	{
		Send(channel, code, new byte[] { value }, -1);
	}

	protected void Send(int channel, int code, byte value, int clientId)
	{
		Send(channel, code, new byte[] { value }, clientId);
	}

	protected void Send(int channel, int code, byte[] data)
	{
		Send(channel, code, data, -1);
	}

	protected void Send(int channel, int code, List<Card> lines, int clientId)
	{
		Send(channel, code, EncodeLines(lines), clientId);
	}

	/// <summary>
	/// To one client, or to all with clientId -1; a client's goes to the host. A local game has no
	/// one to send to.
	/// </summary>
	protected void Send(int channel, int code, byte[] data, int clientId)
	{
		if (link != null)
		{
			link.Send(channel, code, data, clientId);
		}
	}

	/// <summary>
	/// A client's key goes to the host, which gets it as OnRemoteKey.
	/// </summary>
	protected void ForwardKey(Keys key)
	{
		Send(NetworkLink.Own, NetworkLink.Key, BitConverter.GetBytes((int)key), -1);
	}

	/// <summary>
	/// True when the command may go ahead now, as in a local game. In a network game the host
	/// and every client joined must be ready for it: then OnCommand(command) fires on each.
	/// </summary>
	protected bool WaitFor(int command)
	{
		if (link == null)
		{
			return true;
		}
		if (IsHost())
		{
			SetReady(0, command);
		}
		else
		{
			Send(NetworkLink.Own, NetworkLink.Ready, BitConverter.GetBytes(command), -1);
		}
		return false;
	}

	private void SetReady(int id, int command)
	{
		if (!ready.ContainsKey(command))
		{
			ready[command] = new List<int>();
		}
		ready[command].Add(id);
		CheckReady(command);
	}

	/// <summary>
	/// Once a client has joined, a command goes ahead when the host and those still joined are
	/// ready; after the call that waited for it.
	/// </summary>
	private void CheckReady(int command)
	{
		List<int> ids = ready[command];
		if (!ids.Contains(0) || link.JoinedCount == 0)
		{
			return;
		}
		foreach (int id in link.Clients())
		{
			if (!ids.Contains(id))
			{
				return;
			}
		}
		ready.Remove(command);
		Send(NetworkLink.Own, NetworkLink.Go, BitConverter.GetBytes(command), -1);
		BeginInvoke(new MethodInvoker(delegate { OnCommand(command); }));
	}

	/// <summary>
	/// What the link brings, on the UI thread: its own channel here, the others to OnDataReceived.
	/// A client that left has its seat handed to the computer and is waited for no more; a client
	/// whose host left ends its round.
	/// </summary>
	internal void Receive(int clientId, int channel, int code, byte[] data)
	{
		if (channel != NetworkLink.Own)
		{
			OnDataReceived(clientId, channel, code, data);
		}
		else if (code == NetworkLink.Joined)
		{
			OnConnected(clientId);
		}
		else if (code == NetworkLink.Key)
		{
			OnRemoteKey(clientId, 0, (Keys)BitConverter.ToInt32(data, 0), 0, 0, 0);
		}
		else if (code == NetworkLink.Ready)
		{
			SetReady(clientId, BitConverter.ToInt32(data, 0));
		}
		else if (code == NetworkLink.Go)
		{
			OnCommand(BitConverter.ToInt32(data, 0));
		}
		else if (code == NetworkLink.Left && IsClient())
		{
			EndRound(0);
		}
		else if (code == NetworkLink.Left)
		{
			ReleaseSeat(clientId);
			foreach (int command in new List<int>(ready.Keys))
			{
				CheckReady(command);
			}
		}
	}

	public virtual void ReleaseSeat(int seat)
	{
	}

	public virtual void OnRemoteKey(int clientId, int value, Keys key, int x, int y, int extra)
	{
	}

	public virtual void OnCommand(int command)
	{
	}

	public virtual void OnConnected(int clientId)
	{
	}

	public virtual void OnDataReceived(int clientId, int channel, int code, byte[] data)
	{
	}

	/// <summary>
	/// Cards as bytes: their count, then each card's text and its six ids.
	/// </summary>
	private static byte[] EncodeLines(List<Card> lines)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
		writer.Write(lines.Count);
		foreach (Card card in lines)
		{
			writer.Write(card.Text);
			writer.Write(card.Value6);
			writer.Write(card.Value5);
			writer.Write(card.Value4);
			writer.Write(card.Value3);
			writer.Write(card.Value2);
			writer.Write(card.Value);
		}
		writer.Flush();
		return stream.ToArray();
	}

	protected List<Card> DecodeLines(byte[] data)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
		List<Card> lines = new List<Card>();
		for (int count = reader.ReadInt32(); count > 0; count--)
		{
			Card card = new Card();
			card.Text = reader.ReadString();
			card.Value6 = reader.ReadInt32();
			card.Value5 = reader.ReadInt32();
			card.Value4 = reader.ReadInt32();
			card.Value3 = reader.ReadInt32();
			card.Value2 = reader.ReadInt32();
			card.Value = reader.ReadInt32();
			lines.Add(card);
		}
		return lines;
	}
}
