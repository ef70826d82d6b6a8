/*
 * Drives one player character in a two-sided ball game. Each frame it either applies player and
 * ball state received through Main.activity (network control), or builds horizontal and jump input
 * from buttons or a simple AI, sets the rigidbody velocity, keeps the player in its half of the
 * court and, outside single-player mode, sends its state out through Main.activity. It then turns
 * the model, crossfades animations, plays sounds for an Input-controlled player, and scales and
 * fades the shadow by height. Collisions push the ball and end jumps. Start reads number to find
 * the shadow and the court half, so setNumber has to run before it.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
	public AudioClip runSound;
	public AudioClip jumpSound;
	public AudioClip landSound;
	public AudioClip dashSound;

	/// <summary>
	/// Slerp factor per second; multiplied by deltaTime, it closes a share of the remaining angle
	/// each frame.
	/// </summary>
	static readonly float ROTATION_SPEED = 12.0f;

	/// <summary>
	/// With the ball on its side, the AI changes horizontal input at most every 0.1 s; otherwise it
	/// picks a new random target every 2.5 s.
	/// </summary>
	static readonly float AI_FAST_CONTROL_INTERVAL = 0.1f;
	static readonly float AI_SLOW_CONTROL_INTERVAL = 2.5f;

	/// <summary>
	/// Forced sounds (dash) are limited to one start per 0.5 s.
	/// </summary>
	static readonly float MIN_FORCED_SOUND_INTERVAL = 0.5f;
	/// <summary>
	/// Tolerance used for stopping, facing changes and for recognising jump and dash speeds from
	/// velocity.
	/// </summary>
	static readonly float MAX_ACCURACY_ERROR = 0.05f;


	/// <summary>
	/// 1 plays the left half; any other value the mirrored right half.
	/// </summary>
	private int number;
	private Main.ControlType controlType;

	private GameObject ball;
	private GameObject body;
	private GameObject shadow;

	private float halfHeight;
	/// <summary>
	/// AI aim offset: it stands this far from the ball on its own side, so a hit tends to push the
	/// ball toward the net.
	/// </summary>
	private float bodyBounceWidth;
	/// <summary>
	/// x clamp bounds for this player's half, set in Start.
	/// </summary>
	private float leftRange;
	private float rightRange;

	/// <summary>
	/// jumping is set at takeoff and jumpingDown once vertical velocity drops to zero or below;
	/// only a Ground collision while jumpingDown clears both.
	/// </summary>
	private bool jumping;
	private bool jumpingDown;
	private bool facingRight;

	private bool aiMoving;
	private float lastAIInputTime;
	/// <summary>
	/// Random x target the AI walks to while the ball is on the other side.
	/// </summary>
	private float lastAIGoalPosX;

	private Vector3 shadowScale = new Vector3();
	private Color tempColor;

	/// <summary>
	/// Shared scratch vector holding positions or velocities in turn; each use overwrites it.
	/// </summary>
	private Vector3 tempPosOrVel = new Vector3();
	private Quaternion tempRotation = new Quaternion();
	private float startXPos;
	/// <summary>
	/// ±1 moves, ±2 dashes (Update tests for magnitude 2).
	/// </summary>
	private float xButtonInput;
	private float yButtonInput;

	private float groundMoveSpeed;
	private float airMoveSpeed;
	private float ballForce;
	private float jumpSpeed;
	private float airDashSpeed;
	private float groundDashSpeed;
	private float shadowSize;

	private float lastForcedPlayTime;
	/// <summary>
	/// -1 so the first sync time read is applied unless the activity itself reports -1.
	/// </summary>
	private int lastPlaySyncTime = -1;

	/// <summary>
	/// Per-character stats indexed by (int)CharacterType, four entries each; setCharacterType
	/// scales them.
	/// </summary>
	private float[] groundMoveSpeedList = new float[] {9.0f, 7.0f, 8.0f, 6.0f};
	private float[] airMoveSpeedList = new float[] {7.0f, 5.0f, 6.0f, 4.0f};
	private float[] ballForceList = new float[] {4.0f, 3.8f, 3.6f, 4.8f};
	private float[] jumpSpeedList = new float[] {11.0f, 10.0f, 14.0f, 12.0f};
	private float[] airDashSpeedList = new float[] {14.0f, 12.0f, 13.0f, 11.0f};
	private float[] groundDashSpeedList = new float[] {16.0f, 14.0f, 15.0f, 13.0f};
	private float[] shadowSizeList = new float[] {300.0f, 580.0f, 250.0f, 300.0f};

	void Start()
	{
		ball = GameObject.Find("/Ball");
		body = transform.GetChild(0).gameObject;
		// The shadow name depends on number, which setNumber must already have set.
		shadow = GameObject.Find("Player" + number + " Shadow");
		shadow.renderer.enabled = true;

		bodyBounceWidth = Main.BALL_SCALE_SIZE * 0.25f;

		Bounds bounds = GetComponent<CapsuleCollider>().bounds;
		// Margin kept from wall and net is 80% of the collider's full width.
		float halfWidth = bounds.size.x * 0.8f;
		halfHeight = bounds.size.y * 0.5f;

		// Player 1 is held between LEFT_WALL and LEFT_NET; the other player gets the same range
		// mirrored by negating both constants.
		if (number == 1)
		{
			leftRange = Main.LEFT_WALL + halfWidth;
			rightRange = Main.LEFT_NET - halfWidth;
		}
		else
		{
			leftRange = -Main.LEFT_NET + halfWidth;
			rightRange = -Main.LEFT_WALL - halfWidth;
		}

		// Rests the collider on y = 0 and fixes z to 0.
		transform.position = new Vector3(transform.position.x, halfHeight, 0.0f);
	}

	// Update is called once per frame
	void Update()
	{
		// Remote state is read only when the sync time changes: indices 0–3 player position and
		// velocity, 4–5 ball position, 6–7 ball velocity, 8–11 ball rotation.
		if (controlType == Main.ControlType.Network)
		{
			int syncTime = Main.activity.Call<int>("getSyncTime");
			if (lastPlaySyncTime != syncTime)
			{
				lastPlaySyncTime = syncTime;
				tempPosOrVel.x = Main.activity.Call<float>("getSync", 0);
				tempPosOrVel.y = Main.activity.Call<float>("getSync", 1);
				transform.position = tempPosOrVel;
				tempPosOrVel.x = Main.activity.Call<float>("getSync", 2);
				tempPosOrVel.y = Main.activity.Call<float>("getSync", 3);
				rigidbody.velocity = tempPosOrVel;

				// No jump flag is read; a received vertical velocity near jumpSpeed starts the
				// jump state.
				if (tempPosOrVel.y > jumpSpeed - MAX_ACCURACY_ERROR)
				{
					jumping = true;
					jumpingDown = false;
				}
				if (Mathf.Abs(tempPosOrVel.x) > MAX_ACCURACY_ERROR)
				{
					if ((tempPosOrVel.x > 0.0f) != facingRight)
					{
						facingRight = !facingRight;
					}
				}

				tempPosOrVel.x = Main.activity.Call<float>("getSync", 4);
				// A ball x of exactly 0 means the ball is left untouched this sync.
				if (tempPosOrVel.x != 0.0f)
				{
					tempPosOrVel.y = Main.activity.Call<float>("getSync", 5);
					ball.transform.position = tempPosOrVel;
					// Velocity is applied only to a non-kinematic ball.
					if (!ball.rigidbody.isKinematic)
					{
						tempPosOrVel.x = Main.activity.Call<float>("getSync", 6);
						tempPosOrVel.y = Main.activity.Call<float>("getSync", 7);
						ball.rigidbody.velocity = tempPosOrVel;
					}
					tempRotation.x = Main.activity.Call<float>("getSync", 8);
					tempRotation.y = Main.activity.Call<float>("getSync", 9);
					tempRotation.z = Main.activity.Call<float>("getSync", 10);
					tempRotation.w = Main.activity.Call<float>("getSync", 11);
					ball.transform.rotation = tempRotation;
				}
			}
		}
		else
		{
			float xInput = 0.0f;
			float yInput = 0.0f;

			if (controlType == Main.ControlType.AI)
			{
				if (aiMoving)
				{
					float now = Time.time;

					// set control to right or left to hit the ball
					if ((ball.transform.position.x > 0.0f) == (transform.position.x > 0.0f))
					{
						// Zero when player 1 stands bodyBounceWidth left of the ball, or player 2
						// stands that far right of it.
						float distance = ball.transform.position.x - transform.position.x + bodyBounceWidth * (number == 1 ? -1 : 1);
						float absDistance = Mathf.Abs(distance);

						// Chase when more than 0.7 away, or more than 0.1 away while the ball is
						// less than 2 units above the player.
						bool reactNowImmediately = false;
						if (absDistance < MAX_ACCURACY_ERROR)
						{
							tempPosOrVel.x = 0.0f;
							tempPosOrVel.y = rigidbody.velocity.y;
							rigidbody.velocity = tempPosOrVel;
						}
						else if (absDistance > 0.7f
						         || (ball.transform.position.y - transform.position.y < 2.0f && absDistance > 0.1f))
						{
							reactNowImmediately = true;
						}

						// lastAIInputTime 0 means no decision yet; between decisions xInput stays
						// 0, so the last velocity carries on.
						if (lastAIInputTime == 0.0f || lastAIInputTime + AI_FAST_CONTROL_INTERVAL <= now)
						{
							lastAIInputTime = now;
							if (reactNowImmediately)
							{
								if (distance > 0.0f)
								{
									xInput = 1.0f;
								}
								else if (distance < 0.0f)
								{
									xInput = -1.0f;
								}
							}
						}

						// Jump only when not chasing, grounded, the ball falling, and the ball 2.5
						// to 3.62 units above.
						if (!reactNowImmediately && !jumping && ball.rigidbody.velocity.y <= 0.0f)
						{
							float verticalDistance = ball.transform.position.y - transform.position.y;

							// Maximum jump height is about 3.63f.
							if (verticalDistance < 3.62f && verticalDistance > 2.5f)
							{
								yInput = 1.0f;
							}
						}
					}
					else
					{
						if (lastAIInputTime == 0.0f || lastAIInputTime + AI_SLOW_CONTROL_INTERVAL <= now)
						{
							lastAIInputTime = now;
							lastAIGoalPosX = Random.Range(leftRange, rightRange);
						}

						float distance = lastAIGoalPosX - transform.position.x;
						float absDistance = Mathf.Abs(distance);

						// Between 0.05 and 0.7 from the goal no input is given and the current
						// velocity is kept.
						if (absDistance < MAX_ACCURACY_ERROR)
						{
							tempPosOrVel.x = 0.0f;
							tempPosOrVel.y = rigidbody.velocity.y;
							rigidbody.velocity = tempPosOrVel;
						}
						else if (absDistance > 0.7f)
						{
							if (distance > 0.0f)
							{
								xInput = 1.0f;
							}
							else
							{
								xInput = -1.0f;
							}
						}

						// face to ball
						if (Mathf.Abs(rigidbody.velocity.x) <= 0.1f)
						{
							if ((number == 1 && !facingRight)
							    || (number == 2 && facingRight))
							{
								facingRight = !facingRight;
							}
						}
					}
				}
			}
			else
			{
				xInput = xButtonInput;
				yInput = yButtonInput;
			}

			if (xInput != 0.0f)
			{
				if (jumping)
				{
					// Magnitude exactly 2 picks dash speed; e.g. xInput -2 in the air gives
					// -airDashSpeed.
					tempPosOrVel.x = (xInput > 0 ? 1 : -1) * (Mathf.Abs(xInput) == 2.0f ? airDashSpeed : airMoveSpeed);
				}
				else
				{
					tempPosOrVel.x = (xInput > 0 ? 1 : -1) * (Mathf.Abs(xInput) == 2.0f ? groundDashSpeed : groundMoveSpeed);
				}
				tempPosOrVel.y = rigidbody.velocity.y;
				rigidbody.velocity = tempPosOrVel;
				if (Mathf.Abs(xInput) > MAX_ACCURACY_ERROR)
				{
					if ((xInput > 0.0f) != facingRight)
					{
						facingRight = !facingRight;
					}
				}
			}
			// Jumps only from the ground; a held button jumps again right after landing because
			// yButtonInput stays 1.
			if (yInput != 0.0f && !jumping)
			{
				jumping = true;
				jumpingDown = false;
				tempPosOrVel.x = rigidbody.velocity.x;
				tempPosOrVel.y = jumpSpeed;
				rigidbody.velocity = tempPosOrVel;
			}

			// in range
			if (transform.position.x <= leftRange)
			{
				// Snaps back to the bound and cancels horizontal velocity only if input still
				// pushes outward.
				tempPosOrVel = transform.position;
				tempPosOrVel.x = leftRange;
				transform.position = tempPosOrVel;
				if (xInput < 0.0f)
				{
					tempPosOrVel.x = 0.0f;
					tempPosOrVel.y = rigidbody.velocity.y;
					rigidbody.velocity = tempPosOrVel;
				}
			}
			else if (transform.position.x >= rightRange)
			{
				tempPosOrVel = transform.position;
				tempPosOrVel.x = rightRange;
				transform.position = tempPosOrVel;
				if (xInput > 0.0f)
				{
					tempPosOrVel.x = 0.0f;
					tempPosOrVel.y = rigidbody.velocity.y;
					rigidbody.velocity = tempPosOrVel;
				}
			}

			// State goes out every frame; the player on the ball's side also sends the ball, so
			// each peer reports the ball while it is on its side.
			if (!Main.singlePlayerMode)
			{
				tempPosOrVel = transform.position;
				float playerPosX = tempPosOrVel.x;
				float playerPosY = tempPosOrVel.y;
				tempPosOrVel = rigidbody.velocity;

				// send Player sync event
				if ((ball.transform.position.x > 0.0f) != (transform.position.x > 0.0f))
				{
					Main.activity.Call("sendPlayerSync", playerPosX, playerPosY, tempPosOrVel.x, tempPosOrVel.y);
				}
				else
				{
					float playerVelX = tempPosOrVel.x;
					float playerVelY = tempPosOrVel.y;
					tempPosOrVel = ball.transform.position;
					float ballPosX = tempPosOrVel.x;
					float ballPosY = tempPosOrVel.y;
					tempPosOrVel = ball.rigidbody.velocity;
					tempRotation = ball.transform.rotation;

					// send Player and Ball sync event
					Main.activity.Call("sendPlayerAndBallSync",
					                   playerPosX, playerPosY, playerVelX, playerVelY,
					                   ballPosX, ballPosY, tempPosOrVel.x, tempPosOrVel.y,
					                   tempRotation.x, tempRotation.y, tempRotation.z, tempRotation.w);
				}
			}
		}

		// Runs for network players too, so their jump animation switches at the apex.
		if (jumping)
		{
			if (rigidbody.velocity.y <= 0.0f)
			{
				jumpingDown = true;
			}
		}

		// look at right or left and play animation
		transform.rotation = Quaternion.Slerp(transform.rotation, facingRight ? Quaternion.identity : Main.FACING_LEFT_QUATERNION, ROTATION_SPEED * Time.deltaTime);
		if (jumping)
		{
			body.animation.CrossFade(jumpingDown ? "jumpDown" : "jumpUp");
			if (controlType == Main.ControlType.Input)
			{
				// A dash is recognised from velocity near dash speed; the forced sound restarts at
				// most every 0.5 s.
				if (Mathf.Abs(rigidbody.velocity.x) > airDashSpeed - MAX_ACCURACY_ERROR)
				{
					PlaySound(dashSound, true, true);
				}
				else if (rigidbody.velocity.y > jumpSpeed - MAX_ACCURACY_ERROR)
				{
					// Velocity is near jumpSpeed only just after takeoff, so the jump sound plays
					// then.
					PlaySound(jumpSound, true, false);
				}
			}
		}
		else
		{
			if (Mathf.Abs(rigidbody.velocity.x) > MAX_ACCURACY_ERROR)
			{
				body.animation.CrossFade("run");
				if (controlType == Main.ControlType.Input)
				{
					if (Mathf.Abs(rigidbody.velocity.x) > groundDashSpeed - MAX_ACCURACY_ERROR)
					{
						PlaySound(dashSound, true, true);
					}
					else
					{
						// Not forced and not interrupting, so it starts only when no clip is
						// playing.
						PlaySound(runSound, false, false);
					}
				}
			}
			else
			{
				body.animation.CrossFade("idle");
			}
		}

		// update shadow
		tempPosOrVel = transform.position;
		// Scale and alpha fall with the square of height above the shadow plane: at height 2,
		// scale is shadowSize / 4, e.g. 300 / 4 = 75.
		float dis = tempPosOrVel.y - Main.DEFAULT_SHADOW_YPOS;
		dis *= dis;
		shadowScale.x = shadowScale.z = shadowSize / dis;
		shadow.transform.localScale = shadowScale;
		tempPosOrVel.y = Main.DEFAULT_SHADOW_YPOS;
		shadow.transform.localPosition = tempPosOrVel;
		tempColor = shadow.renderer.material.color;
		tempColor.a = Main.SHADOW_ALPHA_FACTOR / dis;
		shadow.renderer.material.color = tempColor;
	}

	void OnDestroy()
	{
		if (shadow != null)
		{
			// Hides the separate shadow object, which outlives this player.
			shadow.renderer.enabled = false;		
		}
	}

	/// <summary>
	/// The push is a velocity change along the player-to-ball vector times ballForce, so a
	/// farther-off contact pushes harder; the ball turns dynamic only if visible.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.name == "Ball")
		{
			if (ball.renderer.enabled)
			{
				ball.rigidbody.isKinematic = false;
			}

			ball.rigidbody.AddForce((ball.transform.position - transform.position) * ballForce, ForceMode.VelocityChange);
		}
		else if (collision.gameObject.name == "Ground")
		{
			if (jumpingDown)
			{
				jumping = false;
				jumpingDown = false;
				if (controlType == Main.ControlType.Input)
				{
					PlaySound(landSound, true, false);
				}
			}
		}
	}

	/// <summary>
	/// Repeats the enter logic on every physics step of contact, so pushes add up while touching.
	/// </summary>
	void OnCollisionStay(Collision collision)
	{
		if (collision.gameObject.name == "Ball")
		{
			if (ball.renderer.enabled)
			{
				ball.rigidbody.isKinematic = false;
			}

			ball.rigidbody.AddForce((ball.transform.position - transform.position) * ballForce, ForceMode.VelocityChange);
		}
		else if (collision.gameObject.name == "Ground")
		{
			if (jumpingDown)
			{
				jumping = false;
				jumpingDown = false;
				if (controlType == Main.ControlType.Input)
				{
					PlaySound(landSound, true, false);
				}
			}
		}
	}

	public void setNumber(int number)
	{
		this.number = number;
		// Player 1 starts facing right, any other player left.
		facingRight = number == 1 ? true : false;
	}

	/// <summary>
	/// Example for type 0: ground speed 9 × 1.2 = 10.8, ball force 4 × 2.2 = 8.8; shadow size is
	/// not scaled.
	/// </summary>
	public void setCharacterType(Main.CharacterType characterType)
	{
		float ballForceRate = 2.2f;
		float moveSpeedRate = 1.2f;
		groundMoveSpeed = groundMoveSpeedList[(int) characterType] * moveSpeedRate;
		airMoveSpeed = airMoveSpeedList[(int) characterType] * moveSpeedRate;
		ballForce = ballForceList[(int) characterType] * ballForceRate;
		jumpSpeed = jumpSpeedList[(int) characterType] * moveSpeedRate;
		airDashSpeed = airDashSpeedList[(int) characterType] * moveSpeedRate;
		groundDashSpeed = groundDashSpeedList[(int) characterType] * moveSpeedRate;
		shadowSize = shadowSizeList[(int) characterType];
	}

	public void setControlType(Main.ControlType controlType)
	{
		this.controlType = controlType;
	}

	public void enableAIMoving(bool enable)
	{
		aiMoving = enable;
	}

	public void OnJump(bool pressed)
	{
		yButtonInput = pressed ? 1 : 0;
	}

	public void OnLeftOrRight(bool pressed, float xInput)
	{
		if (!pressed)
		{
			xButtonInput = 0;
		}
		else
		{
			// Passed through unchanged; magnitude 2 selects dash speed in Update.
			xButtonInput = xInput;
		}
	}

	/// <summary>
	/// Forced clips are dropped within 0.5 s of the last forced start, otherwise always restart;
	/// other clips play when idle, or replace a different clip when stopOtherClip is set.
	/// </summary>
	void PlaySound(AudioClip clip, bool stopOtherClip = true, bool forced = false)
	{
		if (forced)
		{
			float now = Time.time;
			if (lastForcedPlayTime + MIN_FORCED_SOUND_INTERVAL > now)
			{
				return;
			}
			lastForcedPlayTime = now;
		}

		if (!audio.isPlaying || (stopOtherClip && audio.isPlaying && audio.clip != clip) || forced)
		{
			audio.clip = clip;
			audio.Play();
		}
	}
}
