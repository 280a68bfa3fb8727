/*
 * Shows and hides the tool buttons by switching the MeshRenderers under four serialized objects on
 * or off. Hide turns them all off. Show turns the weapon's renderers on and leaves the other three
 * tools to Set. Both then choose between the weapon's "Sword" and "Stick" children from the fire
 * sword's unlock state. The last call is recorded and read back through Visible.
 */
using UnityEngine;

public class ToolButtons : MonoBehaviour
{
	[SerializeField]
	private GameObject _weapon;
	[SerializeField]
	private GameObject _icewand;
	[SerializeField]
	private GameObject _teleportWand;
	[SerializeField]
	private GameObject _teleportTarget;

	[SerializeField]
	private Transform _alternateParent;

	private bool isShowing = true;

	private void Start()
	{
		// On screens shorter than 650 pixels the buttons move under _alternateParent. Scale and
		// local position are saved first and put back, so the buttons keep the same local layout
		// under the new parent.
		if (Screen.height < 650 && _alternateParent != null)
		{
			var scale = transform.localScale;
			var pos = transform.localPosition;
			transform.parent = _alternateParent;
			transform.localScale = scale;
			transform.localPosition = pos;
		}
	}

	public void Tick() { }

	public void Hide()
	{
		// Disable the mesh renderers.
		foreach (var renderer in _weapon.GetComponentsInChildren<MeshRenderer>())
			renderer.enabled = false;

		foreach (var renderer in _icewand.GetComponentsInChildren<MeshRenderer>())
			renderer.enabled = false;

		foreach (var renderer in _teleportWand.GetComponentsInChildren<MeshRenderer>())
			renderer.enabled = false;

		foreach (var renderer in _teleportTarget.GetComponentsInChildren<MeshRenderer>())
			renderer.enabled = false;

		// Extra care due to naming mishap with gfx.
		_weapon.transform.Find(Services.Player.FireSword.IsUnlocked ? "Sword" : "Stick").gameObject.GetComponent<Renderer>().enabled = false;
		// This second lookup finds the other child, so both Sword and Stick end up hidden
		// whichever one is unlocked.
		_weapon.transform.Find(Services.Player.FireSword.IsUnlocked ? "Stick" : "Sword").gameObject.GetComponent<Renderer>().enabled = false;

		isShowing = false;
	}

	public void Show()
	{
		// Enable the mesh renderers.
		foreach (var renderer in _weapon.GetComponentsInChildren<MeshRenderer>())
			renderer.enabled = true;

		foreach (var renderer in _icewand.GetComponentsInChildren<MeshRenderer>())
			Set("IceWand", renderer, Services.Player.IceWand);

		foreach (var renderer in _teleportWand.GetComponentsInChildren<MeshRenderer>())
			Set("PortalWand", renderer, Services.Player.TeleportWand);

		foreach (var renderer in _teleportTarget.GetComponentsInChildren<MeshRenderer>())
			Set("PortalBlock", renderer, Services.Player.TeleportTarget);

		// Extra care due to naming mishap with gfx.
		_weapon.transform.Find(Services.Player.FireSword.IsUnlocked ? "Sword" : "Stick").gameObject.GetComponent<Renderer>().enabled = true;
		// Only the child that matches the fire sword's state stays visible: when it is unlocked
		// Sword shows and Stick hides, and otherwise the reverse.
		_weapon.transform.Find(Services.Player.FireSword.IsUnlocked ? "Stick" : "Sword").gameObject.GetComponent<Renderer>().enabled = false;

		isShowing = true;
	}

	/// <summary>
	/// Enables a renderer only when its name fits the tool's state. With name "IceWand", an
	/// unlocked tool shows "IceWand" and "Button", and a temporarily blocked one shows
	/// "IceWandLocked" and "ButtonLocked". A tool that is not unlocked shows only "Empty".
	/// </summary>
	private void Set(string name, MeshRenderer meshRenderer, Tool tool)
	{
		if (tool.Unlocked)
		{
			if (tool.TemporaryBlock)
				meshRenderer.enabled = (meshRenderer.name == name + "Locked" || meshRenderer.name == "ButtonLocked");
			else
				meshRenderer.enabled = (meshRenderer.name == name || meshRenderer.name == "Button");
		}
		else
		{
			meshRenderer.enabled = (meshRenderer.gameObject.name == "Empty") ? true : false;
		}
	}

	public bool Visible { get { return isShowing; } }
}
