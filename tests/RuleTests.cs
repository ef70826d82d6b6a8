/*
 * Checks the physical and input rules under the jobs by reaching into a single-player match set up
 * with the JobTests helpers, moving the ball and players directly and comparing positions with
 * Main's constants.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
	/// <summary>
	/// The 3.2-second wait lets the serve finish, so the ball is in play when a test starts.
	/// </summary>
	private static Host matchInPlay()
	{
		Host host = JobTests.start();
		JobTests.run(host, "click SinglePlayer", "click Select", "wait 3.2");
		return host;
	}

	[Fact]
	public void BallStaysInsideTheWallsAndOutOfTheNetAndASetScoresOnce()
	{
		Host host = matchInPlay();
		host.ball.rigidbody.isKinematic = false;
		host.ball.transform.position = new Vector3(-20, 8, 0);
		host.Run("wait 0");
		host.Run("wait 0.0167");
		// Placed far past the left wall, the ball is held at LEFT_WALL plus a fifth of
		// BALL_SCALE_SIZE; placed at x 0.5 by the net, it is pushed out to a third of
		// BALL_SCALE_SIZE.
		Assert.Equal(Main.LEFT_WALL + Main.BALL_SCALE_SIZE * 0.2f, host.ball.transform.position.x, 3);
		host.ball.transform.position = new Vector3(0.5f, 3, 0);
		host.Run("wait 0.0167");
		Assert.Equal(Main.BALL_SCALE_SIZE / 3, host.ball.transform.position.x, 3);
		JobTests.drop(host, -3);
		string output = host.Run("wait 2");
		Assert.Contains("Player1 Score \"0\", Player2 Score \"1\"", output);
		// A set-over report arriving after the set has already been scored adds nothing.
		JobTests.run(host, "java Ball OnGameSetOverSync 1", "wait 1");
		Assert.Contains("Player1 Score \"0\", Player2 Score \"1\"", host.Describe());
		host.Run("wait 3.2");
		JobTests.drop(host, -11.4f);
		// A ball driven hard at the left wall from x -11.4 still scores exactly once.
		host.ball.rigidbody.velocity = new Vector3(-150, 0, 0);
		Assert.Contains("Player1 Score \"0\", Player2 Score \"2\"", host.Run("wait 2"));
	}

	[Fact]
	public void ComputerJumpsOnlyForAFallingBallInReach()
	{
		Host host = matchInPlay();
		host.Run("wait 1");
		Player computer = host.players()[1];
		// The computer stands on the ground at x 7 with the ball just to its left: five units up
		// and still, no jump; 3.3 up but rising, no jump; 3.3 up and not rising, it jumps.
		computer.transform.position = new Vector3(7, 1.5f, 0);
		computer.rigidbody.velocity = Vector3.zero;
		host.ball.rigidbody.isKinematic = true;
		host.ball.transform.position = new Vector3(7 - Main.BALL_SCALE_SIZE * 0.25f, 1.5f + 5, 0);
		host.Run("wait 0.1");
		Assert.True(computer.rigidbody.velocity.y <= 0);
		host.ball.rigidbody.isKinematic = false;
		host.ball.transform.position = new Vector3(7 - Main.BALL_SCALE_SIZE * 0.25f, 1.5f + 3.3f, 0);
		host.ball.rigidbody.velocity = new Vector3(0, 5, 0);
		host.Run("wait 0.0167");
		Assert.True(computer.rigidbody.velocity.y <= 0);
		host.ball.rigidbody.isKinematic = true;
		host.ball.rigidbody.velocity = Vector3.zero;
		host.ball.transform.position = new Vector3(7 - Main.BALL_SCALE_SIZE * 0.25f, 1.5f + 3.3f, 0);
		host.Run("wait 0.0167");
		Assert.True(computer.rigidbody.velocity.y > 0);
	}

	[Fact]
	public void PlayerStaysInItsHalf()
	{
		Host host = matchInPlay();
		Player me = host.players()[0];
		JobTests.run(host, "press right", "wait 2");
		// Holding right stops the player within 0.8 of LEFT_NET, and holding left stops it within
		// 0.8 of LEFT_WALL.
		Assert.InRange(me.transform.position.x, -1.5f, Main.LEFT_NET - 0.8f + 0.001f);
		JobTests.run(host, "release right", "press left", "wait 0.2", "release left", "press left", "wait 2");
		Assert.InRange(me.transform.position.x, Main.LEFT_WALL + 0.8f - 0.001f, -10);
	}

	[Fact]
	public void MessageBoxBlocksTheOtherButtons()
	{
		Host host = JobTests.start();
		// While the quit box is open, clicks on the menu and touch buttons in a match hit nothing.
		host.Run("back");
		Assert.Contains("nothing was hit at SinglePlayer", host.Run("click SinglePlayer"));
		JobTests.run(host, "click No", "wait 0.3");
		Assert.Contains("screen: Character Select", host.Run("click SinglePlayer"));
		JobTests.run(host, "click Select", "back");
		Assert.Contains("nothing was hit at right", host.Run("press right"));
	}
}
