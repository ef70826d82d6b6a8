/*
 * Runs the menus and matches of a two-player ball game. Four menu panels are shown through
 * switchPanelAndInit, and each panel sets a camera goal that LateUpdate eases toward every frame.
 * A match is keyed by playingId, which holds the frame count at StartPlay and 0 when idle; each
 * coroutine keeps a copy and quits once the copy no longer matches, so StopPlay cancels pending
 * set timers. Multiplayer work goes through calls on the Android activity, and replies come back
 * through the one-string handlers. Message boxes freeze Time.timeScale and turn off every UI
 * collider except their own buttons, and closing a box restores both.
 */
using System.Collections;
using UnityEngine;

public class Main : MonoBehaviour
{
	public enum CharacterType
	{
		Boy,
		Guy,
		Monkey,
		Turtle
	}
	
	public enum ControlType
	{
		AI,
		Input,
		Network
	}
	
	/// <summary>
	/// While false, the ad calls run and the link button alternates between its two roles.
	/// </summary>
	public static bool fullVersion = false;
	
	/// <summary>
	/// Flipped on every visit to panel 0; decides whether OnLink opens the website call or the buy
	/// box, and sets the button text to match.
	/// </summary>
	public static bool linkToWebsite = true;
	
	public static bool singlePlayerMode = true;
	
	/// <summary>
	/// Set in Start; every multiplayer, website and purchase call goes through this object, so it
	/// must be set before any of them runs.
	/// </summary>
	public static AndroidJavaObject activity = null;
	
	/// <summary>
	/// Restored by StopPlay, and the level the end-of-match fade in GameSetOver climbs toward.
	/// </summary>
	public static readonly float DEFAULT_BGM_VOLUME = 0.25f;
	
	/// <summary>
	/// Pose pairs: suffix 1 is the panel 0 camera pose and suffix 2 the panel 1 pose, while panels
	/// 2 and 3 use the slerp of the two at 0.33 and 0.66.
	/// </summary>
	private static readonly Quaternion camRigLocalQuat1 = new Quaternion(0.1411909f, 0.4384209f, -0.03503845f, 0.8869187f);
	
	private static readonly Quaternion camRigLocalQuat2 = new Quaternion(0.1448011f, -0.003392235f, 0.0146008f, 0.9893473f);
	
	private static readonly Vector3 camLocalPos1 = new Vector3(-0.03795303f, -0.1181456f, 0.8311881f);

	/// <summary>
	/// Not readonly because Update blends it once toward a second position for narrower screens.
	/// </summary>
	private static Vector3 camLocalPos2 = new Vector3(-0.03801395f, -0.003934731f, 0.7260996f);
	
	private static readonly Quaternion camLocalQuat1 = new Quaternion(-0.009834818f, -0.9965502f, -0.08198501f, -0.008334858f);
	
	private static readonly Quaternion camLocalQuat2 = new Quaternion(-0.01467179f, -0.9951019f, 0.09773634f, 0.002163428f);
	
	/// <summary>
	/// Indexed by the CharacterType value, so the order must match the enum.
	/// </summary>
	private static readonly string[] characterNameList = new string[] { "Fast Boy", "Big Guy", "Air Monkey", "Power Turtle" };
	
	private static readonly int MAX_PLAYER_NAME_LENGTH = 7;
	
	private static readonly float MAX_CAM_RIG_ROTATION_ANGLE_ON_PLAYING = 7.0f;
	
	/// <summary>
	/// The rig pose of panel 1 turned 7 degrees either way about the up axis; during play
	/// LateUpdate picks one by the side of the net the ball is on.
	/// </summary>
	private static readonly Quaternion camRigLocalQuat1OnPlaying = Quaternion.AngleAxis(MAX_CAM_RIG_ROTATION_ANGLE_ON_PLAYING, Vector3.up) * camRigLocalQuat2;
	
	private static readonly Quaternion camRigLocalQuat2OnPlaying = Quaternion.AngleAxis(-MAX_CAM_RIG_ROTATION_ANGLE_ON_PLAYING, Vector3.up) * camRigLocalQuat2;

	/// <summary>
	/// Spine poses that the two background characters swap between every 2 seconds, each one
	/// opposite the other.
	/// </summary>
	private static readonly Quaternion AnimSpineLocalQuat1 = new Quaternion(0.04892407f, -0.03097279f, -0.06446054f, 0.9962389f);
	
	private static readonly Quaternion AnimSpineLocalQuat2 = new Quaternion(0.1969773f, -0.04024136f, -0.05911945f, 0.9777962f);
	
	private static readonly float CAM_MOVE_SPEED_ON_NOT_PLAYING = 1.0f;
		
	private static readonly float CAM_MOVE_SPEED_ON_PLAYING = 0.7f;
	
	private static readonly float BOY_AND_GUY_ANIM_SPEED = 1.0f;
	
	/// <summary>
	/// Must equal the number of CharacterType values, since it drives the wraparound in
	/// changeCharacter and the random opponent pick.
	/// </summary>
	private static readonly int TOTAL_CHARACTER_NUM = 4;
	
	/// <summary>
	/// Turns player 2, spawned on the right, to face the left side of the court.
	/// </summary>
	public static readonly Quaternion FACING_LEFT_QUATERNION = Quaternion.AngleAxis(179.9f, Vector3.up);
	
	/// <summary>
	/// Court values are given for the left half only; the right half is found by negating x, as
	/// with player 2 at +7 and the mirrored serve.
	/// </summary>
	public static readonly float LEFT_WALL = -12.14f;
	
	public static readonly float LEFT_NET = -0.1f;
	
	public static readonly float LEFT_PLAYER_START_POS = -7.0f;
	
	public static readonly float BALL_START_YPOS = 5.0f;
	
	public static readonly float BALL_HIDE_YPOS = 20.0f;
	
	public static readonly float DEFAULT_SHADOW_YPOS = -12.72103f;
	
	public static readonly float SHADOW_ALPHA_FACTOR = 150.0f;
	
	public static readonly float BALL_SCALE_SIZE = 3.5f;
	
	/// <summary>
	/// A match ends when either score reaches exactly this value.
	/// </summary>
	private const int GAME_SET_SCORE = 7;
	
	public GameObject camRig;
	
	public GameObject cam;
	
	public GameObject uiRoot;
	
	public GameObject MenuPanelParent;
	
	public GameObject closeButton;
	
	public GameObject okMessageBox;
	
	public GameObject okMessageBoxContent;
	
	public GameObject okMessageBoxOkButton;
	
	public GameObject yesNoMessageBox;
	
	public GameObject yesNoMessageBoxContent;
	
	public GameObject yesNoMessageBoxYesButton;
	
	public GameObject yesNoMessageBoxNoButton;
	
	public GameObject waitingMessageBox;
	
	public GameObject waitingMessageBoxCancelButton;

	public GameObject buyLaterMessageBox;
	
	public GameObject buyLaterMessageBoxContent;
	
	public GameObject buyLaterMessageBoxBuyButton;
	
	public GameObject buyLaterMessageBoxLaterButton;
	
	public GameObject[] panelList;
	
	public GameObject keyboardPanel;
	
	public GameObject keyboardShiftKey;
	
	public GameObject linkButtonLabel;
	
	public GameObject cursorCaret;
	
	public GameObject[] characterSpriteList;
	
	public GameObject characterNameLabel;
	
	public GameObject nameEnterLabel;
	
	public GameObject nameEnterOKButton;
	
	public GameObject[] playerLabelList;
	
	public GameObject sandGlass;
	
	public GameObject opponentPlayerInfoPanel;

	public GameObject opponentPlayerInfoName;
	
	public GameObject backgroundBall;
	
	public GameObject backgroundHouse;
	
	public GameObject housePrefab;
	
	public GameObject boySpine;
	
	public GameObject guySpine;
	
	/// <summary>
	/// Filled on the first enableAllBoxColliders call, inactive objects included; colliders added
	/// under uiRoot later are not in it.
	/// </summary>
	private BoxCollider[] colliders;
	
	/// <summary>
	/// Next free slot in playerLabelList; reset to 0 by ClearPlayerList.
	/// </summary>
	private int playerLabelListNum;
	
	private CharacterType characterSelect = CharacterType.Boy;
	
	/// <summary>
	/// Set by each reply handler, and checked 2 seconds after a match request to detect that no
	/// reply came.
	/// </summary>
	private bool matchRequestResponseCame;
	
	private bool shiftKeyPressed;
	
	private bool boyAndGuyAnimFlip;

	public GameObject[] playerPrefabList;
	
	public GameObject ball;
	
	public GameObject[] backgroundPlayerList;
	
	public GameObject gamePlayPanel;
	
	public GameObject leftOrRightButton;
	
	public GameObject jumpButton;
	
	public GameObject player1Label;
	
	public GameObject player2Label;
	
	public GameObject player1Score;
	
	public GameObject player2Score;
	
	public GameObject winImage;
	
	public GameObject loseImage;
	
	/// <summary>
	/// Player 1 is always spawned on the left and player 2 on the right; playerNum decides which of
	/// them local touch input drives.
	/// </summary>
	private GameObject player1;
	
	private GameObject player2;
	
	private int score1 = 0;
	
	private int score2 = 0;
	
	/// <summary>
	/// Targets that LateUpdate eases the camera toward; only switchPanelAndInit changes them.
	/// </summary>
	private Quaternion goalCamRigLocalQuat = camRigLocalQuat1;

	private Vector3 goalCamLocalPos = camLocalPos1;

	private Quaternion goalCamLocalQuat = camLocalQuat1;

	/// <summary>
	/// Index into panelList of the panel shown now; starts at panel 0.
	/// </summary>
	private int menuPanelIndex;
	
	private bool zoomAdjusted;
	
	private string playerName;
	
	private string opponentPlayerName;
	
	/// <summary>
	/// 1 or 2; single player always uses 1, and in multiplayer OnSetPlayerNumber sets it.
	/// </summary>
	private int playerNum;
	
	private CharacterType characterType1;
	
	private CharacterType characterType2;
	
	private ControlType controlType1;
	
	private ControlType controlType2;
	
	/// <summary>
	/// 0 means no match; otherwise it holds Time.frameCount from StartPlay and serves as the
	/// match's id.
	/// </summary>
	private int playingId;
	
	/// <summary>
	/// Counter for RefreshPlayerList loops; each new loop takes the next value and older loops stop
	/// when they see it changed.
	/// </summary>
	private int refreshPlayerListId;
	
	IEnumerator Start()
	{
		// The camera starts at the panel 1 pose, and panel 0, opened 0.7 s later, moves its goal
		// to pose 1, so the camera glides across at startup.
		Application.targetFrameRate = 60;
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		activity = javaClass.GetStatic<AndroidJavaObject>("currentActivity");
		SetDouble(housePrefab, backgroundHouse);
		StartCoroutine(StartBoyGuyAnimation());
		camRig.transform.localRotation = camRigLocalQuat2;
		cam.transform.localPosition = camLocalPos2;
		cam.transform.localRotation = camLocalQuat2;
		if (!fullVersion)
		{
			AdView.initialize();
			// The coin flip is inverted straight away when panel 0 opens, which still leaves a
			// 50/50 start.
			linkToWebsite = Random.Range(0, 2) == 0 ? true : false;
		}
		audio.volume = 0.3f;
		yield return new WaitForSeconds(0.7f);
		switchPanelAndInit(0);
		// After 10 seconds the close button's anchor is set to run only once.
		yield return new WaitForSeconds(10.0f);
		closeButton.GetComponent<UIAnchor>().runOnlyOnce = true;
	}

	void Update()
	{
		if (!zoomAdjusted)
		{
			zoomAdjusted = true;
			// Runs once. t = (aspect - 1.6) / 0.1778, so a 16:9 screen (1.778) gives t = 1 and
			// keeps the position, while 16:10 (1.6) gives t = 0 and uses the fixed vector; Lerp
			// clamps t, so narrower screens also get the fixed vector.
			camLocalPos2 = Vector3.Lerp(new Vector3(-0.03753004f, 0.008733472f, 0.7684734f), camLocalPos2, ((float)Screen.width / Screen.height - 1.6f) / 0.177777779f);
		}
		// Slerping by deltaTime each frame eases toward the target and never sets a fixed
		// duration; the flag flips every 2 s before either spine arrives.
		boySpine.transform.localRotation = Quaternion.Slerp(boySpine.transform.localRotation, (boyAndGuyAnimFlip ? AnimSpineLocalQuat1 : AnimSpineLocalQuat2), BOY_AND_GUY_ANIM_SPEED * Time.deltaTime);
		guySpine.transform.localRotation = Quaternion.Slerp(guySpine.transform.localRotation, (boyAndGuyAnimFlip ? AnimSpineLocalQuat2 : AnimSpineLocalQuat1), BOY_AND_GUY_ANIM_SPEED * Time.deltaTime);
		// On Android the back button arrives as Escape; it is routed through the close button's
		// OnClick message.
		if (Input.GetKeyDown(KeyCode.Escape)) //if back button pressed
		{
			closeButton.SendMessage("OnClick");	
		}
	}

	void LateUpdate()
    {
        // With no match, the rig eases toward the panel goal.
        if (playingId == 0)
        {
            camRig.transform.localRotation = Quaternion.Slerp(camRig.transform.localRotation, goalCamRigLocalQuat, CAM_MOVE_SPEED_ON_NOT_PLAYING * Time.deltaTime);
        }
        else
        {
            float ballXPos = ball.transform.position.x;
            // Ball left of centre (x < 0) gives the +7 degree pose and right of centre the -7
            // degree pose; exactly 0 falls back to the panel goal.
            camRig.transform.localRotation = Quaternion.Slerp(camRig.transform.localRotation, (ballXPos < 0 ? camRigLocalQuat1OnPlaying : (ballXPos > 0 ? camRigLocalQuat2OnPlaying : goalCamRigLocalQuat)), CAM_MOVE_SPEED_ON_PLAYING * Time.deltaTime);
        }
        // Vector3.Slerp treats the positions as directions and blends their lengths, so the camera
        // moves on an arc and not a straight line.
        cam.transform.localPosition = Vector3.Slerp(cam.transform.localPosition, goalCamLocalPos, CAM_MOVE_SPEED_ON_NOT_PLAYING * Time.deltaTime);
        cam.transform.localRotation = Quaternion.Slerp(cam.transform.localRotation, goalCamLocalQuat, CAM_MOVE_SPEED_ON_NOT_PLAYING * Time.deltaTime);
    }
	
	/// <summary>
	/// Puts a copy of the prefab at the object's spot, as its child, with every triangle's winding
	/// reversed, so the mesh's inner faces get drawn too.
	/// </summary>
	private void SetDouble(GameObject prefab, GameObject instantiatedObject)
	{
		GameObject doubleObject = Instantiate(prefab, instantiatedObject.transform.position, instantiatedObject.transform.rotation) as GameObject;
		doubleObject.transform.parent = instantiatedObject.transform;
		doubleObject.name = "double";
		MeshFilter doubleMF = doubleObject.GetComponent<MeshFilter>();
		if (doubleMF == null)
		{
			doubleMF = doubleObject.GetComponentInChildren<MeshFilter>();
		}
		// MeshFilter.mesh gives an instance, so only this copy changes and the prefab's shared
		// mesh stays as it is.
		Mesh doubleMesh = doubleMF.mesh;
		int[] triangles = doubleMesh.triangles;
		// Swapping the first and third index of each triangle reverses its winding: (a, b, c)
		// becomes (c, b, a). RecalculateNormals then turns the normals to match.
		for (int i = 0; i < triangles.Length; i += 3)
		{
			int tempValue = triangles[i];
			triangles[i] = triangles[i + 2];
			triangles[i + 2] = tempValue;
		}
		doubleMesh.triangles = triangles;
		doubleMesh.RecalculateNormals();
	}

	void switchPanelAndInit(int newPanel)
	{
		// The new panel is activated before the old one is turned off; reopening the current panel
		// skips the turn-off and only reruns its setup.
		panelList[newPanel].SetActive(true);
		panelList[newPanel].GetComponent<UIPanel>().Refresh();
		if (menuPanelIndex != newPanel)
		{
			panelList[menuPanelIndex].SetActive(false);	
		}
		menuPanelIndex = newPanel;
		switch (newPanel)
		{
			// Panel 0 is the main menu. The keyboard and the opponent info close, and without the
			// full version the ad calls run and the link button changes role.
			case 0:
				goalCamRigLocalQuat = camRigLocalQuat1;
				goalCamLocalPos = camLocalPos1;
				goalCamLocalQuat = camLocalQuat1;
				OnHideKeyboard();
				StartCoroutine(fadeInOutMessageBox(opponentPlayerInfoPanel, false));
				if (!fullVersion)
				{
					AdView.showBanner(true);
					AdView.loadInterstitialAd();
					linkToWebsite = !linkToWebsite;
					UILabel linkButtonUILabel = linkButtonLabel.GetComponent<UILabel>();
					linkButtonUILabel.text = linkToWebsite ? "Visit BriroTor Studio" : "Buy Full Version";
				}
				break;
			// Panel 1 is character selection (changeCharacter refreshes it); in multiplayer the
			// opponent's name is shown.
			case 1:
				goalCamRigLocalQuat = camRigLocalQuat2;
				goalCamLocalPos = camLocalPos2;
				goalCamLocalQuat = camLocalQuat2;
				if (!fullVersion)
				{
					AdView.showBanner(false);
					AdView.showInterstitial();
				}
				if (!singlePlayerMode)
				{
					opponentPlayerInfoName.GetComponent<UILabel>().text = opponentPlayerName;
					StartCoroutine(fadeInOutMessageBox(opponentPlayerInfoPanel, true));
				}
				break;
			// Panel 2 is name entry. It calls stopChord on the activity and loads the saved name
			// from PlayerPrefs.
			case 2:
				goalCamRigLocalQuat = Quaternion.Slerp(camRigLocalQuat1, camRigLocalQuat2, 0.33f);
				goalCamLocalPos = Vector3.Slerp(camLocalPos1, camLocalPos2, 0.33f);
				goalCamLocalQuat = Quaternion.Slerp(camLocalQuat1, camLocalQuat2, 0.33f);
				activity.Call("stopChord", false);
				nameEnterLabel.GetComponent<UILabel>().text = PlayerPrefs.GetString("PlayerName");
				StartCoroutine(fadeInOutMessageBox(opponentPlayerInfoPanel, false));
				if (!fullVersion)
				{
					AdView.showBanner(false);
					AdView.showInterstitial();
				}
				break;
			// Panel 3 is the player list. Each visit starts a new refresh loop, which ends any
			// older one.
			case 3:
				goalCamRigLocalQuat = Quaternion.Slerp(camRigLocalQuat1, camRigLocalQuat2, 0.66f);
				goalCamLocalPos = Vector3.Slerp(camLocalPos1, camLocalPos2, 0.66f);
				goalCamLocalQuat = Quaternion.Slerp(camLocalQuat1, camLocalQuat2, 0.66f);
				OnHideKeyboard();
				StartCoroutine(RefreshPlayerList());
				StartCoroutine(fadeInOutMessageBox(opponentPlayerInfoPanel, false));
				if (!fullVersion)
				{
					AdView.loadInterstitialAd();
				}
				break;
		}
	}
	
	private void OnCloseOrBack()
	{
		// Back closes the top-most thing first: an open dialog, then the keyboard, and only then
		// moves between panels.
		if (waitingMessageBox.activeSelf)
		{
			OnCancel();
		}
		else if (okMessageBox.activeSelf)
		{
			OnOK();
		}
		else if (yesNoMessageBox.activeSelf)
		{
			OnNo();
		}
		else if (buyLaterMessageBox.activeSelf)
		{
			OnLater();
		}
		else if (keyboardPanel.activeSelf)
		{
			OnHideKeyboard();
		}
		else if (playingId == 0)
		{
			// Panel back steps: 1 goes to 0 in single player or, after leaving the multiplayer
			// game, to 3; 2 goes to 0 and 3 to 2; panel 0 asks to quit.
			switch (menuPanelIndex)
			{
				case 0:
					OnQuit();
					break;
				case 1:
					if (singlePlayerMode)
					{
						switchPanelAndInit(0);
					}
					else
					{
						activity.Call("stopMultiplayerGame", true);
						switchPanelAndInit(3);
					}
					break;
				case 2:
					switchPanelAndInit(0);
					break;
				case 3:
					switchPanelAndInit(2);
					break;
			}
		}
		else
		{
			// During a match only single player freezes time, since stopTime is singlePlayerMode
			// and a multiplayer match keeps running behind the box.
			showYesNoMessageBox("Do you want to quit match?", singlePlayerMode);
		}
	}
	
	/// <summary>
	/// Loops forever; WaitForSeconds uses scaled time, so the swing pauses while a box sets
	/// timeScale to 0.
	/// </summary>
	IEnumerator StartBoyGuyAnimation()
	{
		while (true)
		{
			boyAndGuyAnimFlip = true;
			yield return new WaitForSeconds(2.0f);
			boyAndGuyAnimFlip = false;
			yield return new WaitForSeconds(2.0f);	
		}
	}
	
	private void OnSinglePlayer()
	{
		singlePlayerMode = true;
		playerNum = 1;
		playerName = "Player";
		opponentPlayerName = "COM";
		switchPanelAndInit(1);
	}
	
	private void OnMultiPlayer()
	{
		// Multiplayer stops here unless the activity reports that its peer service is supported.
		if (!activity.Call<bool>("isChordCompatible"))
		{
			showOKMessageBox("Only Android 4.0 or above Samsung devices are able to play multi player mode.");
			return;
		}
		singlePlayerMode = false;
		switchPanelAndInit(2);
	}
	
	private void OnLink()
	{
		if (linkToWebsite)
		{
			activity.Call("openWebsite");
		}
		else
		{
			showBuyLaterMessageBox("The full version have no ads. It will be helpful if you buy the full version.");
		}
	}
	
	private void OnQuit()
	{
		showYesNoMessageBox("Do you want to quit game?");
	}
	
	private void OnRightCharacter()
	{
		changeCharacter(1);
	}
	
	private void OnLeftCharacter()
	{
		changeCharacter(TOTAL_CHARACTER_NUM - 1);
	}
	
	private void changeCharacter(int offset)
	{
		CharacterType oldValue = characterSelect;
		// Moves with wraparound: offset 1 steps forward, and offset 3 equals -1 mod 4, so from Boy
		// (0) it goes to (0 + 3) % 4 = 3, Turtle.
		characterSelect = (CharacterType)(((int)characterSelect + offset) % TOTAL_CHARACTER_NUM);
		// The new sprite is turned on and the panel refreshed before the old sprite is turned off.
		characterSpriteList[(int)characterSelect].SetActive(true);
		panelList[1].GetComponent<UIPanel>().Refresh();
		characterSpriteList[(int)oldValue].SetActive(false);
		UILabel nameLabelText = characterNameLabel.GetComponent<UILabel>();
		nameLabelText.text = characterNameList[(int)characterSelect];
	}
	
	private void OnSelectCharacter()
	{
		if (singlePlayerMode)
		{
			characterType1 = characterSelect;
			controlType1 = ControlType.Input;
			// Random.Range with int bounds excludes the maximum, so the opponent is any of types 0
			// to 3, the player's own type included.
			characterType2 = (CharacterType)Random.Range(0, TOTAL_CHARACTER_NUM);
			controlType2 = ControlType.AI;
			StartPlay();
		}
		else
		{
			// In multiplayer the waiting box holds until OnStartMultiPlay brings the opponent's
			// choice, or Cancel sends -1.
			showWaitingMessageBox();
			activity.Call("setGameCharacter", (int)characterSelect);
		}
	}
	
	private void OnShowKeyboard()
	{
		// An empty name turns shift on, so the first letter comes out upper case, and shows the
		// caret.
		if (nameEnterLabel.GetComponent<UILabel>().text.Length == 0)
		{
			if (!shiftKeyPressed)
			{
				ToggleShiftKey();
			}
			cursorCaret.SetActive(true);
		}
		else
		{
			cursorCaret.SetActive(false);
		}
		StartCoroutine(fadeInOutMessageBox(keyboardPanel, true));
	}
	
	private void OnHideKeyboard()
	{
		cursorCaret.SetActive(false);
		StartCoroutine(fadeInOutMessageBox(keyboardPanel, false));
	}
	
	private void OnKeyPressed(GameObject gameObject)
	{
		// The key comes from the button's object name by dropping a fixed 14-character prefix and
		// the last character, so key buttons must follow that naming; ToggleShiftKey changes only
		// label text, so this still reads the name.
		string character = gameObject.name.Substring(14, gameObject.name.Length - 15);
		switch (character)
		{
			case "Shift":
				ToggleShiftKey();
				break;
			case "Back":
				// Deleting the last character returns to the empty-name state: shift back on and
				// the caret visible.
				int letterNumber = nameEnterLabel.GetComponent<UILabel>().text.Length;
				if (letterNumber > 0)
				{
					nameEnterLabel.GetComponent<UILabel>().text = nameEnterLabel.GetComponent<UILabel>().text.Substring(0, letterNumber - 1);
				}
				if (letterNumber == 1)
				{
					if (!shiftKeyPressed)
					{
						ToggleShiftKey();
					}
					cursorCaret.SetActive(true);
				}
				break;
			default:
				// Input past 7 characters is ignored. Shift drops after the first character, so
				// only the first letter is capitalised by default.
				if (nameEnterLabel.GetComponent<UILabel>().text.Length < MAX_PLAYER_NAME_LENGTH)
				{
					nameEnterLabel.GetComponent<UILabel>().text += shiftKeyPressed ? character.ToUpper() : character;
					if (nameEnterLabel.GetComponent<UILabel>().text.Length == 1)
					{
						if (shiftKeyPressed) ToggleShiftKey();
					}
					cursorCaret.SetActive(false);
				}
				break;
		}
	}
	
	private void ToggleShiftKey()
	{
		shiftKeyPressed = !shiftKeyPressed;
		// The true argument includes inactive children, so every label on the keyboard changes
		// case.
		UILabel[] letterButton = keyboardPanel.GetComponentsInChildren<UILabel>(true);
		foreach (UILabel letter in letterButton)
		{
			letter.text = shiftKeyPressed ? letter.text.ToUpper() : letter.text.ToLower();
		}
		// Normal, hover and current sprite are all set, so the shift key looks pressed at once and
		// stays that way on hover.
		keyboardShiftKey.GetComponent<UIImageButton>().normalSprite = shiftKeyPressed ? "keyButtonPressed" : "keyButton";
		keyboardShiftKey.GetComponent<UIImageButton>().hoverSprite = shiftKeyPressed ? "keyButtonPressed" : "keyButton";
		keyboardShiftKey.GetComponent<UIImageButton>().target.spriteName = shiftKeyPressed ? "keyButtonPressed" : "keyButton";
	}
	
	private void OnNameEnterOK()
	{
		string name = nameEnterLabel.GetComponent<UILabel>().text;
		if (name.Length <= 0)
		{
			showOKMessageBox("Please enter your name.");
		}
		else
		{
			playerName = name;
			// The name is saved before the service starts, so panel 2 loads it next time even when
			// Wi-Fi fails.
			PlayerPrefs.SetString("PlayerName", playerName);
			// Set player name in java code
			activity.Call("setPlayerName", playerName);
			// Start chord service
            int ret = activity.Call<int>("startChord");
            // Only a return of 0 from startChord counts as success.
            if (ret == 0)
			{
				switchPanelAndInit(3);
			}
			else
			{
				showOKMessageBox("Please enable Wi-Fi network to play.");
			}
		}
	}
	
	private void OnPlayerNameReceived(string name)
	{
		sandGlass.SetActive(false);
		// Names arrive one at a time and fill the slots in order; names past the last slot are
		// dropped.
		if (playerLabelListNum < playerLabelList.Length)
		{
			playerLabelList[playerLabelListNum].GetComponent<UILabel>().text = name;
			playerLabelListNum++;
		}
	}
	
	/// <summary>
	/// The first refresh comes 10 s after the panel opens. The loop ends once the player leaves
	/// panel 3, a match starts or the panel is opened again, which starts a new loop.
	/// </summary>
	IEnumerator RefreshPlayerList()
	{
		// Taking a new id here makes any earlier loop fail its id check at its next wake-up and
		// end.
		int currentRefreshPlayerListId = ++refreshPlayerListId;
		yield return new WaitForSeconds(10.0f);
		while (menuPanelIndex == 3 && playingId == 0 && currentRefreshPlayerListId == refreshPlayerListId)
		{
			ClearPlayerList();
			activity.Call<bool>("refreshPlayerList");
			yield return new WaitForSeconds(10.0f);	
		}
	}

	private void ClearPlayerList()
	{
		// Empties every slot and shows the sand glass until OnPlayerNameReceived brings the first
		// name.
		foreach (GameObject playerLabel in playerLabelList)
		{
			playerLabel.GetComponent<UILabel>().text = string.Empty;
		}
		playerLabelListNum = 0;
		sandGlass.SetActive(true);
	}

	private void OnOpponentPlayer1Selected()
	{
		StartCoroutine(OnOpponentPlayerSelected(0));
	}

	private void OnOpponentPlayer2Selected()
	{
		StartCoroutine(OnOpponentPlayerSelected(1));
	}
	
	private void OnOpponentPlayer3Selected()
	{
		StartCoroutine(OnOpponentPlayerSelected(2));
	}

	private void OnOpponentPlayer4Selected()
	{
		StartCoroutine(OnOpponentPlayerSelected(3));
	}

	/// <summary>
	/// Requests a match with the name in the chosen slot; an empty slot does nothing. If no reply
	/// handler sets matchRequestResponseCame within 2 seconds, the request is stopped and an error
	/// shown.
	/// </summary>
	private IEnumerator OnOpponentPlayerSelected(int index)
	{
		string playerName = playerLabelList[index].GetComponent<UILabel>().text;
		if (playerName.Length <= 0)
		{
			yield break;
		}
		matchRequestResponseCame = false;
		if (!activity.Call<bool>("requestMatch", playerName))
		{
			showOKMessageBox("Failed to request match. Please try later.");
			yield break;
		}
		yield return new WaitForSeconds(2.0f);
		if (!matchRequestResponseCame)
		{
			showOKMessageBox("Failed to request match. Please try later.");
			activity.Call("stopRequestMatch");
		}
	}
	
	private void OnRequestDenied()
	{
		matchRequestResponseCame = true;
		showOKMessageBox("Failed to request match. Please try later.");
	}
	
	private void OnNetworkProtocolMismatch()
	{
		matchRequestResponseCame = true;
		showOKMessageBox("Game version mismatch. Please update and try again.");
	}
	
	private void OnStartMultiplayerCharacterSelection(string opponentPlayerName)
	{
		// Each reply handler sets the flag, so the pending timeout in OnOpponentPlayerSelected
		// does not show a second error.
		matchRequestResponseCame = true;
		ClearPlayerList();
		this.opponentPlayerName = opponentPlayerName;
		switchPanelAndInit(1);
	}
	
	/// <summary>
	/// Non-numeric input leaves playerNum at 0, since TryParse writes 0 on failure.
	/// </summary>
	private void OnSetPlayerNumber(string playerNumberString)
	{
		if (!int.TryParse(playerNumberString, out playerNum))
		{
			return;
		}
	}
	
	private void OnStartMultiPlay(string opponentCharacterTypeString)
	{
		hideWaitingMessageBox();
		StartCoroutine(fadeInOutMessageBox(opponentPlayerInfoPanel, false));
		int opponentCharacterType;
		// A non-numeric character type leaves the box closed and no match started.
		if (!int.TryParse(opponentCharacterTypeString, out opponentCharacterType))
		{
			return;
		}
		// The local player takes the left slot as player 1 or the right slot as player 2, and the
		// opponent fills the other slot with network control.
		if (playerNum == 1)
		{
			characterType1 = characterSelect;
			controlType1 = ControlType.Input;
			characterType2 = (CharacterType)opponentCharacterType;
			controlType2 = ControlType.Network;
		}
		else
		{
			characterType1 = (CharacterType)opponentCharacterType;
			controlType1 = ControlType.Network;
			characterType2 = characterSelect;
			controlType2 = ControlType.Input;
		}
		StartPlay();
	}
	
	private void StartPlay()
	{
		// A frame count marks this match, so coroutines from an earlier match can tell they are
		// stale.
		playingId = Time.frameCount;
		panelList[menuPanelIndex].SetActive(false);
		player1 = (GameObject)Instantiate(playerPrefabList[(int)characterType1], new Vector3(LEFT_PLAYER_START_POS, 0.94f, 0.0f), Quaternion.identity);
		player2 = (GameObject)Instantiate(playerPrefabList[(int)characterType2], new Vector3(-LEFT_PLAYER_START_POS, 0.94f, 0.0f), FACING_LEFT_QUATERNION);
		backgroundPlayerList[(int)CharacterType.Turtle].SetActive(false);
		backgroundPlayerList[(int)characterType1].SetActive(false);
		backgroundPlayerList[(int)characterType2].SetActive(false);
		backgroundBall.SetActive(false);
		player1.SendMessage("setNumber", 1);
		player2.SendMessage("setNumber", 2);
		player1.SendMessage("setCharacterType", characterType1);
		player2.SendMessage("setCharacterType", characterType2);
		player1.SendMessage("setControlType", controlType1);
		player2.SendMessage("setControlType", controlType2);
		gamePlayPanel.SetActive(true);
		// Labels follow court sides: the left label always belongs to player 1, whoever is local.
		player1Label.GetComponent<UILabel>().text = playerNum == 1 ? playerName : opponentPlayerName;
		player2Label.GetComponent<UILabel>().text = playerNum == 1 ? opponentPlayerName : playerName;
		player1Score.GetComponent<UILabel>().text = score1.ToString();
		player2Score.GetComponent<UILabel>().text = score2.ToString();
		
		JumpEventTrigger jumpEventTrigger = jumpButton.GetComponent<JumpEventTrigger>();
		// Touch buttons drive only the local player, the same one GetInputPlayer returns.
		jumpEventTrigger.SetInputPlayer(playerNum == 1 ? player1 : player2);
		jumpEventTrigger.enabled = true;
		LeftOrRightEventTrigger leftOrRightEventTrigger = leftOrRightButton.GetComponent<LeftOrRightEventTrigger>();
		leftOrRightEventTrigger.SetInputPlayer(playerNum == 1 ? player1 : player2);
		leftOrRightEventTrigger.enabled = true;
		
		StartCoroutine(StartGameSet(1));
	}
	
	private void StopPlay()
	{
		// Returns early when no match runs, so the several exit paths can all call it.
		if (playingId == 0)
		{
			return;
		}
		playingId = 0;
		winImage.SetActive(false);
		loseImage.SetActive(false);
		// Undoes the silent BGM and hidden buttons from the end of GameSetOver.
		cam.GetComponent<AudioSource>().volume = DEFAULT_BGM_VOLUME;
		leftOrRightButton.SetActive(true);
		jumpButton.SetActive(true);
		if (!fullVersion)
		{
			AdView.showBanner(false);
		}
		if (!singlePlayerMode)
		{
			activity.Call("resetMultiplayerCharacterType");
		}
		gamePlayPanel.SetActive(false);
		JumpEventTrigger jumpEventTrigger = jumpButton.GetComponent<JumpEventTrigger>();
		jumpEventTrigger.enabled = false;
		jumpEventTrigger.SetInputPlayer(null);
		LeftOrRightEventTrigger leftOrRightEventTrigger = leftOrRightButton.GetComponent<LeftOrRightEventTrigger>();
		leftOrRightEventTrigger.enabled = false;
		leftOrRightEventTrigger.SetInputPlayer(null);
		// The ball is told to clear its set before the players are destroyed; scores reset so the
		// next StartPlay shows 0 - 0.
		ball.SendMessage("CleanGameSet");
		DestroyObject(player1);
		player1 = null;
		DestroyObject(player2);
		player2 = null;
		score1 = 0;
		score2 = 0;
		foreach (GameObject backgroundPlayer in backgroundPlayerList)
		{
			backgroundPlayer.SetActive(true);
		}
		backgroundBall.SetActive(true);
	}
	
	/// <summary>
	/// Runs one serve: the AI stands still for 3 s, the ball is placed, and after 1 more second the
	/// AI moves. Each wait is followed by a playingId check, so a stopped match ends the coroutine.
	/// </summary>
	IEnumerator StartGameSet(int turnNumber)
	{
		player1.SendMessage("enableAIMoving", false);
		player2.SendMessage("enableAIMoving", false);
		int currentPlayingId = playingId;
		yield return new WaitForSeconds(3.0f);
		if (currentPlayingId != playingId)
		{
			yield break;
		}
		// Keeps the serve off the outer quarters of a half: margin = (-0.1 + 12.14) * 0.25 = 3.01,
		// so xPos is between -9.13 and -3.11.
		float serveMargin = (LEFT_NET - LEFT_WALL) * 0.25f;
		float xPos = Random.Range(LEFT_WALL + serveMargin, LEFT_NET - serveMargin);
		// Only single player or the serving peer moves the ball; turn 1 serves on the left
		// (negative x), turn 2 is mirrored to the right.
		if (singlePlayerMode || playerNum == turnNumber)
		{
			ball.transform.rotation = Quaternion.Euler(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
			ball.transform.position = new Vector3((turnNumber == 1 ? 1 : -1) * xPos, BALL_START_YPOS, 0.0f);
		}
		ball.SendMessage("PrepareGameSet");
		yield return new WaitForSeconds(1.0f);
		if (currentPlayingId != playingId)
		{
			yield break;
		}
		player1.SendMessage("enableAIMoving", true);
		player2.SendMessage("enableAIMoving", true);
	}
	
	IEnumerator GameSetOver(int number)
	{
		// The ball reports a set 0.5 s after it lands, so the match may have stopped meanwhile.
		if (playingId == 0)
		{
			yield break;
		}
		// number is the side that won the set; that side also serves next through
		// StartGameSet(number).
		if (number == 1)
		{
			score1++;
		}
		else
		{
			score2++;
		}
		audio.Play();
		player1Score.GetComponent<UILabel>().text = score1.ToString();
		player2Score.GetComponent<UILabel>().text = score2.ToString();
		if (score1 == GAME_SET_SCORE || score2 == GAME_SET_SCORE)
		{
			int currentPlayingId = playingId;
			yield return new WaitForSeconds(0.5f);
			if (currentPlayingId != playingId)
			{
				yield break;
			}
			leftOrRightButton.SendMessage("OnPress", false);
			leftOrRightButton.SetActive(false);
			jumpButton.SendMessage("OnPress", false);
			jumpButton.SetActive(false);
			if (!fullVersion)
			{
				AdView.showBanner(true);
			}
			AudioSource bgm = cam.GetComponent<AudioSource>();
			bgm.volume = 0;
			GameObject resultImage;
			// The local side wins when "player 1 leads" matches "local is player 1"; with
			// playerNum 2 and score 3 - 7, false == false gives the win image.
			if ((score1 > score2) == (playerNum == 1))
			{
				resultImage = winImage;
			}
			else
			{
				resultImage = loseImage;
			}
			resultImage.SetActive(true);
			yield return new WaitForSeconds(4.0f);
			if (currentPlayingId != playingId)
			{
				yield break;
			}
			// Fades the BGM back in over 20 steps of 0.05 s, reaching 19 * 0.05 * 0.25 = 0.2375;
			// StopPlay then sets the full 0.25.
			for (int i = 0; i < 20; i++)
			{
				yield return new WaitForSeconds(0.05f);
				if (currentPlayingId != playingId)
				{
					yield break;
				}
				bgm.volume = i * 0.05f * DEFAULT_BGM_VOLUME;
			}
			StopPlay();
			// After the match the game returns to character selection, with scores reset by
			// StopPlay.
			switchPanelAndInit(1);
		}
		else
		{
			StartCoroutine(StartGameSet(number));
		}
	}
	
	public GameObject GetInputPlayer()
	{
		// Returns the player object local input controls, chosen by playerNum.
		return playerNum == 1 ? player1 : player2;
	}
	
	private void OnApplicationPause()
	{
		// Pausing the app closes any yes/no box without acting on it.
		if (yesNoMessageBox.activeSelf)
		{
			OnNo();
		}
		if (!singlePlayerMode)
		{
			// A multiplayer session on character select, the player list, or in a match is left
			// and the game returns to name entry.
			if (menuPanelIndex == 1 || menuPanelIndex == 3 || playingId != 0)
			{
				activity.Call("stopMultiplayerGame", true);
				StopPlay();
				switchPanelAndInit(2);
			}
		}
	}
	
	private void OnOpponentLeft()
	{
		hideWaitingMessageBox();
		StopPlay();
		showOKMessageBox("Opponent player has left the game.");
		// Losing the opponent returns to the player list, while a network error returns to name
		// entry.
		switchPanelAndInit(3);
	}
	
	private void OnNetworkError()
	{
		hideWaitingMessageBox();
		StopPlay();
		showOKMessageBox("Network disconnected or connectivity is low");
		switchPanelAndInit(2);
	}
	
	private void OnOK()
	{
		// Time is restored before the fade-out starts, since its 0.2 s wait uses scaled time and
		// would stall at timeScale 0.
		Time.timeScale = 1;
		enableAllBoxColliders(true);
		StartCoroutine(fadeInOutMessageBox(okMessageBox, false));
		activity.Call("showingMessageBox", false);
	}
	
	private void OnYes()
	{
		Time.timeScale = 1;
		enableAllBoxColliders(true);
		StartCoroutine(fadeInOutMessageBox(yesNoMessageBox, false));
		if (playingId == 0)
		{
			// With no match running, Yes quits the app; during a match it ends the match and
			// returns to the main menu.
			Application.Quit();
		}
		else
		{
			if (!singlePlayerMode)
			{
				activity.Call("stopMultiplayerGame", true);
			}
			StopPlay();
			switchPanelAndInit(0);
		}
	}
	
	private void OnNo()
	{
		Time.timeScale = 1;
		enableAllBoxColliders(true);
		StartCoroutine(fadeInOutMessageBox(yesNoMessageBox, false));
	}
	
	private void OnCancel()
	{
		// -1 withdraws the character choice sent from OnSelectCharacter.
		activity.Call("setGameCharacter", -1);
		hideWaitingMessageBox();
	}

	private void OnBuy()
	{
		Time.timeScale = 1;
		enableAllBoxColliders(true);
		StartCoroutine(fadeInOutMessageBox(buyLaterMessageBox, false));
		activity.Call("buyFullVersion");
	}
	
	private void OnLater()
	{
		Time.timeScale = 1;
		enableAllBoxColliders(true);
		StartCoroutine(fadeInOutMessageBox(buyLaterMessageBox, false));
	}

	private void showOKMessageBox(string content)
	{
		// All colliders are turned off, then only this box's button is turned back on, so input
		// reaches nothing else while the box is open.
		Time.timeScale = 0;
		enableAllBoxColliders(false);
		okMessageBoxOkButton.GetComponent<BoxCollider>().enabled = true;
		okMessageBoxContent.GetComponent<UILabel>().text = content;
		StartCoroutine(fadeInOutMessageBox(okMessageBox, true));
		activity.Call("showingMessageBox", true);
	}
	
	private void showYesNoMessageBox(string content, bool stopTime = true)
	{
		if (stopTime)
		{
			Time.timeScale = 0;
		}
		enableAllBoxColliders(false);
		yesNoMessageBoxYesButton.GetComponent<BoxCollider>().enabled = true;
		yesNoMessageBoxNoButton.GetComponent<BoxCollider>().enabled = true;
		yesNoMessageBoxContent.GetComponent<UILabel>().text = content;
		StartCoroutine(fadeInOutMessageBox(yesNoMessageBox, true));
	}
	
	private void showBuyLaterMessageBox(string content, bool stopTime = true)
	{
		if (stopTime)
		{
			Time.timeScale = 0;
		}
		enableAllBoxColliders(false);
		buyLaterMessageBoxBuyButton.GetComponent<BoxCollider>().enabled = true;
		buyLaterMessageBoxLaterButton.GetComponent<BoxCollider>().enabled = true;
		buyLaterMessageBoxContent.GetComponent<UILabel>().text = content;
		StartCoroutine(fadeInOutMessageBox(buyLaterMessageBox, true));
	}
	
	private void showWaitingMessageBox()
	{
		Time.timeScale = 0;
		enableAllBoxColliders(false);
		waitingMessageBoxCancelButton.GetComponent<BoxCollider>().enabled = true;
		StartCoroutine(fadeInOutMessageBox(waitingMessageBox, true));
	}
	
	/// <summary>
	/// Sets the enabled flag of every cached collider, box buttons included, which is why each show
	/// method re-enables its own buttons afterward.
	/// </summary>
	private void enableAllBoxColliders(bool enable)
	{
		if (colliders == null)
		{
			colliders = uiRoot.GetComponentsInChildren<BoxCollider>(true);
		}
		foreach (BoxCollider collider in colliders)
		{
			collider.enabled = enable;
		}
	}
	
	private void hideWaitingMessageBox()
	{
		// Does nothing unless the box is open, so the network handlers can call it freely.
		if (waitingMessageBox.activeSelf)
		{
			Time.timeScale = 1;
			enableAllBoxColliders(true);
			StartCoroutine(fadeInOutMessageBox(waitingMessageBox, false));
		}
	}

	private IEnumerator fadeInOutMessageBox(GameObject gameObject, bool fadeIn)
	{
		// Returns at once if the object is already in the requested state. A fade-out runs the
		// tween in reverse and deactivates the object 0.2 s of scaled time later.
		if (gameObject.activeSelf == fadeIn) yield break;
		if (fadeIn) gameObject.SetActive(true);
		TweenAlpha tweenAlpha = gameObject.GetComponent<TweenAlpha>();
		tweenAlpha.Play(fadeIn);
		if (!fadeIn)
		{
			yield return new WaitForSeconds(0.2f);
			gameObject.SetActive(false);
		}
	}
}
