// Stand-in for the NGUI user-interface library (not NGUI itself): only the members the scripts and the host's scene use, with nothing drawn.
using UnityEngine;

/// <summary>
/// A line of text.
/// </summary>
public class UILabel : MonoBehaviour
{
	public string text = "";
}

/// <summary>
/// An image, by its sprite name.
/// </summary>
public class UISprite : MonoBehaviour
{
	public string spriteName = "";
}

/// <summary>
/// Keeps a widget at a screen edge.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public bool runOnlyOnce;
}

/// <summary>
/// A group of widgets.
/// </summary>
public class UIPanel : MonoBehaviour
{
	/// <summary>
	/// Redraws the panel; there is no renderer here, so it does nothing.
	/// </summary>
	public void Refresh()
	{
	}
}

/// <summary>
/// A button whose target image follows its state.
/// </summary>
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;

	void OnPress(bool isPressed)
	{
		target.spriteName = isPressed ? pressedSprite : normalSprite;
	}
}

/// <summary>
/// Fades a widget; without a renderer the alpha is set at once.
/// </summary>
public class TweenAlpha : MonoBehaviour
{
	public float from;
	public float to = 1;
	public float alpha;

	public void Play(bool forward)
	{
		alpha = forward ? to : from;
	}
}

/// <summary>
/// The last touch, which the host sets before it sends a touch to a button.
/// </summary>
public class UICamera : MonoBehaviour
{
	public static RaycastHit lastHit;
	public static Vector2 lastTouchPosition;
}

/// <summary>
/// Sends functionName to the target when clicked, with the button itself as the argument.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		target.SendMessage(functionName, gameObject);
	}
}
