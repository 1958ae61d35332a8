/*
 * Registers this object with GameManager as an interactable and a shop icon, and interacting
 * raises GameManager's shop request.
 */
using app.manager;

using UnityEngine;

namespace app {
public class Shop : MonoBehaviour , Interactable
{
	// Interact
	public Vector3 position { get { return transform.position;} }
	public  bool isDisposed { get; set; } = false;
	public float maxTime => 90f;
	public string text => "お店";
	public bool interacted { get; set; }

	public bool isActive => true;

	public float range => 1024f;

	public void onInteract()
	{
		// Only sets a flag, and no shop is opened here.
		Singleton<GameManager>.Instance.requestShop = true;
	}

	// Start is called before the first frame update
	void Start()
	{
		Singleton<GameManager>.Instance.registerInteractable(this);
		Singleton<GameManager>.Instance.registerIcon(gameObject, IconData.Type.Shop);
	}

	private void OnDestroy()
	{
		// isDisposed only becomes true here, and nothing in this class unregisters the object.
		isDisposed = true;
	}
}
}
