using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The link to the other players of a network race: TCP on this machine only. The game host
/// listens on 127.0.0.1 at the port option (AppState.Port, which every instance is started with);
/// the access-server option stays the ranking server's host:port, and LocalIPAddress is not used,
/// so nothing leaves this machine. The first instance to open the link on the port hosts (id 0);
/// each one that opens it after joins, and the host gives it the next id (1, 2, ...), which is its
/// seat in the race.
/// A frame is its length, channel and code as little-endian ints, then its data; the length counts
/// what follows it. A frame shorter than its head or longer than AppState.MaxPacketLength, or one
/// cut off, drops the peer that sent it.
/// What arrives goes to the screen on its UI thread. Channel 0 is the link's own: a client joined
/// or left, a forwarded key, a peer ready for a command, and the command going ahead.
/// </summary>
public sealed class NetworkLink
{
	public const int Own = 0;
	public const int Joined = 0;
	public const int Key = 1;
	public const int Ready = 2;
	public const int Go = 3;
	public const int Left = 4;

	public bool IsHost;

	/// <summary>
	/// How many clients have joined the host, those since gone included.
	/// </summary>
	public int JoinedCount;

	private GameScreenBase screen;
	private TcpListener listener;
	private NetworkStream host;
	private Dictionary<int, NetworkStream> clients = new Dictionary<int, NetworkStream>();
	private bool closed;

	public NetworkLink(GameScreenBase screen)
	{
		this.screen = screen;
	}

	public bool IsOnline()
	{
		return !closed && (listener != null || host != null);
	}

	/// <summary>
	/// Joins the instance that already listens on the port, or hosts there when none answers; the
	/// id. The port is reused, so it can be listened on again while the last race's connections
	/// linger in TIME_WAIT; under Mono a reused port can be listened on twice, so it is tried first.
	/// </summary>
	public int Open(int port)
	{
		TcpClient client = new TcpClient();
		client.NoDelay = true;
		try
		{
			client.Connect(IPAddress.Loopback, port);
		}
		catch (SocketException)
		{
			client = null;
		}
		if (client == null)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			IsHost = true;
			Start(Accept);
			return 0;
		}
		host = client.GetStream();
		int channel, code;
		byte[] data = ReadFrame(host, out channel, out code);
		Start(delegate { Read(0, host); });
		return BitConverter.ToInt32(data, 0);
	}

	public void Close()
	{
		closed = true;
		if (listener != null)
		{
			listener.Stop();
		}
		if (host != null)
		{
			host.Close();
		}
		lock (clients)
		{
			foreach (NetworkStream stream in clients.Values)
			{
				stream.Close();
			}
			clients.Clear();
		}
	}

	/// <summary>
	/// The ids of the clients joined now.
	/// </summary>
	public List<int> Clients()
	{
		lock (clients)
		{
			return new List<int>(clients.Keys);
		}
	}

	/// <summary>
	/// A client's frame goes to the host; the host's to the client named, or to all with -1. A
	/// peer that cannot be written to is dropped.
	/// </summary>
	public void Send(int channel, int code, byte[] data, int clientId)
	{
		if (!IsHost)
		{
			Write(0, host, channel, code, data);
			return;
		}
		foreach (int id in Clients())
		{
			if (clientId == -1 || clientId == id)
			{
				NetworkStream stream;
				lock (clients)
				{
					clients.TryGetValue(id, out stream);
				}
				Write(id, stream, channel, code, data);
			}
		}
	}

	private static void Start(ThreadStart run)
	{
		Thread thread = new Thread(run);
		thread.IsBackground = true;
		thread.Start();
	}

	private void Accept()
	{
		int next = 1;
		while (!closed)
		{
			TcpClient client;
			try
			{
				client = listener.AcceptTcpClient();
			}
			catch (SocketException)
			{
				return;
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			client.NoDelay = true;
			int id = next++;
			NetworkStream stream = client.GetStream();
			lock (clients)
			{
				clients[id] = stream;
			}
			Write(id, stream, Own, Joined, BitConverter.GetBytes(id));
			JoinedCount++;
			Deliver(id, Own, Joined, null);
			Start(delegate { Read(id, stream); });
		}
	}

	private void Read(int id, NetworkStream stream)
	{
		try
		{
			while (true)
			{
				int channel, code;
				byte[] data = ReadFrame(stream, out channel, out code);
				Deliver(id, channel, code, data);
			}
		}
		catch (IOException)
		{
		}
		catch (ObjectDisposedException)
		{
		}
		Drop(id, stream);
	}

	private static byte[] ReadFrame(NetworkStream stream, out int channel, out int code)
	{
		int length = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
		if (length < 8 || length > AppState.MaxPacketLength)
		{
			throw new IOException();
		}
		byte[] frame = ReadBytes(stream, length);
		channel = BitConverter.ToInt32(frame, 0);
		code = BitConverter.ToInt32(frame, 4);
		byte[] data = new byte[length - 8];
		Buffer.BlockCopy(frame, 8, data, 0, data.Length);
		return data;
	}

	private static byte[] ReadBytes(NetworkStream stream, int count)
	{
		byte[] bytes = new byte[count];
		for (int offset = 0; offset < count;)
		{
			int read = stream.Read(bytes, offset, count - offset);
			if (read == 0)
			{
				throw new IOException();
			}
			offset += read;
		}
		return bytes;
	}

	private void Write(int id, NetworkStream stream, int channel, int code, byte[] data)
	{
		if (stream == null || closed)
		{
			return;
		}
		byte[] frame = new byte[12 + data.Length];
		Buffer.BlockCopy(BitConverter.GetBytes(8 + data.Length), 0, frame, 0, 4);
		Buffer.BlockCopy(BitConverter.GetBytes(channel), 0, frame, 4, 4);
		Buffer.BlockCopy(BitConverter.GetBytes(code), 0, frame, 8, 4);
		Buffer.BlockCopy(data, 0, frame, 12, data.Length);
		try
		{
			lock (stream)
			{
				stream.Write(frame, 0, frame.Length);
			}
		}
		catch (IOException)
		{
			Drop(id, stream);
		}
		catch (ObjectDisposedException)
		{
			Drop(id, stream);
		}
	}

	/// <summary>
	/// A client gone from the host is told to the screen once; a client whose host is gone tells
	/// its screen so and goes offline.
	/// </summary>
	private void Drop(int id, NetworkStream stream)
	{
		stream.Close();
		if (!IsHost)
		{
			Deliver(id, Own, Left, null);
			closed = true;
			return;
		}
		lock (clients)
		{
			if (!clients.Remove(id))
			{
				return;
			}
		}
		Deliver(id, Own, Left, null);
	}

	private void Deliver(int id, int channel, int code, byte[] data)
	{
		if (closed)
		{
			return;
		}
		screen.BeginInvoke(new MethodInvoker(delegate { screen.Receive(id, channel, code, data); }));
	}
}
