using UnityEngine;
using System.Collections;

/// <summary>
/// 비치발리볼 볼이 따르는 물리 법칙 등을 규정하는 클래스
/// </summary>
public class Ball : MonoBehaviour {
	/// <summary>
	/// 게임의 본체
	/// </summary>
	public GameObject main;
	/// <summary>
	/// 볼의 그림자 오브젝트
	/// </summary>
	public GameObject shadow;
	
	/// <summary>
	/// 좌측 벽면 - 볼 범위
	/// </summary>
	private float leftRange;
	/// <summary>
	/// 네트 기둥 - 볼 범위 (왼쪽)
	/// </summary>
	private float middleLeftRange;
	/// <summary>
	/// 네트 기둥 - 볼 범위 (오른쪽)
	/// </summary>
	private float middleRightRange;
	/// <summary>
	/// 우측 벽면 - 볼 범위
	/// </summary>
	private float rightRange;
	/// <summary>
	/// 네트 기둥 - 볼 범위 (높이)
	/// </summary>
	private float middleRangeHeight;

	private Color tempColor;
	
	/// <summary>
	/// 볼이 천천히 커짐
	/// </summary>
	private static readonly float SCALE_UP_SPEED = 2.0F;
	/// <summary>
	/// 볼이 천천히 작아짐
	/// </summary>
	private static readonly float SCALE_DOWN_SPEED = 12.0F;
	private static readonly float DEFAULT_SHADOW_SCALE = 250.00F;
	/// <summary>
	/// 기본 볼의 사이즈
	/// </summary>
	private static readonly Vector3 DEFAULT_SCALE = new Vector3(Main.BALL_SCALE_SIZE,Main.BALL_SCALE_SIZE,Main.BALL_SCALE_SIZE);

	/// <summary>
	/// 그림자의 스케일
	/// </summary>
	private Vector3 shadowScale = new Vector3();

	private Vector3 tempPosition;
	
	/// <summary>
	/// 게임 중이면 true
	/// </summary>
	private bool defaultScale;

	void Start() {
		Bounds colliderBounds = GetComponent<SphereCollider>().bounds;
		// The right bounds mirror the left ones around x = 0, which assumes the court is centred
		// on the origin.
		leftRange = Main.LEFT_WALL + colliderBounds.size.x*0.2F;
		middleLeftRange = -colliderBounds.size.x/3.0F;
		middleRightRange = -middleLeftRange;
		rightRange = -leftRange;
		// Clamp height is the net's collider height plus half the ball's height, so the net block
		// applies only while the ball's centre is below the top of the net plus its radius.
		middleRangeHeight = GameObject.Find("Net").GetComponent<BoxCollider>().bounds.size.y + colliderBounds.size.y/2.0F;
	}

	void Update() {
		//프리징 방지하기 위해 살짝 건들여준다.
		rigidbody.WakeUp();
		// 경계선 넘어가지 못하도록!
		if (transform.position.x < leftRange) {
			tempPosition = transform.position;
			tempPosition.x = leftRange;
			transform.position = tempPosition;
		}
		else if (transform.position.x > rightRange) {
			tempPosition = transform.position;
			tempPosition.x = rightRange;
			transform.position = tempPosition;
		}
		else if (transform.position.y < middleRangeHeight) {
			if (transform.position.x > middleLeftRange && transform.position.x < middleRightRange) {
				// Inside the net band, the ball is pushed out to whichever side edge is closer, so
				// it can never sit inside or pass under the net top.
				if (transform.position.x - middleLeftRange > middleRightRange - transform.position.x) {
					tempPosition = transform.position;
					tempPosition.x = middleRightRange;
					transform.position = tempPosition;
				} else {
					tempPosition = transform.position;
					tempPosition.x = middleLeftRange;
					transform.position = tempPosition;
				}
			}
		}

		//볼 스케일, 그림자, 점멸
		transform.localScale = Vector3.Slerp(transform.localScale, 
		                                     defaultScale? 
		                                     		(DEFAULT_SCALE):
		                                     		(Vector3.zero), 
		                                     (defaultScale?
		                                     		(SCALE_UP_SPEED):
		                                     		(SCALE_DOWN_SPEED))*Time.deltaTime);
		tempPosition = transform.position;
		float yPos = tempPosition.y - Main.DEFAULT_SHADOW_YPOS;
		yPos *= yPos;
		// Shadow width is the ball's scale times 250 divided by the squared height above the
		// shadow plane, so doubling the height quarters the shadow. At that plane yPos is zero and
		// the division yields infinity.
		shadowScale.x = shadowScale.z = transform.localScale.x * DEFAULT_SHADOW_SCALE/yPos;
		shadow.transform.localScale = shadowScale;
		tempPosition.y = Main.DEFAULT_SHADOW_YPOS;
		shadow.transform.localPosition = tempPosition;
		tempColor = shadow.renderer.material.color;
		// Alpha uses the same squared height, so the shadow fades as the ball rises.
		tempColor.a = Main.SHADOW_ALPHA_FACTOR/yPos;
		shadow.renderer.material.color = tempColor;
	}

	private void PrepareGameSet() {
		renderer.enabled = true;
		defaultScale = true;
		shadow.renderer.enabled = true;
	}

	private void CleanGameSet() {
		// Once the renderer is off, later calls return at once, so the reset runs only once.
		if (!renderer.enabled) {//CleanGameSet은 2번 불리므로 걍 무시해줌.
			return;
		}
		if (!rigidbody.isKinematic) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.isKinematic = true;
		}
		renderer.enabled = false;
		defaultScale = false;
		shadow.renderer.enabled = false;
		// The ball is parked at the hide height so it stays out of play until the next set.
		transform.position = new Vector3(0,Main.BALL_HIDE_YPOS,0);
	}
	
	private void OnGameSetOverSync(string winnerString) {
		int winnerInt;
		// A peer message that is not an integer is ignored.
		if (!int.TryParse(winnerString, out winnerInt)) {
			return;
		}
		StartCoroutine(GameSetOver(winnerInt));
	}

	private IEnumerator GameSetOver(int winner=0) {
		//set over가 두번 실행되지 않도록 하는 guard
		if (!defaultScale) {
			yield break;
		}
		
		if (winner == 0) {
			// A winner of 0 means the ball hit the ground here: the side it landed on loses. A
			// nonzero winner comes from the peer and is not sent back again.
			winner = transform.position.x < 0 ? 2 : 1;
			if (!Main.singlePlayerMode) {
				Main.activity.Call("sendGameSetOverSync", winner);
			}
		}
		
		defaultScale = false;
		//0.5초 후 사이즈 줄어들기 시작한 후 꽤 빠른 시간 내에 0.1 이하로 줄어듦
		//스케일이 완전히 줄은 다음 코드를 돌게 하기 위해 코루틴 적용
		yield return new WaitForSeconds(0.5F);
		CleanGameSet();

		main.SendMessage("GameSetOver",winner);
	}

	//충돌체크
	void OnCollisionEnter(Collision collision) {
		string collisionName = collision.gameObject.name;
		PlaySound();
		switch(collisionName) {
		case "Ground":
			StartCoroutine(GameSetOver());
			break;
		default:
			break;
		}
	}
	
	void OnCollisionStay(Collision collision) {
		string collisionName = collision.gameObject.name;
		PlaySound();
		switch(collisionName) {
		case "Ground":
			StartCoroutine(GameSetOver());
			break;
		default:
			break;
		}
	}

	void OnCollisionExit(Collision collision) {
		string collisionName = collision.gameObject.name;
		PlaySound();
		switch(collisionName) {
		case "Ground":
			StartCoroutine(GameSetOver());
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// 소리 재생
	/// </summary>
	private void PlaySound() {
		if (!audio.isPlaying) {
			audio.Play();
		}
	}
}
