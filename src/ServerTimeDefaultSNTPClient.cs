using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// SNTP (RFC 4330) client of the server named "host" or "host:port" (port 123 by default). It
/// asks in the background from construction until a server answers, retrying every few seconds,
/// then again every hour. Until the first answer the time is DateTime.MinValue; after it, the
/// server's time as of the answer plus the time elapsed since, measured locally.
/// </summary>
public class ServerTimeDefaultSNTPClient
{
	private const int kDefaultPort = 123;
	private const int kTimeoutMs = 3000;
	private const int kRetryMs = 5000;
	private const int kRefreshMs = 60 * 60 * 1000;
	private static readonly DateTime kNtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private string mHost;
	private int mPort;
	private object mLock = new object();
	private bool mHasTime;
	private DateTime mServerTimeAtAnswer;
	private Stopwatch mSinceAnswer = new Stopwatch();
	private volatile bool mStopped;
	private Thread mThread;

	public ServerTimeDefaultSNTPClient(string url)
	{
		mHost = url;
		mPort = kDefaultPort;
		int colon = url.LastIndexOf(':');
		if (colon > 0 && int.TryParse(url.Substring(colon + 1), out mPort))
		{
			mHost = url.Substring(0, colon);
		}
		else
		{
			mPort = kDefaultPort;
		}
		mThread = new Thread(Run);
		mThread.IsBackground = true;
		mThread.Name = "SNTP client";
		mThread.Start();
	}

	public DateTime GetCurrentUTCTime()
	{
		lock (mLock)
		{
			if (!mHasTime)
			{
				return DateTime.MinValue;
			}
			return mServerTimeAtAnswer + mSinceAnswer.Elapsed;
		}
	}

	public void Stop()
	{
		mStopped = true;
	}

	private void Run()
	{
		while (!mStopped)
		{
			bool answered = false;
			try
			{
				answered = Query();
			}
			catch (Exception e)
			{
				DebugLog.Print(DebugLog.Type.Network, string.Format("SNTP query to {0}:{1} failed: {2}", mHost, mPort, e.Message));
			}
			Thread.Sleep(answered ? kRefreshMs : kRetryMs);
		}
	}

	private bool Query()
	{
		using (UdpClient udp = new UdpClient(AddressFamily.InterNetwork))
		{
			udp.Client.ReceiveTimeout = kTimeoutMs;
			udp.Connect(mHost, mPort);
			byte[] request = new byte[48];
			// LI 0, version 4, mode 3 (client).
			request[0] = 0x23;
			DateTime sent = DateTime.UtcNow;
			Stopwatch roundTrip = Stopwatch.StartNew();
			WriteTimestamp(request, 40, sent);
			udp.Send(request, request.Length);
			IPEndPoint from = null;
			byte[] reply = udp.Receive(ref from);
			roundTrip.Stop();
			int mode = reply.Length >= 48 ? reply[0] & 0x07 : 0;
			int stratum = reply.Length >= 48 ? reply[1] : 0;
			// A reply must come from a server (mode 4), be synchronised (stratum 1..15) and answer
			// this request (its originate timestamp is our transmit timestamp).
			if (mode != 4 || stratum == 0 || stratum > 15 || ReadRaw(reply, 24) != ReadRaw(request, 40))
			{
				return false;
			}
			DateTime receivedByServer = ReadTimestamp(reply, 32);
			DateTime sentByServer = ReadTimestamp(reply, 40);
			DateTime received = sent + roundTrip.Elapsed;
			TimeSpan offset = TimeSpan.FromTicks(((receivedByServer - sent) + (sentByServer - received)).Ticks / 2);
			lock (mLock)
			{
				mServerTimeAtAnswer = received + offset;
				mSinceAnswer.Restart();
				mHasTime = true;
			}
			return true;
		}
	}

	private static ulong ReadRaw(byte[] data, int offset)
	{
		ulong value = 0;
		for (int i = 0; i < 8; i++)
		{
			value = (value << 8) | data[offset + i];
		}
		return value;
	}

	private static DateTime ReadTimestamp(byte[] data, int offset)
	{
		ulong raw = ReadRaw(data, offset);
		ulong seconds = raw >> 32;
		ulong fraction = raw & 0xFFFFFFFF;
		long ticks = (long)seconds * TimeSpan.TicksPerSecond + (long)((fraction * TimeSpan.TicksPerSecond) >> 32);
		return kNtpEpoch.AddTicks(ticks);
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
