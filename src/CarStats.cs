/*
 * Stores one car's price and per-level stat tables, plus three upgrade counters (engine, handling,
 * health) kept in PlayerPrefs under keys made of nameOfCar and a fixed suffix. Setup loads the
 * counters and has to run before the getters, which index the stat lists by the matching counter.
 * The full-upgrade getters index by numberOfUpgradesAvailable, so each stat list needs that many
 * entries plus one. An upgrade subtracts the cost for the current level from "amountOfCash", then
 * increments and saves the counter.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CarStats", menuName = "CarStats")]
public class CarStats : ScriptableObject
{
	[Tooltip("what the name of the car is. used for saving and retrieving values from previous sessions.")]
	public string nameOfCar;

	public int numberOfUpgradesAvailable;
	public int costOfCar;
	/// <summary>
	/// Indexed by a category's bought count, so engine, handling and health share one price ladder.
	/// </summary>
	public List<int> costOfUpgraades;

	[Space(50)]
	public int numberOfBoughtEngineUpgrades;
	public int numberOfBoughtHandlingUpgrades;
	public int numberOfBoughtHealthUpgrades;



	[Space(50)]
	public List<float> healths;
	public List<float> driveForces;
	public List<float> brakeForces;
	public List<float> reverseForces;
	public List<float> turnTorques;
	[Space(50)]
	public List<float> turnDiameters;
	public List<float> maxSpeeds;
	public List<float> accelerationTimes;


	// Metods:

	private const string ENGINE_UPGRADES_STRING = "numberOfBoughtEngineUpgrades";
	private const string HANDLING_UPGRADES_STRING = "numberOfBoughtHandlingUpgrades";
	private const string HEALTH_UPGRADES_STRING = "numberOfBoughtHealthUpgrades";

	public void Setup()
	{
		// A key that is missing reads as 0, so a car with no saved data starts at level 0 in every
		// category.
		numberOfBoughtEngineUpgrades = PlayerPrefs.GetInt(nameOfCar + ENGINE_UPGRADES_STRING, 0);
		numberOfBoughtHandlingUpgrades = PlayerPrefs.GetInt(nameOfCar + HANDLING_UPGRADES_STRING, 0);
		numberOfBoughtHealthUpgrades = PlayerPrefs.GetInt(nameOfCar + HEALTH_UPGRADES_STRING, 0);

	}

	public bool IsEngineUpgradesAvailable()
	{
		// True while fewer upgrades are bought than numberOfUpgradesAvailable.
		if (numberOfBoughtEngineUpgrades >= numberOfUpgradesAvailable)
		{
			return false;
		}

		return true;
	}

	public bool IsHandlingUpgradeAvailable()
	{
		if (numberOfBoughtHandlingUpgrades >= numberOfUpgradesAvailable)
		{
			return false;
		}

		return true;
	}

	public bool IsHealthUpgradesAvailable()
	{
		if (numberOfBoughtHealthUpgrades >= numberOfUpgradesAvailable)
		{
			return false;
		}

		return true;
	}

	public int GetCostOfEngineUpgrade()
	{
		// int.MinValue means no further upgrade exists in this category.
		if (numberOfBoughtEngineUpgrades >= numberOfUpgradesAvailable)
			return int.MinValue;

		return costOfUpgraades[numberOfBoughtEngineUpgrades];
	}

	public int GetCostOfHandlingUpgrade()
	{
		if (numberOfBoughtHandlingUpgrades >= numberOfUpgradesAvailable)
			return int.MinValue;

		return costOfUpgraades[numberOfBoughtHandlingUpgrades];
	}

	public int GetCostOfHealthUpgrade()
	{
		if (numberOfBoughtHealthUpgrades >= numberOfUpgradesAvailable)
			return int.MinValue;

		return costOfUpgraades[numberOfBoughtHealthUpgrades];
	}




	public float GetHealth()
	{
		return healths[numberOfBoughtHealthUpgrades];
	}

	public float GetHandling()
	{
		// Handling is read from turnDiameters, not turnTorques.
		return turnDiameters[numberOfBoughtHandlingUpgrades];
	}

	public float GetTopSpeed()
	{
		// The engine counter selects both top speed and acceleration time.
		return maxSpeeds[numberOfBoughtEngineUpgrades];
	}

	public float GetAcceleration()
	{
		return accelerationTimes[numberOfBoughtEngineUpgrades];
	}

	public float GetAccelerationWithFullUpgrades()
	{
		return accelerationTimes[numberOfUpgradesAvailable];
	}

	public float GetSpeedWithFullUpgrades()
	{
		return maxSpeeds[numberOfUpgradesAvailable];
	}

	public float GetHandlingWithFullUpgrades()
	{
		return turnDiameters[numberOfUpgradesAvailable];
	}

	public float GetHealthWithFullUpgrades()
	{
		return healths[numberOfUpgradesAvailable];
	}






	public void UpgradeEngine()
	{
		// The cost is read before the counter is incremented, so level 0 is charged
		// costOfUpgraades[0].
		PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") - costOfUpgraades[numberOfBoughtEngineUpgrades]);

		numberOfBoughtEngineUpgrades += 1;
		PlayerPrefs.SetInt(nameOfCar + ENGINE_UPGRADES_STRING, numberOfBoughtEngineUpgrades);
	}

	public void UpgradeHandling()
	{
		PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") - costOfUpgraades[numberOfBoughtHandlingUpgrades]);

		numberOfBoughtHandlingUpgrades += 1;
		PlayerPrefs.SetInt(nameOfCar + HANDLING_UPGRADES_STRING, numberOfBoughtHandlingUpgrades);
	}

	public void UpgradeHealth()
	{
		PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") - costOfUpgraades[numberOfBoughtHealthUpgrades]);

		numberOfBoughtHealthUpgrades += 1;
		PlayerPrefs.SetInt(nameOfCar + HEALTH_UPGRADES_STRING, numberOfBoughtHealthUpgrades);
	}
}
