/*
 * Links collider buttons so an action runs only while all of them are held. Awake makes each link
 * two-way and binds a mouse handler through the nearest ClickObjectOwner ancestor. A left press
 * that hits this collider marks the button pressed, and the press that finds every partner already
 * held runs the action. Any left release clears the flag.
 */
using System.Collections.Generic;
using Input;
using UnityEngine;

public class ClickMultiButton : MonoBehaviour
{
    [SerializeField]
    private List<ClickMultiButton> _otherBtns;
    [SerializeField]
    private string _message;
    [SerializeField]
    private GameObject _target;
    private Collider col;
    private ClickObjectOwner clickOwner;
    private IMenuSelectable menuObj;
    private bool isPressed = false;

    private void Awake()
    {
        // MainMenuSelectable wins over PauseMenuSelectable, and either one replaces the message
        // send.
        menuObj = GetComponent<MainMenuSelectable>();
        if (menuObj == null)
        {
            menuObj = GetComponent<PauseMenuSelectable>();
        }

        // add bnt to lists of other buttons that this button depends on
        foreach (ClickMultiButton otherBtn in _otherBtns)
        {
            if (otherBtn == null)
                continue;

            if (otherBtn._otherBtns == null)
            {
                otherBtn._otherBtns = new List<ClickMultiButton>();
            }

            if (!otherBtn._otherBtns.Contains(this))
            {
                otherBtn._otherBtns.Add(this);
            }
        }

        // handel clicks
        col = (Collider)GetComponent(typeof(Collider));
        clickOwner = ClickObjectOwner.GetForTransform(transform);
        //  handel mouse clicks on PC
        if (clickOwner.VerifyInput())
        {
            // The handler is bound only when VerifyInput returns true, which needs
            // Platform.HasTouch. It is registered one below the owner's priority.
            Manager.BindMouse(GotMouseEvent, clickOwner.Layer, clickOwner.Prio - 1);
        }
    }

    private void OnDestroy()
    {
        Manager.UnbindMouse(GotMouseEvent);
    }

    private void SendMessage()
    {
        if (menuObj != null)
        {
            menuObj.Function();
        }
        else
        {
            if (_target == null)
            {
                _target = gameObject;
            }
            // DontRequireReceiver avoids an error when no receiver method exists.
            _target.SendMessage(_message, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void WasPressed()
    {
        isPressed = true;

        // check if the other buttons are pressed also
        foreach (ClickMultiButton otherBtn in _otherBtns)
        {
            if (otherBtn == null)
                continue;

            if (!otherBtn.isPressed)
            {
                return;
            }
        }

        // if other button is pressed, also send message
        SendMessage();
    }

    private void WasUnpressed()
    {
        isPressed = false;
    }

    private bool GotMouseEvent(MouseMode mode, Vector2 point)
    {
        if (mode == MouseMode.Left)
        {
            Ray ray = clickOwner.GetScreenRay(point);

            RaycastHit hit;

            if (col.Raycast(ray, out hit, 10000.0F))
            {
                WasPressed();
                return true;
            }
        }
        else
        {
            // A release clears the flag wherever the pointer is.
            if (mode == MouseMode.LeftUp)
            {
                WasUnpressed();
                return true;
            }
        }
        return false;
    }
}
