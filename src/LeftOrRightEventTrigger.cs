/*
 * Turns UI press and drag events on a shared left/right button into movement input for the Player
 * set through SetInputPlayer. The direction depends on whether the hit point lies left or right of
 * this object's x position. A second press in the same direction within MAX_DOUBLE_TAP_INTERVAL
 * seconds is sent with magnitude 2. SendPressStatusToArrows keeps the two arrow images in step.
 */
using UnityEngine;

/// <summary>
/// 두개의 좌우 버튼을 지원합니다.
/// 코드 중복이 높지만 동일하게 하자니 이 부분에 들어갈 parameter가 많아지고, 속도도 미미하지만 느려져서 그냥 중복해놓았습니다.
/// </summary>
public class LeftOrRightEventTrigger : MonoBehaviour {
	/// <summary>
	/// 왼쪽 버튼의 화살표 이미지
	/// </summary>
	public GameObject leftArrow;
	/// <summary>
	/// 오른쪽 버튼의 화살표 이미지
	/// </summary>
	public GameObject rightArrow;
	
	private bool lastLeftArrowPressed;
	private bool lastRightArrowPressed;
	private Player script;
	/// <summary>
	/// Read from the transform on the first event. A stored value of exactly 0 counts as unset and
	/// is read again.
	/// </summary>
	private float midXPos;
	private float lastTouchPosX;
	private float lastTouchPosY;
	private float lastHitPointX;
	private float lastHitPointY;
	private float lastTapTime;
	/// <summary>
	/// Holds -1 or 1 after the first press, and 0 before it.
	/// </summary>
	private float lastTapDirection;
	private static float MAX_DOUBLE_TAP_INTERVAL = 0.7F;

	public void SetInputPlayer(GameObject inputPlayer) {
		if (inputPlayer != null) {
			script = inputPlayer.GetComponent<Player>();
		} else {
			script = null;
		}
	}

	void OnPress (bool isPressed) {
		if (midXPos == 0) {
			midXPos = transform.position.x;
		}
		// A press always records the hit point and touch position, so later drag comparisons start
		// from the press.
		lastHitPointX = UICamera.lastHit.point.x;
		lastHitPointY = UICamera.lastHit.point.y;
		lastTouchPosX = UICamera.lastTouchPosition.x;
		lastTouchPosY = UICamera.lastTouchPosition.y;

		bool isDoubleTapped = false;
		// A hit exactly on midXPos counts as right.
		int direction = UICamera.lastHit.point.x < midXPos ? -1 : 1;
		if (isPressed) {
			float curTapTime = Time.time;
			// Example: right presses at 1.0s and 1.5s give 1.0+0.7 > 1.5, so it is a double tap.
			// Resetting lastTapTime to 0 makes a third press start a new pair.
			if (lastTapDirection == direction &&
			    lastTapTime + MAX_DOUBLE_TAP_INTERVAL > curTapTime) {
				isDoubleTapped = true;
				lastTapTime = 0;
			} else {
				lastTapDirection = direction;
				lastTapTime = curTapTime;
			}
		}

		if (script != null) {
			script.OnLeftOrRight(isPressed, direction * (isDoubleTapped?2:1));
		}
		
		SendPressStatusToArrows(direction, isPressed);
	}
	
	void OnDrag(Vector2 delta) {
		if (midXPos == 0) {
			midXPos = transform.position.x;
		}
		bool isHeld = true;
		// If the hit point is unchanged but the touch moved, the drag counts as released.
		if (lastHitPointX == UICamera.lastHit.point.x &&
		    lastHitPointY == UICamera.lastHit.point.y &&
		    (lastTouchPosX != UICamera.lastTouchPosition.x ||
		     lastTouchPosY != UICamera.lastTouchPosition.y)){
			isHeld = false;
		} else {
			lastHitPointX = UICamera.lastHit.point.x;
			lastHitPointY = UICamera.lastHit.point.y;
		}
		lastTouchPosX = UICamera.lastTouchPosition.x;
		lastTouchPosY = UICamera.lastTouchPosition.y;

		int direction = UICamera.lastHit.point.x < midXPos ? -1 : 1;

		if (script != null) {
			// Drags never send the doubled magnitude.
			script.OnLeftOrRight(isHeld, direction);
		}
		SendPressStatusToArrows(direction, isHeld);
	}
	
	private void SendPressStatusToArrows(float tapDirection, bool pressed) { 
		if (tapDirection > 0) {
			if (lastRightArrowPressed != pressed) {
				lastRightArrowPressed = pressed;
				rightArrow.SendMessage("OnPress",pressed);
			}

			// Pressing one side releases the other arrow, while a release leaves the other arrow
			// alone.
			if (pressed && lastLeftArrowPressed) {
				lastLeftArrowPressed = false;
				leftArrow.SendMessage("OnPress",false);
			}
		} else {
			if (lastLeftArrowPressed != pressed) {
				lastLeftArrowPressed = pressed;
				leftArrow.SendMessage("OnPress",pressed);
			}

			if (pressed && lastRightArrowPressed) {
				lastRightArrowPressed = false;
				rightArrow.SendMessage("OnPress",false);
			}
		}
	}
}
