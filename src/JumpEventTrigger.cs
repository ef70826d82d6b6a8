/*
 * Turns UI press and drag events on a jump button into jump input for the Player set through
 * SetInputPlayer, and mirrors the held state onto an arrow image. OnPress and OnDrag share the
 * last hit point and touch position.
 */
using UnityEngine;

/// <summary>
/// 두개의 점프 버튼을 지원합니다.
/// </summary>
public class JumpEventTrigger : MonoBehaviour {
	/// <summary>
	/// 점프 버튼의 화살표 이미지
	/// </summary>
	public GameObject upArrow;
	
	/// <summary>
	/// Last state sent to the arrow, so it gets an OnPress message only when the state changes.
	/// </summary>
	private bool lastUpArrowPressed;
	private Player script;
	private float lastTouchPosX;
	private float lastTouchPosY;
	private float lastHitPointX;
	private float lastHitPointY;

	/// <summary>
	/// Passing null detaches input, and events then only update the arrow.
	/// </summary>
	public void SetInputPlayer(GameObject inputPlayer) {
		if (inputPlayer != null) {
			script = inputPlayer.GetComponent<Player>();
		} else {
			script = null;
		}
	}
	
	void OnPress (bool isPressed) {
		// If the hit point is unchanged but the touch moved, the press counts as released. For
		// example, with the hit at (3,1) and the touch going from (100,50) to (120,50), false is
		// sent and the stored hit point stays the same.
		if (lastHitPointX == UICamera.lastHit.point.x &&
		    lastHitPointY == UICamera.lastHit.point.y &&
		    (lastTouchPosX != UICamera.lastTouchPosition.x ||
		     lastTouchPosY != UICamera.lastTouchPosition.y)){
			isPressed = false;
		} else {
			lastHitPointX = UICamera.lastHit.point.x;
			lastHitPointY = UICamera.lastHit.point.y;
		}
		lastTouchPosX = UICamera.lastTouchPosition.x;
		lastTouchPosY = UICamera.lastTouchPosition.y;
		
		if (script != null) {
			script.OnJump(isPressed);
		}
		
		if (lastUpArrowPressed != isPressed) {
			lastUpArrowPressed = isPressed;
			upArrow.SendMessage("OnPress",isPressed);
		}
	}

	void OnDrag(Vector2 delta) {
		bool isHeld = true;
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
		
		if (script != null) {
			script.OnJump(isHeld);
		}
		
		if (lastUpArrowPressed != isHeld) {
			lastUpArrowPressed = isHeld;
			upArrow.SendMessage("OnPress",isHeld);
		}
	}
}
