/*
 * Two-state toggle button for NGUI. A click flips the target sprite between normalSprite and
 * pressedSprite, prefixes the object's name with a space while pressed, and, if the state changed,
 * sends functionName to targetObj or to every object under it. Toogle does the same flip without
 * sending anything, and Lock and Unlock gate both. Both update lastState, which OnClick compares
 * against.
 */
using UnityEngine;

/// <summary>
/// UI state button rely on NGUI. Change Button background image as child of UIImageStateButton, when click this button.
/// </summary>
[AddComponentMenu("NGUI/UI/Image State Button")]
[ExecuteInEditMode]
public class UIImageStateButton : MonoBehaviour {
    public UISprite target;
    public string normalSprite;
    public string pressedSprite;
    public ButtonState state = ButtonState.NotPressed;
    
    public GameObject targetObj;
    public string functionName;
    public bool includeChildren;

    [HideInInspector]
    public int dieIndex = 0;
    [HideInInspector]
    public bool locked = false;

    ButtonState lastState = ButtonState.NotPressed;

    /// <summary>
    /// Falls back to the first UISprite on this object or its children; without one, clicks do
    /// nothing.
    /// </summary>
    void Start()
    {
        if (target == null)
        {
            target = GetComponentInChildren<UISprite>();
        }
    }

    public void Lock()
    {
        locked = true;
    }

    public void Unlock()
    {
        locked = false;
    }

    public void Toogle()
    {
        if (target != null && !locked)
        {
            if (state == ButtonState.NotPressed)
            {
                state = ButtonState.Pressed;
                target.spriteName = pressedSprite;
                gameObject.name = " " + gameObject.name;
            }
            else
            {
                state = ButtonState.NotPressed;
                target.spriteName = normalSprite;
                // Trim removes all surrounding whitespace, not only the single space added when
                // pressed.
                gameObject.name = gameObject.name.Trim();
            }
            target.MakePixelPerfect();
            if (lastState != state) lastState = state;
        }
    }

    public virtual void OnClick()
    {
        if (target != null && !locked)
        {
            if (state == ButtonState.NotPressed)
            {
                state = ButtonState.Pressed;
                target.spriteName = pressedSprite;
                gameObject.name = " " + gameObject.name;
            }
            else
            {
                state = ButtonState.NotPressed;
                target.spriteName = normalSprite;
                gameObject.name = gameObject.name.Trim();
            }
            target.MakePixelPerfect();
            // No message goes out when the new state equals lastState. For example, if state was
            // set to Pressed in the Inspector, the first click returns it to NotPressed, which
            // matches lastState.
            if (lastState != state)
            {
                lastState = state;
                if (enabled && gameObject.active && !string.IsNullOrEmpty(functionName))
                {
                    if (targetObj == null)
                        targetObj = gameObject;
                    if(includeChildren){
                        // The result includes targetObj itself, so it receives the message along
                        // with every descendant.
                        Transform[] transforms = targetObj.GetComponentsInChildren<Transform>();
                        foreach (Transform t in transforms)
                        {
                            t.gameObject.SendMessage(functionName, this.gameObject, SendMessageOptions.DontRequireReceiver);
                        }
                    }else{
                        targetObj.SendMessage(functionName, this.gameObject, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }
}

public enum ButtonState
{
    NotPressed = 0,
    Pressed
}
