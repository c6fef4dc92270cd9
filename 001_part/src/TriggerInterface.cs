using System.Linq;
using UnityEngine;

public class TriggerInterface : MonoBehaviour 
{
	public string triggerName;

	void Start()
    {
        // An empty name falls back to the GameObject's name, so the string sent to Trigger is
        // never empty when Start has run.
        if (triggerName == string.Empty)
            triggerName = gameObject.name;
    }
                            
    void OnTriggerEnter(Collider aCollider)
    {
        Hammer hammerPivot = Scripts.hammer;

        bool canTrigger = aCollider.gameObject == hammerPivot.gameObject;
                
        // While in a vehicle, this replaces the hammer check: only colliders under the vehicle can
        // fire the trigger.
        if (hammerPivot.vehicleData.isInVehicle)
        {
            var vehicleColliders = hammerPivot.vehicleData.vehicle.GetComponentsInChildren<Collider>().ToList();
            canTrigger = vehicleColliders.Contains(aCollider);
        }
                                
        if (canTrigger)
        {
            Debug.Log( "[TriggerInterface] CinematicTrigger activated: " + gameObject.name);
                                    
            if (Scripts.interfaceScript != null)
            {
                Scripts.interfaceScript.Trigger(triggerName);
            }

            // Deactivating the object stops further OnTriggerEnter calls, so it fires once.
            gameObject.SetActive(false);
        }
    }
}
