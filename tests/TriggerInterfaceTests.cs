/*
 * Checks, through the scene's message delivery, that a TriggerInterface zone shows the interface
 * shot named after it once, for the hammer, or while driving only for colliders under the vehicle,
 * and then turns itself inactive. The constructor builds a fresh hammer, interface and zone for
 * each test, its Hammer's Awake resetting Scripts.hammer.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TriggerInterfaceTests
{
	// The scene: the hammer, the interface with the zone's shot hidden under it, and the zone,
	// whose triggerName is left empty as the Inspector leaves it.
	readonly GameObject hammer = new GameObject("Hammer");
	readonly GameObject shot = new GameObject("Bridge");
	/// <summary>
	/// Shot and zone share a name, as the empty triggerName is expected to fire the shot named
	/// after the zone.
	/// </summary>
	readonly GameObject zone = new GameObject("Bridge");

	public TriggerInterfaceTests()
	{
		hammer.AddComponent<Hammer>();
		hammer.AddComponent<Collider>();
		shot.transform.parent = new GameObject("Interface").AddComponent<InterfaceScript>().gameObject.transform;
		shot.SetActive(false);
		zone.AddComponent<Collider>();
		zone.AddComponent<TriggerInterface>().triggerName = "";
		// AddComponent runs only Awake, so Start is sent by hand.
		zone.SendMessage("Start");
	}

	[Fact]
	public void TheHammerFiresTheZoneOnce()
	{
		zone.SendMessage("OnTriggerEnter", new GameObject("Rock").AddComponent<Collider>());
		Assert.False(shot.activeSelf);
		Assert.True(zone.activeSelf);

		zone.SendMessage("OnTriggerEnter", hammer.GetComponent<Collider>());
		Assert.True(shot.activeSelf);
		Assert.False(zone.activeSelf);

		shot.SetActive(false);
		// The zone is inactive now, so it gets no message and the shot stays hidden.
		zone.SendMessage("OnTriggerEnter", hammer.GetComponent<Collider>());
		Assert.False(shot.activeSelf);
	}

	[Fact]
	public void WhileDrivingOnlyTheVehiclesCollidersFireTheZone()
	{
		GameObject vehicle = new GameObject("Truck");
		GameObject wheel = new GameObject("Wheel");
		wheel.transform.parent = vehicle.transform;
		VehicleData vehicleData = hammer.GetComponent<Hammer>().vehicleData;
		vehicleData.isInVehicle = true;
		vehicleData.vehicle = vehicle;

		// While driving, the hammer's own collider is ignored.
		zone.SendMessage("OnTriggerEnter", hammer.GetComponent<Collider>());
		Assert.True(zone.activeSelf);

		// The collider sits on a child of the vehicle, not on the vehicle itself.
		zone.SendMessage("OnTriggerEnter", wheel.AddComponent<Collider>());
		Assert.True(shot.activeSelf);
		Assert.False(zone.activeSelf);
	}
}
