/*
 * Drives the game end to end through a console Host that takes text commands (click, press,
 * release, type, wait, back, pause, peer, sync, java) and returns text describing the scene, which
 * each test searches for screens, labels and message boxes. The helpers start, run and
 * multiplayerMatch build the common openings: a fresh host one second in, a chain of commands that
 * keeps only the last output, and the menu walk into a networked match. Tests also inspect
 * host.main, host.ball, host.players() and host.activity, where platform calls are recorded. Test
 * parallelization is turned off for the assembly because tests read shared static state such as
 * AdView.initialized, Application.quitRequested, Main.linkToWebsite and PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, driven through the console host's commands as a player would.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Waits one second so the main menu is up before a test's first command; the first test shows
	/// the menu appears somewhere between 0.5 and 0.8 seconds.
	/// </summary>
	internal static Host start()
	{
		Host host = new Host();
		host.Run("wait 1");
		return host;
	}

	/// <summary>
	/// Sends the commands in order and returns only the last command's output, so assertions after
	/// a chain see only the final state; with no commands the result is the empty string.
	/// </summary>
	internal static string run(Host host, params string[] commands)
	{
		string output = "";
		foreach (string command in commands)
		{
			output = host.Run(command);
		}
		return output;
	}

	/// <summary>
	/// Walks the multiplayer menus to a match against Bob, with the local player as player 1.
	/// </summary>
	internal static string multiplayerMatch(Host host)
	{
		// The java commands deliver the callbacks from the network side: the opponent's character
		// selection, this device's player number 1, then the start of play.
		return run(host, "click MultiPlayer", "click NameField", "type ann", "click NameOK", "peer Bob", "click Opponent1",
			"java Main OnStartMultiplayerCharacterSelection Bob", "click Select", "java Main OnSetPlayerNumber 1", "java Main OnStartMultiPlay 2");
	}

	[Fact]
	public void StartShowsTheMainMenuWithAdsAndTheDoubleHouse()
	{
		Host host = new Host();
		// Half a second in, the link label exists but is still empty; by 0.8 seconds the main menu
		// shows it filled with one of the two texts.
		Assert.Contains("Link Label \"\"", host.Run("wait 0.5"));
		string output = host.Run("wait 0.3");
		Assert.Contains("screen: Main Menu", output);
		Assert.Matches("Link Label \"(Visit .+|Buy Full Version)\"", output);
		Assert.True(AdView.initialized);
		// The object named "double" hangs under the background house and copies the prefab's quad
		// facing the other way: each triangle's winding is reversed, (0,1,2),(0,2,3) becoming
		// (2,1,0),(3,2,0), and the normal's z is negated.
		GameObject twin = GameObject.Find("double");
		Assert.Same(host.main.backgroundHouse.transform, twin.transform.parent);
		Mesh prefabMesh = host.main.housePrefab.GetComponent<MeshFilter>().sharedMesh;
		Mesh twinMesh = twin.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, prefabMesh.triangles);
		Assert.Equal(new[] { 2, 1, 0, 3, 2, 0 }, twinMesh.triangles);
		Assert.Equal(-prefabMesh.normals[0].z, twinMesh.normals[0].z);
	}

	[Fact]
	public void MenusAndBackKey()
	{
		Host host = start();
		Assert.Contains("screen: Character Select", host.Run("click SinglePlayer"));
		// The first back leaves Character Select, and a second back from the main menu asks to
		// quit and stops time; No restores timeScale 1 and closes the box, and only Yes sets
		// quitRequested.
		Assert.Contains("screen: Main Menu", host.Run("back"));
		string output = host.Run("back");
		Assert.Contains("Yes No Box \"Do you want to quit game?\" [Yes] [No]", output);
		Assert.Contains("timeScale 0", output);
		output = run(host, "click No", "wait 0.3");
		Assert.Contains("timeScale 1", output);
		Assert.DoesNotContain("message box", output);
		Assert.False(Application.quitRequested);
		run(host, "back", "click Yes");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void CharactersTurnBothWays()
	{
		Host host = start();
		host.Run("click SinglePlayer");
		// Right then Left returns to the starting character, and one more Left lands on the fourth
		// and last sprite in the list, the only one left active.
		Assert.Contains("Character Name \"Big Guy\"", host.Run("click RightCharacter"));
		Assert.Contains("Character Name \"Fast Boy\"", host.Run("click LeftCharacter"));
		Assert.Contains("Character Name \"Power Turtle\"", host.Run("click LeftCharacter"));
		Assert.Equal(new[] { false, false, false, true }, host.main.characterSpriteList.Select(sprite => sprite.activeSelf));
	}

	[Fact]
	public void SinglePlayerMatchServesAndTheComputerMoves()
	{
		Host host = start();
		host.Run("click SinglePlayer");
		string output = host.Run("click Select");
		// Starting a match parks the ball hidden at y 20 and switches off the menu's background
		// ball and players.
		Assert.Contains("Player1 Label \"Player\", Player2 Label \"COM\", Player1 Score \"0\", Player2 Score \"0\"", output);
		Assert.Contains("ball: position (0.00, 20.00, 0.00), hidden", output);
		Assert.False(host.main.backgroundBall.activeSelf);
		Assert.False(host.main.backgroundPlayerList[0].activeSelf);
		Assert.False(host.main.backgroundPlayerList[3].activeSelf);
		// Three seconds later the serve has shown the ball at BALL_START_YPOS, between 3.1 and
		// 9.14 units from the centre on either side.
		host.Run("wait 3");
		Assert.True(host.ball.renderer.enabled);
		Assert.Equal(Main.BALL_START_YPOS, host.ball.transform.position.y);
		Assert.InRange(Mathf.Abs(host.ball.transform.position.x), 3.1f, 9.14f);
		float first = host.players()[1].transform.position.x;
		bool moved = false;
		// Polls up to 20 half-second waits, ten seconds of game time, for the computer player at
		// index 1 to change its x.
		for (int i = 0; i < 20 && !moved; i++)
		{
			host.Run("wait 0.5");
			moved = host.players()[1].transform.position.x != first;
		}
		Assert.True(moved);
	}

	[Fact]
	public void TouchControlsMoveDashAndJump()
	{
		Host host = start();
		run(host, "click SinglePlayer", "click Select", "wait 1");
		Player me = host.players()[0];
		float x = me.transform.position.x;
		// The arrows line in the output marks a held button with "Pressed".
		Assert.Contains("arrows: leftArrow rightArrowPressed upArrow", host.Run("press right"));
		float walk = me.rigidbody.velocity.x;
		host.Run("wait 0.2");
		Assert.True(me.transform.position.x > x);
		Assert.Contains("arrows: leftArrow rightArrow upArrow", host.Run("release right"));
		// A second press right after a release gives a higher x velocity than the first press.
		host.Run("press right");
		Assert.True(me.rigidbody.velocity.x > walk);
		host.Run("release right");
		Assert.Contains("upArrowPressed", host.Run("press jump"));
		host.Run("release jump");
		// After 0.2 seconds the jump has lifted the player above y 2.5; a second later it is back
		// on the ground at y 1.5 with no jump animation left.
		host.Run("wait 0.2");
		Assert.True(me.transform.position.y > 2.5f);
		Assert.Contains("animation jumpUp", host.Describe());
		host.Run("wait 1");
		Assert.Equal(1.5f, me.transform.position.y, 3);
		Assert.DoesNotContain("animation jump", host.Describe());
	}

	/// <summary>
	/// Drops the ball in play onto the court at x.
	/// </summary>
	internal static void drop(Host host, float x)
	{
		// Leaving kinematic mode hands the ball to physics, so it falls from height 3 onto the
		// court.
		host.ball.transform.position = new Vector3(x, 3, 0);
		host.ball.rigidbody.isKinematic = false;
	}

	[Fact]
	public void PointsAndMatchEnd()
	{
		Host host = start();
		run(host, "click SinglePlayer", "click Select");
		// Each drop at x -3 lands on the player's side and gives the computer a point; from the
		// second point on, the serve puts the ball at positive x. The seventh point ends the
		// match.
		for (int point = 1; point <= 7; point++)
		{
			host.Run("wait 3.2");
			Assert.True(point == 1 || host.ball.transform.position.x > 0);
			drop(host, -3);
			Assert.Contains("Player1 Score \"0\", Player2 Score \"" + point + "\"", host.Run("wait 1"));
		}
		// The lose image appears 0.6 seconds after the last point, and five seconds later the
		// match is torn down back to Character Select with the background ball back on.
		Assert.Contains("result: lose image", host.Run("wait 0.6"));
		string output = host.Run("wait 5");
		Assert.Contains("screen: Character Select", output);
		Assert.Empty(host.players());
		Assert.DoesNotContain("result", output);
		Assert.True(host.main.backgroundBall.activeSelf);
	}

	[Fact]
	public void QuitAMatch()
	{
		Host host = start();
		run(host, "click SinglePlayer", "click Select");
		// While the quit box is open the ball stays hidden past the serve time; after No it shows
		// again.
		Assert.Contains("\"Do you want to quit match?\"", host.Run("back"));
		Assert.Contains("hidden", host.Run("wait 4"));
		Assert.Contains("shown", run(host, "click No", "wait 3.1"));
		host.Run("back");
		// The serve's one-second wait runs out after the match has stopped.
		string output = run(host, "click Yes", "wait 1");
		Assert.Contains("screen: Main Menu", output);
		Assert.Empty(host.players());
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void LinkOpensTheWebsiteOrOffersTheFullVersion()
	{
		Host host = start();
		// The test relies on a trip to Character Select and back switching the link between the
		// website and the full-version offer, so when the link currently offers the full version
		// one trip first brings the website back.
		if (!Main.linkToWebsite)
		{
			run(host, "click SinglePlayer", "back");
		}
		host.Run("click Link");
		Assert.Contains("openWebsite()", host.activity.calls);
		run(host, "click SinglePlayer", "back");
		string output = host.Run("click Link");
		Assert.Contains("Buy Box \"The full version have no ads.", output);
		output = run(host, "click Buy", "wait 0.3");
		Assert.Contains("buyFullVersion()", host.activity.calls);
		// Buying only records the buyFullVersion call; fullVersion stays false and the banner
		// comes back once the box closes.
		Assert.False(Main.fullVersion);
		Assert.Contains("banner shown", output);
		host.Run("click Link");
		Assert.DoesNotContain("message box", run(host, "click Later", "wait 0.3"));
	}

	[Fact]
	public void NameEntry()
	{
		Host host = start();
		host.Run("click MultiPlayer");
		// An empty name is refused; typing ten letters keeps seven with the first capitalized, and
		// the keyboard's Back key removes the last one.
		Assert.Contains("\"Please enter your name.\"", host.Run("click NameOK"));
		run(host, "click OK", "wait 0.3", "click NameField");
		Assert.Contains("Name \"Abcdefg\"", host.Run("type abcdefghij"));
		Assert.Contains("Name \"Abcdef\"", host.Run("click Keyboard Key (Back)"));
		host.activity.wifiEnabled = false;
		// With Wi-Fi off the name is refused; once it is on, the name is saved to PlayerPrefs and
		// passed to the activity.
		Assert.Contains("\"Please enable Wi-Fi network to play.\"", host.Run("click NameOK"));
		run(host, "click OK", "wait 0.3");
		host.activity.wifiEnabled = true;
		Assert.Contains("screen: Opponent List", host.Run("click NameOK"));
		Assert.Equal("Abcdef", PlayerPrefs.GetString("PlayerName"));
		Assert.Equal("Abcdef", host.activity.playerName);
	}

	[Fact]
	public void OpponentSearch()
	{
		Host host = start();
		run(host, "click MultiPlayer", "click NameField", "type ann", "click NameOK", "peer Bob");
		// Peers fill the opponent slots in arrival order, so a click on the empty third slot sends
		// no request.
		Assert.Contains("Opponent1 Name \"Bob\", Opponent2 Name \"Cid\"", host.Run("peer Cid"));
		host.Run("click Opponent3");
		Assert.DoesNotContain(host.activity.calls, call => call.StartsWith("requestMatch"));
		host.Run("click Opponent1");
		Assert.Contains("requestMatch(Bob)", host.activity.calls);
		// With no answer within two seconds the request fails and is stopped; a denial and a
		// protocol mismatch each show their own message.
		Assert.Contains("\"Failed to request match. Please try later.\"", host.Run("wait 2"));
		Assert.Contains("stopRequestMatch()", host.activity.calls);
		run(host, "click OK", "wait 0.3", "click Opponent1");
		Assert.Contains("\"Failed to request match. Please try later.\"", host.Run("java Main OnRequestDenied"));
		run(host, "click OK", "wait 0.3", "click Opponent1");
		Assert.Contains("\"Game version mismatch. Please update and try again.\"", host.Run("java Main OnNetworkProtocolMismatch"));
		run(host, "click OK", "wait 0.3", "click Opponent2");
		string output = host.Run("java Main OnStartMultiplayerCharacterSelection Cid");
		Assert.Contains("screen: Character Select", output);
		Assert.Contains("Opponent Info Name \"Cid\"", output);
	}

	[Fact]
	public void MultiplayerMatch()
	{
		Host host = start();
		run(host, "click MultiPlayer", "click NameField", "type ann", "click NameOK", "peer Bob", "click Opponent1", "java Main OnStartMultiplayerCharacterSelection Bob");
		string output = host.Run("click Select");
		// Selecting reports character index 0 to the activity and waits; Cancel reports -1.
		Assert.Contains("message box: Waiting Box", output);
		Assert.Contains("setGameCharacter(0)", host.activity.calls);
		run(host, "click Cancel", "wait 0.3");
		Assert.Contains("setGameCharacter(-1)", host.activity.calls);
		output = run(host, "click Select", "java Main OnSetPlayerNumber 1", "java Main OnStartMultiPlay 2");
		// The typed name "ann" shows as "Ann", and the opponent's player is created from the
		// Monkey prefab.
		Assert.Contains("Player1 Label \"Ann\", Player2 Label \"Bob\"", output);
		Assert.Equal("Monkey(Clone)", host.players()[1].gameObject.name);
		// The sync command moves the opponent to x 5, and pressing right sends a sync whose third
		// value is positive.
		host.Run("sync 1 5 1.5 0 0");
		Assert.Equal(5, host.players()[1].transform.position.x);
		host.Run("press right");
		Assert.True(host.activity.lastSentSync[2] > 0);
		run(host, "release right", "wait 3.2");
		// A ball landing at x 2.5 scores for player 1, and that score is reported as set-over
		// value 1; the opponent's report of 2 scores for player 2.
		drop(host, 2.5f);
		Assert.Contains("Player1 Score \"1\", Player2 Score \"0\"", host.Run("wait 1"));
		Assert.Equal(1, host.activity.lastGameSetOverSync);
		run(host, "wait 3.2", "java Ball OnGameSetOverSync 2");
		Assert.Contains("Player1 Score \"1\", Player2 Score \"1\"", host.Run("wait 1"));
	}

	[Fact]
	public void Interruptions()
	{
		Host host = start();
		multiplayerMatch(host);
		// The opponent leaves while the set it reported is still shrinking the ball.
		string output = run(host, "wait 3.2", "java Ball OnGameSetOverSync 2", "java Main OnOpponentLeft");
		Assert.Contains("\"Opponent player has left the game.\"", output);
		Assert.Contains("screen: Opponent List", output);
		Assert.Empty(host.players());
		Assert.Contains("screen: Opponent List", run(host, "click OK", "wait 1"));
		// Each interruption starts from a new host and a new match.
		host = start();
		multiplayerMatch(host);
		output = run(host, "java Main OnNetworkError");
		Assert.Contains("\"Network disconnected or connectivity is low\"", output);
		Assert.Contains("screen: Name Entry", output);
		host = start();
		multiplayerMatch(host);
		// Pausing during a match stops the multiplayer game and returns to name entry.
		Assert.Contains("screen: Name Entry", host.Run("pause"));
		Assert.Contains("stopMultiplayerGame(True)", host.activity.calls);
		host = start();
		// Without chord support the multiplayer menu is refused at the first click.
		host.activity.chordCompatible = false;
		Assert.Contains("\"Only Android 4.0 or above Samsung devices are able to play multi player mode.\"", host.Run("click MultiPlayer"));
	}
}
