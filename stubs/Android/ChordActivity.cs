// Stand-in for the game's Android activity (not the real one): the phone with its Samsung Chord channel, billing and web link. It records every call.
using System.Collections.Generic;
using com.unity3d.player;

/// <summary>
/// The activity that Main calls by method name. Peers and the opponent's snapshots come from the
/// host; answers to a match request reach Main only as the host sends them.
/// </summary>
public class ChordActivity
{
	/// <summary>
	/// Device settings.
	/// </summary>
	public bool chordCompatible = true;
	public bool wifiEnabled = true;

	/// <summary>
	/// Every call made to the activity, as "name(arguments)".
	/// </summary>
	public readonly List<string> calls = new List<string>();

	public readonly List<string> peers = new List<string>();
	public bool chordStarted;
	public string playerName;
	public float[] lastSentSync;
	public int lastGameSetOverSync;
	private int syncTime = -1;
	private float[] snapshot = new float[12];

	private void record(string name, params object[] args)
	{
		calls.Add(name + "(" + string.Join(", ", args) + ")");
	}

	private void announce(string peer)
	{
		UnityPlayer.UnitySendMessage("Main", "OnPlayerNameReceived", peer);
	}

	/// <summary>
	/// Another device joins the channel; it is announced at once while the channel is started.
	/// </summary>
	public void addPeer(string name)
	{
		peers.Add(name);
		if (chordStarted)
		{
			announce(name);
		}
	}

	/// <summary>
	/// The opponent's snapshot: its time and values; the ball's slots stay 0 when it holds only the player.
	/// </summary>
	public void receiveSync(int time, float[] values)
	{
		syncTime = time;
		snapshot = new float[12];
		values.CopyTo(snapshot, 0);
	}

	public bool isChordCompatible()
	{
		record("isChordCompatible");
		return chordCompatible;
	}

	/// <summary>
	/// 0 when Wi-Fi is on; the channel then announces every peer.
	/// </summary>
	public int startChord()
	{
		record("startChord");
		if (!wifiEnabled)
		{
			return 1;
		}
		chordStarted = true;
		foreach (string peer in peers.ToArray())
		{
			announce(peer);
		}
		return 0;
	}

	public void stopChord(bool value)
	{
		record("stopChord", value);
		chordStarted = false;
	}

	public void setPlayerName(string name)
	{
		record("setPlayerName", name);
		playerName = name;
	}

	public bool refreshPlayerList()
	{
		record("refreshPlayerList");
		foreach (string peer in chordStarted ? peers.ToArray() : new string[0])
		{
			announce(peer);
		}
		return chordStarted;
	}

	public bool requestMatch(string name)
	{
		record("requestMatch", name);
		return chordStarted && peers.Contains(name);
	}

	public void stopRequestMatch()
	{
		record("stopRequestMatch");
	}

	public int getSyncTime()
	{
		record("getSyncTime");
		return syncTime;
	}

	public float getSync(int index)
	{
		record("getSync", index);
		return snapshot[index];
	}

	public void sendPlayerSync(float x, float y, float velocityX, float velocityY)
	{
		record("sendPlayerSync", x, y, velocityX, velocityY);
		lastSentSync = new float[] { x, y, velocityX, velocityY };
	}

	public void sendPlayerAndBallSync(float x, float y, float velocityX, float velocityY, float ballX, float ballY, float ballVelocityX, float ballVelocityY, float rotationX, float rotationY, float rotationZ, float rotationW)
	{
		record("sendPlayerAndBallSync", x, y, velocityX, velocityY, ballX, ballY, ballVelocityX, ballVelocityY, rotationX, rotationY, rotationZ, rotationW);
		lastSentSync = new float[] { x, y, velocityX, velocityY, ballX, ballY, ballVelocityX, ballVelocityY, rotationX, rotationY, rotationZ, rotationW };
	}

	public void sendGameSetOverSync(int winner)
	{
		record("sendGameSetOverSync", winner);
		lastGameSetOverSync = winner;
	}

	public void setGameCharacter(int characterType)
	{
		record("setGameCharacter", characterType);
	}

	public void resetMultiplayerCharacterType()
	{
		record("resetMultiplayerCharacterType");
	}

	public void stopMultiplayerGame(bool value)
	{
		record("stopMultiplayerGame", value);
	}

	public void showingMessageBox(bool showing)
	{
		record("showingMessageBox", showing);
	}

	public void openWebsite()
	{
		record("openWebsite");
	}

	/// <summary>
	/// The billing service: no purchase goes through here, so the game stays unpaid.
	/// </summary>
	public void buyFullVersion()
	{
		record("buyFullVersion");
	}
}
