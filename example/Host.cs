/*
 * Builds, in code, the whole scene that Main expects: court, ball, four player prefabs,
 * background, menu panels, message boxes, on-screen keyboard and match controls. Every field it
 * creates is handed to Main, and each button is wired through UIButtonMessage to a Main handler
 * name. Run parses one typed command and turns it into a tap, a touch, a key, a pause message, a
 * Java-side message or a change to the ChordActivity. It then runs one frame, or the frames a wait
 * asks for, and returns Describe's report of the screen, the match, the ads and the activity calls
 * made since the last report.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using com.unity3d.player;
using UnityEngine;

/// <summary>
/// Plays Unity's part for the scripts: builds the scene they expect in code, with blank
/// placeholders for the art, runs frames of 1/60 s and turns typed commands into taps, keys and
/// the Java side's messages, then prints what a player would see.
/// </summary>
public class Host
{
	/// <summary>
	/// Every frame advances by this step. A wait turns seconds into frames with it: 0.5 s / (1/60
	/// s) = 30 frames.
	/// </summary>
	public const float FRAME_LENGTH = 1.0f / 60.0f;

	/// <summary>
	/// The project's gravity, from Player's note that the fast boy's jump (13.2 up) peaks at about
	/// 3.63: 13.2 * 13.2 / (2 * 3.63) = 24.
	/// </summary>
	public static readonly Vector3 GRAVITY = new Vector3(0, -24.0f, 0);

	/// <summary>
	/// Printed at start-up and after any command Run cannot read. A sync carries a time and then
	/// between 4 and 12 values.
	/// </summary>
	public static readonly string COMMANDS = "commands: wait S | click NAME | type TEXT | press|release|drag left|right|jump | back | pause | peer NAME | device chord|wifi on|off | sync T v0 .. v3 [v4 .. v11] | java OBJECT METHOD [ARG]";

	/// <summary>
	/// Records each call Main makes to it. The peer, device and sync commands change its state, and
	/// calls() reads its calls list.
	/// </summary>
	public readonly ChordActivity activity = new ChordActivity();
	public readonly Main main;
	public readonly GameObject ball;
	private readonly GameObject mainObject;
	/// <summary>
	/// Index in activity.calls up to which calls() has already reported. Only calls() moves it.
	/// </summary>
	private int printedCalls;

	/// <summary>
	/// Builds a new scene; nothing runs until the first frame.
	/// </summary>
	public Host()
	{
		// The scene, the ad state and UnityPlayer's activity are all shared statics, so they are
		// reset or replaced here before anything is built on them.
		Scene.Clear();
		Scene.gravity = GRAVITY;
		AdView.reset();
		UnityPlayer.currentActivity = activity;
		// The name must stay "Main": UnitySendMessage and the activity's announcements find the
		// object by that name. Every button's UIButtonMessage also targets this object.
		mainObject = create("Main", null, 0, 0);
		main = mainObject.AddComponent<Main>();
		mainObject.AddComponent<AudioSource>().clip = new AudioClip("score", 1.0f);
		main.camRig = create("Camera Rig", null, 0, 0);
		main.cam = create("Camera", main.camRig, 0, 0);
		AudioSource music = main.cam.AddComponent<AudioSource>();
		music.clip = new AudioClip("music", 600.0f);
		music.volume = Main.DEFAULT_BGM_VOLUME;
		// buildMenus must run before the message boxes, the keyboard and the match controls,
		// because it creates main.uiRoot, which box() and buildGamePlay use as the parent.
		buildCourt();
		buildBackground();
		buildMenus();
		buildMessageBoxes();
		buildKeyboard();
		buildGamePlay();
		ball = main.ball;
	}

	private void buildCourt()
	{
		// Centre y -0.5 with height 1 puts the top of the ground at y = 0.
		BoxCollider ground = create("Ground", null, 0, 0).AddComponent<BoxCollider>();
		ground.center = new Vector3(0, -0.5f, 0);
		// The beach reaches well beyond the walls, so a ball carried past a wall within one physics
		// step, before Ball clamps it back, still lands on it.
		ground.size = new Vector3(-8 * Main.LEFT_WALL, 1, 10);
		// The net is 0.2 wide at x = 0 and reaches from y = 0 to y = 3.
		BoxCollider net = create("Net", null, 0, 0).AddComponent<BoxCollider>();
		net.center = new Vector3(0, 1.5f, 0);
		net.size = new Vector3(0.2f, 3, 10);
		// The shadow is made before the ball so that the Ball script can be given it.
		GameObject ballShadow = shadow("Ball Shadow");
		// The ball starts at the hide height with its renderer off and a kinematic rigidbody, so
		// it stays out of play until the scripts change that.
		main.ball = create("Ball", null, 0, Main.BALL_HIDE_YPOS);
		main.ball.transform.localScale = new Vector3(Main.BALL_SCALE_SIZE, Main.BALL_SCALE_SIZE, Main.BALL_SCALE_SIZE);
		Ball script = main.ball.AddComponent<Ball>();
		script.main = mainObject;
		script.shadow = ballShadow;
		main.ball.AddComponent<SphereCollider>().radius = 0.5f;
		main.ball.AddComponent<Rigidbody>().isKinematic = true;
		main.ball.AddComponent<Renderer>().enabled = false;
		main.ball.AddComponent<AudioSource>().clip = new AudioClip("bounce", 0.3f);
		shadow("Player1 Shadow");
		shadow("Player2 Shadow");
		// The prefabs are listed in the same order as the character sprites in buildMenus, so one
		// index picks both.
		string[] names = { "Boy", "Guy", "Monkey", "Turtle" };
		main.playerPrefabList = new GameObject[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			GameObject prefab = create(names[i], null, 0, 0);
			Player player = prefab.AddComponent<Player>();
			player.runSound = new AudioClip("run", 0.4f);
			player.jumpSound = new AudioClip("jump", 0.4f);
			player.landSound = new AudioClip("land", 0.3f);
			player.dashSound = new AudioClip("dash", 0.5f);
			CapsuleCollider capsule = prefab.AddComponent<CapsuleCollider>();
			capsule.height = 3;
			prefab.AddComponent<Rigidbody>();
			prefab.AddComponent<AudioSource>();
			// Describe reads each player's animation from GetChild(0), so Body must stay the
			// prefab's first child.
			create("Body", prefab, 0, 0).AddComponent<Animation>();
			Scene.MakePrefab(prefab);
			main.playerPrefabList[i] = prefab;
		}
	}

	private GameObject shadow(string name)
	{
		// Shadows are half-transparent black and hidden until the scripts enable their renderers.
		GameObject shadow = create(name, null, 0, Main.DEFAULT_SHADOW_YPOS);
		Renderer renderer = shadow.AddComponent<Renderer>();
		renderer.material.color = new Color(0, 0, 0, 0.5f);
		renderer.enabled = false;
		return shadow;
	}

	private void buildBackground()
	{
		main.backgroundHouse = create("Background House", null, 30, 0);
		main.housePrefab = create("House", null, 0, 0);
		// A unit square in the XY plane from (0,0) to (1,1), made of the triangles 0-1-2 and
		// 0-2-3.
		Mesh quad = new Mesh();
		quad.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) };
		quad.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		quad.RecalculateNormals();
		main.housePrefab.AddComponent<MeshFilter>().sharedMesh = quad;
		Scene.MakePrefab(main.housePrefab);
		main.boySpine = create("Boy Spine", null, 0, 0);
		main.guySpine = create("Guy Spine", null, 0, 0);
		main.backgroundBall = create("Background Ball", null, 0, 0);
		main.backgroundPlayerList = new GameObject[] { create("Background Boy", null, 0, 0), create("Background Guy", null, 0, 0), create("Background Monkey", null, 0, 0), create("Background Turtle", null, 0, 0) };
	}

	private void buildMenus()
	{
		// The UI root sits at y = 1000, away from the court. touch() subtracts that 1000 again to
		// get screen coordinates.
		main.uiRoot = create("UI Root", null, 0, 1000);
		main.MenuPanelParent = create("Menu Panels", main.uiRoot, 0, 0);
		string[] panelNames = { "Main Menu", "Character Select", "Name Entry", "Opponent List" };
		main.panelList = new GameObject[panelNames.Length];
		for (int i = 0; i < panelNames.Length; i++)
		{
			main.panelList[i] = create(panelNames[i], main.MenuPanelParent, 0, 0);
			main.panelList[i].AddComponent<UIPanel>();
			// Only Main Menu starts active.
			main.panelList[i].SetActive(i == 0);
		}
		// Each name is a Main handler. The button's OnClick sends it to mainObject, with the
		// button itself as the argument.
		button("SinglePlayer", main.panelList[0], "OnSinglePlayer");
		button("MultiPlayer", main.panelList[0], "OnMultiPlayer");
		main.linkButtonLabel = label("Link Label", button("Link", main.panelList[0], "OnLink"), "");
		button("LeftCharacter", main.panelList[1], "OnLeftCharacter");
		button("RightCharacter", main.panelList[1], "OnRightCharacter");
		button("Select", main.panelList[1], "OnSelectCharacter");
		string[] spriteNames = { "Fast Boy Sprite", "Big Guy Sprite", "Air Monkey Sprite", "Power Turtle Sprite" };
		main.characterSpriteList = new GameObject[spriteNames.Length];
		for (int i = 0; i < spriteNames.Length; i++)
		{
			main.characterSpriteList[i] = create(spriteNames[i], main.panelList[1], 0, 0);
			main.characterSpriteList[i].AddComponent<UISprite>().spriteName = spriteNames[i];
			// Only the first sprite is shown, which matches the "Fast Boy" name label below.
			main.characterSpriteList[i].SetActive(i == 0);
		}
		main.characterNameLabel = label("Character Name", main.panelList[1], "Fast Boy");
		main.nameEnterLabel = label("Name", button("NameField", main.panelList[2], "OnShowKeyboard"), "");
		main.cursorCaret = create("Caret", main.panelList[2], 0, 0);
		main.cursorCaret.SetActive(false);
		main.nameEnterOKButton = button("NameOK", main.panelList[2], "OnNameEnterOK");
		main.playerLabelList = new GameObject[4];
		for (int i = 0; i < main.playerLabelList.Length; i++)
		{
			// Opponent1 to Opponent4 each call OnOpponentPlayerNSelected with their own number,
			// and each holds a name label that Main fills in.
			main.playerLabelList[i] = label("Opponent" + (i + 1) + " Name", button("Opponent" + (i + 1), main.panelList[3], "OnOpponentPlayer" + (i + 1) + "Selected"), "");
		}
		main.sandGlass = create("Sand Glass", main.panelList[3], 0, 0);
		main.closeButton = button("Close", main.uiRoot, "OnCloseOrBack");
		main.closeButton.AddComponent<UIAnchor>();
		main.opponentPlayerInfoPanel = box("Opponent Info");
		main.opponentPlayerInfoName = label("Opponent Info Name", main.opponentPlayerInfoPanel, "");
	}

	private void buildMessageBoxes()
	{
		main.okMessageBox = box("OK Box");
		main.okMessageBoxContent = label("OK Message", main.okMessageBox, "");
		main.okMessageBoxOkButton = button("OK", main.okMessageBox, "OnOK");
		main.yesNoMessageBox = box("Yes No Box");
		main.yesNoMessageBoxContent = label("Yes No Message", main.yesNoMessageBox, "");
		main.yesNoMessageBoxYesButton = button("Yes", main.yesNoMessageBox, "OnYes");
		main.yesNoMessageBoxNoButton = button("No", main.yesNoMessageBox, "OnNo");
		main.waitingMessageBox = box("Waiting Box");
		main.waitingMessageBoxCancelButton = button("Cancel", main.waitingMessageBox, "OnCancel");
		main.buyLaterMessageBox = box("Buy Box");
		main.buyLaterMessageBoxContent = label("Buy Message", main.buyLaterMessageBox, "");
		main.buyLaterMessageBoxBuyButton = button("Buy", main.buyLaterMessageBox, "OnBuy");
		main.buyLaterMessageBoxLaterButton = button("Later", main.buyLaterMessageBox, "OnLater");
	}

	private void buildKeyboard()
	{
		// Each key is a button named "Keyboard Key (x)" that sends OnKeyPressed and carries a
		// label with its text. The type command clicks keys by these names, so a character with no
		// key, such as a space, reports nothing hit.
		main.keyboardPanel = box("Keyboard");
		List<string> keys = new List<string>();
		for (char letter = 'a'; letter <= 'z'; letter++)
		{
			keys.Add(letter.ToString());
		}
		keys.Add("Shift");
		keys.Add("Back");
		foreach (string key in keys)
		{
			GameObject keyObject = button("Keyboard Key (" + key + ")", main.keyboardPanel, "OnKeyPressed");
			keyObject.AddComponent<UILabel>().text = key;
			// Only Shift gets an image button, and Main keeps it as keyboardShiftKey.
			if (key == "Shift")
			{
				main.keyboardShiftKey = keyObject;
				imageButton(keyObject, "keyButton");
			}
		}
	}

	private void buildGamePlay()
	{
		main.gamePlayPanel = create("Game Play", main.uiRoot, 0, 0);
		// The match panel and both triggers start off until a match begins.
		main.gamePlayPanel.SetActive(false);
		main.leftOrRightButton = create("LeftOrRight", main.gamePlayPanel, -400, -250);
		// 300 wide, so the arrows at x = -75 and x = 75 sit in the left and right halves.
		main.leftOrRightButton.AddComponent<BoxCollider>().size = new Vector3(300, 150, 1);
		LeftOrRightEventTrigger leftOrRight = main.leftOrRightButton.AddComponent<LeftOrRightEventTrigger>();
		leftOrRight.enabled = false;
		leftOrRight.leftArrow = imageButton(create("Left Arrow", main.leftOrRightButton, -75, 0), "leftArrow");
		leftOrRight.rightArrow = imageButton(create("Right Arrow", main.leftOrRightButton, 75, 0), "rightArrow");
		main.jumpButton = create("Jump", main.gamePlayPanel, 400, -250);
		main.jumpButton.AddComponent<BoxCollider>().size = new Vector3(150, 150, 1);
		JumpEventTrigger jump = main.jumpButton.AddComponent<JumpEventTrigger>();
		jump.enabled = false;
		jump.upArrow = imageButton(create("Up Arrow", main.jumpButton, 0, 0), "upArrow");
		main.player1Label = label("Player1 Label", main.gamePlayPanel, "");
		main.player2Label = label("Player2 Label", main.gamePlayPanel, "");
		main.player1Score = label("Player1 Score", main.gamePlayPanel, "");
		main.player2Score = label("Player2 Score", main.gamePlayPanel, "");
		main.winImage = create("Win Image", main.gamePlayPanel, 0, 0);
		main.winImage.SetActive(false);
		main.loseImage = create("Lose Image", main.gamePlayPanel, 0, 0);
		main.loseImage.SetActive(false);
	}

	/// <summary>
	/// Parenting happens before the position is set, so x and y are local to the parent. z is
	/// always 0.
	/// </summary>
	private static GameObject create(string name, GameObject parent, float x, float y)
	{
		GameObject gameObject = new GameObject(name);
		if (parent != null)
		{
			gameObject.transform.parent = parent.transform;
		}
		gameObject.transform.localPosition = new Vector3(x, y, 0);
		return gameObject;
	}

	private GameObject button(string name, GameObject parent, string functionName)
	{
		GameObject button = create(name, parent, 0, 0);
		// Every button gets a 200 by 60 collider, which is what makes hittable() accept it.
		button.AddComponent<BoxCollider>().size = new Vector3(200, 60, 1);
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = mainObject;
		message.functionName = functionName;
		return button;
	}

	private static GameObject label(string name, GameObject parent, string text)
	{
		GameObject label = create(name, parent, 0, 0);
		label.AddComponent<UILabel>().text = text;
		return label;
	}

	/// <summary>
	/// A box starts inactive and its TweenAlpha alpha starts at 0, so shown() is false until Main
	/// activates the box and plays the fade.
	/// </summary>
	private GameObject box(string name)
	{
		GameObject box = create(name, main.uiRoot, 0, 0);
		box.AddComponent<TweenAlpha>();
		box.SetActive(false);
		return box;
	}

	/// <summary>
	/// Normal and hover share one sprite, and pressed adds "Pressed". UIImageButton.OnPress swaps
	/// between them, and Describe's arrows line shows the result.
	/// </summary>
	private static GameObject imageButton(GameObject gameObject, string sprite)
	{
		UIImageButton image = gameObject.AddComponent<UIImageButton>();
		image.target = gameObject.AddComponent<UISprite>();
		image.target.spriteName = image.normalSprite = image.hoverSprite = sprite;
		image.pressedSprite = sprite + "Pressed";
		return gameObject;
	}

	/// <summary>
	/// Carries out one command, runs its frames and returns what the player sees.
	/// </summary>
	public string Run(string command)
	{
		// Runs of spaces are dropped, so words[0] is always the command word.
		string[] words = command.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return "";
		}
		// The text after the command word keeps its inner spaces, so "click Keyboard Key (a)"
		// finds the full name.
		string rest = command.Trim().Substring(words[0].Length).Trim();
		string reply = "";
		switch (words[0])
		{
			case "wait":
				float[] seconds = numbers(words);
				if (seconds == null || seconds.Length != 1)
				{
					return unreadable(command);
				}
				// 0.5 s gives 30 frames. A negative time gives none. The loop stops early once the
				// game asks to quit.
				int frames = (int)System.Math.Round(seconds[0] / FRAME_LENGTH);
				for (int i = 0; i < frames && !Application.quitRequested; i++)
				{
					Scene.RunFrame(FRAME_LENGTH);
				}
				// A wait returns straight away, without the extra frame that the other commands
				// run.
				return Describe();
			case "click":
				reply = click(rest);
				break;
			case "type":
				// Each letter is lowercased and clicked in turn, and every missed key adds its own
				// line to the reply.
				foreach (char letter in rest.ToLowerInvariant())
				{
					reply += click("Keyboard Key (" + letter + ")");
				}
				break;
			case "press":
			case "release":
			case "drag":
				reply = touch(words[0], rest);
				break;
			case "back":
				// The frame run at the end of Run lets the scripts see the key.
				Input.PressKey(KeyCode.Escape);
				break;
			case "pause":
				// This sends only pause = true, never a resume.
				mainObject.SendMessage("OnApplicationPause", true);
				break;
			case "peer":
				activity.addPeer(rest);
				break;
			case "device":
				// Only "device chord on|off" and "device wifi on|off" are accepted.
				if (words.Length != 3 || (words[1] != "chord" && words[1] != "wifi") || (words[2] != "on" && words[2] != "off"))
				{
					return unreadable(command);
				}
				if (words[1] == "chord")
				{
					activity.chordCompatible = words[2] == "on";
				}
				else
				{
					activity.wifiEnabled = words[2] == "on";
				}
				break;
			case "sync":
				float[] values = numbers(words);
				// 5 to 13 numbers means a time plus 4 to 12 values. The time is cut to an int, and
				// receiveSync fills the missing slots with 0.
				if (values == null || values.Length < 5 || values.Length > 13)
				{
					return unreadable(command);
				}
				float[] snapshot = new float[values.Length - 1];
				System.Array.Copy(values, 1, snapshot, 0, snapshot.Length);
				activity.receiveSync((int)values[0], snapshot);
				break;
			case "java":
				if (words.Length < 3)
				{
					return unreadable(command);
				}
				// The argument is everything after METHOD, spaces included. With no ARG it is an
				// empty string.
				UnityPlayer.UnitySendMessage(words[1], words[2], words.Length > 3 ? rest.Substring(rest.IndexOf(words[2]) + words[2].Length).Trim() : "");
				break;
			default:
				return unreadable(command);
		}
		// One frame lets the command take effect before the report.
		Scene.RunFrame(FRAME_LENGTH);
		return reply + Describe();
	}

	private static string unreadable(string command)
	{
		return "could not read: " + command + "\n" + COMMANDS + "\n";
	}

	/// <summary>
	/// The numbers after the command word, or null when one is not a number.
	/// </summary>
	private static float[] numbers(string[] words)
	{
		float[] values = new float[words.Length - 1];
		for (int i = 0; i < values.Length; i++)
		{
			// The invariant culture makes "0.5" parse the same on any locale. A command word alone
			// gives an empty array, which the callers reject by length.
			if (!float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
			{
				return null;
			}
		}
		return values;
	}

	/// <summary>
	/// A tap reaches only an active object with an enabled BoxCollider, as NGUI's raycast would.
	/// </summary>
	private static string click(string name)
	{
		GameObject target = GameObject.Find(name);
		if (!hittable(target))
		{
			return "nothing was hit at " + name + "\n";
		}
		// OnClick reaches the UIButtonMessage, which forwards its functionName to Main.
		target.SendMessage("OnClick");
		return "";
	}

	private static bool hittable(GameObject target)
	{
		BoxCollider collider = target == null ? null : target.GetComponent<BoxCollider>();
		// activeInHierarchy means a button inside an inactive panel or box cannot be hit.
		return collider != null && collider.enabled && target.activeInHierarchy;
	}

	/// <summary>
	/// A touch on a game button, left or right of the left/right button's centre or on the jump button.
	/// </summary>
	private string touch(string action, string side)
	{
		// "jump" targets the jump button. Any other side targets the left/right button, and a side
		// that is not left, right or jump is reported as nothing hit.
		GameObject target = side == "jump" ? main.jumpButton : main.leftOrRightButton;
		if ((side != "left" && side != "right" && side != "jump") || !hittable(target))
		{
			return "nothing was hit at " + side + "\n";
		}
		Vector3 center = target.transform.position;
		// Left is 50 units left of the centre, right is 50 units right, and jump is at the centre.
		float x = center.x + (side == "left" ? -50 : (side == "right" ? 50 : 0));
		UICamera.lastHit.point = new Vector3(x, center.y, 0);
		// The jump button sits at world (400, 750): local (400, -250) plus the UI root's 1000. Its
		// touch position is therefore (400 + width/2, -250 + height/2).
		UICamera.lastTouchPosition = new Vector2(x + Screen.width / 2, center.y - 1000 + Screen.height / 2);
		if (action == "drag")
		{
			// A drag sends a zero delta. Press sends true and release sends false.
			target.SendMessage("OnDrag", new Vector2(0, 0));
		}
		else
		{
			target.SendMessage("OnPress", action == "press");
		}
		return "";
	}

	/// <summary>
	/// What a player would see now, and the activity calls since the last print.
	/// </summary>
	public string Describe()
	{
		StringBuilder text = new StringBuilder();
		text.AppendLine(format("time {0:F2} s, timeScale {1}", Time.time, Time.timeScale));
		// An active menu panel overrides "match". If several are active, the last one in panelList
		// wins.
		string screen = main.gamePlayPanel.activeSelf ? "match" : "none";
		foreach (GameObject panel in main.panelList)
		{
			screen = panel.activeSelf ? panel.name : screen;
		}
		text.AppendLine("screen: " + screen);
		foreach (GameObject box in new[] { main.okMessageBox, main.yesNoMessageBox, main.waitingMessageBox, main.buyLaterMessageBox })
		{
			if (shown(box))
			{
				text.AppendLine("message box: " + box.name + " \"" + labels(box, null) + "\" " + buttons(box));
			}
		}
		if (shown(main.keyboardPanel))
		{
			// Key texts are printed without quotes, as in "a b ... Shift Back".
			text.AppendLine("keyboard: " + labels(main.keyboardPanel, null).Replace("\"", "") + (main.cursorCaret.activeSelf ? " (caret shown)" : ""));
		}
		// Labels in the listed boxes and the keyboard are skipped here because they are printed
		// above. Labels in hidden boxes are skipped by labels() itself.
		text.AppendLine("labels: " + labels(main.uiRoot, new[] { main.okMessageBox, main.yesNoMessageBox, main.buyLaterMessageBox, main.keyboardPanel }));
		if (main.winImage.activeInHierarchy || main.loseImage.activeInHierarchy)
		{
			text.AppendLine("result: " + (main.winImage.activeInHierarchy ? "win image" : "lose image"));
		}
		if (main.gamePlayPanel.activeSelf)
		{
			List<Player> players = this.players();
			for (int i = 0; i < players.Count; i++)
			{
				Player player = players[i];
				// Players are reported in the order players() returns them.
				text.AppendLine(format("player {0} ({1}): position {2}, velocity {3}, animation {4}", i + 1, player.gameObject.name, player.transform.position, player.rigidbody.velocity, player.transform.GetChild(0).gameObject.animation.currentClip));
			}
			text.AppendLine(format("ball: position {0}, {1}, {2}", ball.transform.position, ball.renderer.enabled ? "shown" : "hidden", ball.rigidbody.isKinematic ? "kinematic" : "moving"));
			LeftOrRightEventTrigger leftOrRight = main.leftOrRightButton.GetComponent<LeftOrRightEventTrigger>();
			text.AppendLine("arrows: " + leftOrRight.leftArrow.GetComponent<UISprite>().spriteName + " " + leftOrRight.rightArrow.GetComponent<UISprite>().spriteName + " " + main.jumpButton.GetComponent<JumpEventTrigger>().upArrow.GetComponent<UISprite>().spriteName);
		}
		text.AppendLine(format("ads: {0}, banner {1}, interstitial {2}, {3} shown", AdView.initialized ? "initialised" : "not initialised", AdView.bannerShown ? "shown" : "hidden", AdView.interstitialLoaded ? "loaded" : "not loaded", AdView.interstitialsShown));
		text.Append(calls());
		return text.ToString();
	}

	/// <summary>
	/// The players in the match, player 1 first.
	/// </summary>
	public List<Player> players()
	{
		List<Player> found = new List<Player>();
		foreach (Transform root in Scene.roots)
		{
			Player player = root.gameObject.GetComponent<Player>();
			// Destroyed objects may still be listed among the roots, so they are filtered out
			// here.
			if (player != null && !root.gameObject.destroyed)
			{
				found.Add(player);
			}
		}
		return found;
	}

	/// <summary>
	/// The activity's calls since the last print; a call made many times is counted, with its last arguments.
	/// </summary>
	private string calls()
	{
		List<string> names = new List<string>();
		Dictionary<string, int> counts = new Dictionary<string, int>();
		Dictionary<string, string> last = new Dictionary<string, string>();
		for (int i = printedCalls; i < activity.calls.Count; i++)
		{
			// record always writes "name(", so the text before the first '(' is the call name.
			string name = activity.calls[i].Substring(0, activity.calls[i].IndexOf('('));
			if (!counts.ContainsKey(name))
			{
				names.Add(name);
				counts[name] = 0;
			}
			counts[name]++;
			// Four calls getSync(0) to getSync(3) print as "activity: getSync(3) x4". Names keep
			// the order of their first call.
			last[name] = activity.calls[i];
		}
		// The next report starts after the calls printed now.
		printedCalls = activity.calls.Count;
		StringBuilder text = new StringBuilder();
		foreach (string name in names)
		{
			text.AppendLine("activity: " + last[name] + (counts[name] > 1 ? " x" + counts[name] : ""));
		}
		return text.ToString();
	}

	private static string labels(GameObject parent, GameObject[] skipped)
	{
		List<string> texts = new List<string>();
		// Passing false returns only labels on active objects.
		foreach (UILabel label in parent.GetComponentsInChildren<UILabel>(false))
		{
			bool skip = false;
			for (Transform part = label.transform; part != null; part = part.parent)
			{
				TweenAlpha fade = part.GetComponent<TweenAlpha>();
				// A label is skipped if any ancestor is in skipped, or if any ancestor with a
				// TweenAlpha is not shown.
				skip |= (skipped != null && System.Array.IndexOf(skipped, part.gameObject) >= 0) || (fade != null && !shown(part.gameObject));
			}
			if (!skip)
			{
				// With no skip list, only the texts are joined by spaces. Otherwise each label
				// becomes name "text" and the labels are joined by commas.
				texts.Add(skipped == null ? label.text : label.gameObject.name + " \"" + label.text + "\"");
			}
		}
		return string.Join(skipped == null ? " " : ", ", texts);
	}

	/// <summary>
	/// Active and not fading out: a fade-out sets the alpha to 0 at once and hides the object 0.2 s later.
	/// </summary>
	private static bool shown(GameObject box)
	{
		// This relies on the box having a TweenAlpha, which box() always adds.
		return box.activeSelf && box.GetComponent<TweenAlpha>().alpha > 0;
	}

	private static string buttons(GameObject box)
	{
		List<string> names = new List<string>();
		foreach (UIButtonMessage button in box.GetComponentsInChildren<UIButtonMessage>(false))
		{
			// Active buttons only, as in "[Yes] [No]".
			names.Add("[" + button.gameObject.name + "]");
		}
		return string.Join(" ", names);
	}

	private static string format(string pattern, params object[] args)
	{
		// The invariant culture prints decimals with a point: {0:F2} of 1.5 gives "1.50".
		return string.Format(CultureInfo.InvariantCulture, pattern, args);
	}
}
