using UnityEngine;

/// <summary>
/// The player's hammer. While it drives a vehicle, vehicleData says which one.
/// </summary>
public class Hammer : MonoBehaviour
{
	public VehicleData vehicleData = new VehicleData();

	void Awake()
	{
		Scripts.hammer = this;
	}
}

public class VehicleData
{
	public bool isInVehicle;
	public GameObject vehicle;
}
