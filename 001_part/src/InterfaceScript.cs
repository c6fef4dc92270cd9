using UnityEngine;

/// <summary>
/// The game's interface. Its children are the cinematic shots, each named after the event that
/// shows it.
/// </summary>
public class InterfaceScript : MonoBehaviour
{
	void Awake()
	{
		Scripts.interfaceScript = this;
	}

	public void Trigger(string eventName)
	{
		Transform shot = gameObject.transform.Find(eventName);
		if (shot != null)
			shot.gameObject.SetActive(true);
	}
}
