/*
 * Lets a collider object receive clicks by ray test. While the object is active and its collider
 * enabled, TestClick casts the given ray against that collider. On a hit it raises OnClick, then
 * OnPosClick with the hit point.
 */
using Input;
using UnityEngine;

public class ClickableObject : MonoBehaviour
{
    public delegate void OnClickFunc(GameObject obj);
    public delegate void OnPosClickFunc(Vector3 point, GameObject obj);

    public event OnClickFunc OnClick;
    public event OnPosClickFunc OnPosClick;

    private Collider realCollider;

    public bool CanClick
    {
        get
        {
            return gameObject.active && realCollider.enabled;
        }
    }

    private void Awake()
    {
        realCollider = GetComponent<Collider>();
    }

    public bool TestClick(Ray ray)
    {
        if (!CanClick)
            return false;

        RaycastHit hit;

        if (realCollider.Raycast(ray, out hit, 10000.0F))
        {
            if (OnClick != null)
            {
                OnClick(gameObject);
            }

            if (OnPosClick != null)
            {
                OnPosClick(hit.point, gameObject);
            }

            // Returns true on any hit, even with no subscribers.
            return true;

        }

        return false;
    }
}
