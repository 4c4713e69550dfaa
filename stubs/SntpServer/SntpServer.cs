// Stand-in for the time server the game asks (setting servertime_plugin_sntp_url): a small SNTP
// (RFC 4330) responder on loopback that answers from this machine's clock, moved on by Offset (a
// test's stand-in for time passing on the server between two runs).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class SntpServer : IDisposable
{
	private static readonly DateTime kNtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private UdpClient mSocket;
	private Thread mThread;

	/// <summary>
	/// Binds 127.0.0.1 on the port; port 0 takes any free port, which Port then gives. The port is
	/// shared with other servers of this kind on the machine (several runs at once): whichever
	/// gets a request answers it from the same clock.
	/// </summary>
	public SntpServer(int port)
	{
		mSocket = new UdpClient(AddressFamily.InterNetwork);
		mSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		mSocket.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
	}

	/// <summary>
	/// Added to this machine's clock in the answers.
	/// </summary>
	public TimeSpan Offset { get; set; }

	public int Port
	{
		get { return ((IPEndPoint)mSocket.Client.LocalEndPoint).Port; }
	}

	public void Start()
	{
		mThread = new Thread(Run);
		mThread.IsBackground = true;
		mThread.Name = "SNTP server";
		mThread.Start();
	}

	public void Stop()
	{
		mSocket.Close();
	}

	public void Dispose()
	{
		Stop();
	}

	private void Run()
	{
		while (true)
		{
			IPEndPoint client = null;
			byte[] request;
			try
			{
				request = mSocket.Receive(ref client);
			}
			catch (SocketException)
			{
				continue;
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (NullReferenceException)
			{
				// Stop closed the socket between two receives.
				return;
			}
			DateTime received = DateTime.UtcNow + Offset;
			// Only client requests (mode 3) of full length are answered.
			if (request.Length < 48 || (request[0] & 0x07) != 3)
			{
				continue;
			}
			byte[] reply = new byte[48];
			// LI 0, the client's version, mode 4 (server); stratum 1, reference "LOCL".
			reply[0] = (byte)((request[0] & 0x38) | 0x04);
			reply[1] = 1;
			reply[2] = request[2];
			reply[3] = 0xEC;
			reply[12] = (byte)'L';
			reply[13] = (byte)'O';
			reply[14] = (byte)'C';
			reply[15] = (byte)'L';
			WriteTimestamp(reply, 16, received);
			// The originate timestamp is the client's transmit timestamp, copied as is.
			Array.Copy(request, 40, reply, 24, 8);
			WriteTimestamp(reply, 32, received);
			WriteTimestamp(reply, 40, DateTime.UtcNow + Offset);
			try
			{
				mSocket.Send(reply, reply.Length, client);
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
				return;
			}
		}
	}

	private static void WriteTimestamp(byte[] data, int offset, DateTime time)
	{
		long ticks = (time - kNtpEpoch).Ticks;
		ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
		ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
		ulong raw = (seconds << 32) | fraction;
		for (int i = 7; i >= 0; i--)
		{
			data[offset + i] = (byte)raw;
			raw >>= 8;
		}
	}
}
