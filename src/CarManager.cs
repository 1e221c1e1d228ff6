using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Shows one car at a time on the selection screen and saves the selection in PlayerPrefs. Also
/// gives stat ratios and upgrade costs for the selected car. carStats and carObjects must be the
/// same length and in the same order, since one index reads both.
/// </summary>
public class CarManager : MonoBehaviour
{
    [Tooltip("All the CarStats scripts for each car that is playabale.")]
    public CarStats[] carStats;
    [Tooltip("Each playable car object. Make sure the index of each car matches the same index as in the carStats array.")]
    public GameObject[] carObjects;
    [Tooltip("Used to know where to place a car when selecting it, and also rotation and scale.")]
    public Transform carSelectHelper;
    [Tooltip("The text that shows the name of the car.")]
    public TextMeshProUGUI carNameText;

    //Which index in carObjects is currently selected.
    private int indexForCarSelection;
    //Which car is currently playing in game.
    private int currentlySelectedCar;

    //A reference to the current car that has been instantiated into the scene.
    private GameObject currentCarInScene;

    //The array below is used to keep track of the cars, sorted in ascending order by price. carIndicesInPriceOrder[0] = the car with the lowest price.
    private int[] carIndicesInPriceOrder;

    //Used for the ratio calculations in the car selection screen.
    private float bestAcceleration;
    private float bestSpeed;
    private float bestHandling;
    private float bestHealth;

    void Start()
    {
        //Calculate upgrade descriptions for each car.
        for (int i = 0; i < carStats.Length; ++i)
        {
            carStats[i].Setup();
        }
        SetBestAcceleration();
        SetBestSpeed();
        SetBestHandling();
        SetBestHealth();

        //Sort the cars and determine which car to play with.
        SetSelectedCarOnStart();
        
        //Create the first car to show in 3d.
        MakeNewCar();
    }

    /// <summary>
    /// Builds carIndicesInPriceOrder and finds where the saved car sits in it, so the arrows step
    /// from the cheapest car to the dearest.
    /// </summary>
    private void SetSelectedCarOnStart()
    {
        //Create an array that stores the indices of the cars, in order of cost. 
        carIndicesInPriceOrder = new int[carStats.Length];

        for (int i = 0; i < carIndicesInPriceOrder.Length; ++i)
        {
            //Code for performing an insertion sort on the carIndices array.
            carIndicesInPriceOrder[i] = i;
            // An index moves left only while the one before it costs strictly more, so cars with
            // equal cost keep their array order. Example: costs 300, 100, 200 give the order 1, 2,
            // 0.
            for (int j = i; j > 0 && carStats[carIndicesInPriceOrder[j - 1]].costOfCar > carStats[carIndicesInPriceOrder[j]].costOfCar; --j)
            {
                int tempValue = carIndicesInPriceOrder[j - 1];
                carIndicesInPriceOrder[j - 1] = carIndicesInPriceOrder[j];
                carIndicesInPriceOrder[j] = tempValue;
            }
        }

        //Sets the player's selected car to the one most recently selected, or else to car 16.
        currentlySelectedCar = PlayerPrefs.GetInt("currentlySelectedCar", 16);
        PlayerPrefs.SetInt("currentlySelectedCar", currentlySelectedCar);
        // Car 16 is the default and is always marked bought, so both arrays need at least 17 cars.
        PlayerPrefs.SetInt("boughtCar" + 16, 1);

        //Find out which index the car has in carObjects
        for (int i = 0; i < carIndicesInPriceOrder.Length; ++i)
        {
            // If the saved car is not found, indexForCarSelection keeps its old value, which is 0
            // on first start.
            if (carIndicesInPriceOrder[i] == currentlySelectedCar)
            {
                indexForCarSelection = i;
                break;
            }
        }
    }

    /// <summary>
    /// Lower handling counts as better. Values are negated, the largest is kept, then it is negated
    /// back, so this is the smallest fully upgraded handling of all cars.
    /// </summary>
    private void SetBestHandling()
    {
        bestHandling = -1000000000f;
        for (int i = 0; i < carStats.Length; ++i)
        {
            float handling = -carStats[i].GetHandlingWithFullUpgrades();
            if (handling > bestHandling)
            {
                bestHandling = handling;
            }
        }
        bestHandling *= -1f;
    }

    /// <summary>
    /// As with handling, the smallest fully upgraded acceleration is the best.
    /// </summary>
    private void SetBestAcceleration()
    {
        bestAcceleration = -100000000f;
        for (int i = 0; i < carStats.Length; ++i)
        {
            float acceleration = -carStats[i].GetAccelerationWithFullUpgrades();
            if (acceleration > bestAcceleration)
            {
                bestAcceleration = acceleration;
            }
        }
        bestAcceleration *= -1f;
    }

    /// <summary>
    /// Speed and health count higher as better. Both start at 0, so with no cars the best stays 0.
    /// </summary>
    private void SetBestSpeed()
    {
        bestSpeed = 0f;
        for (int i = 0; i < carStats.Length; ++i)
        {
            float speed = carStats[i].GetSpeedWithFullUpgrades();
            if (speed > bestSpeed)
            {
                bestSpeed = speed;
            }
        }
    }

    private void SetBestHealth()
    {
        bestHealth = 0f;
        for (int i = 0; i < carStats.Length; ++i)
        {
            float health = carStats[i].GetHealthWithFullUpgrades();
            if (health > bestHealth)
            {
                bestHealth = health;
            }
        }
    }

    public void CarSelectRightArrow()
    {
        ++indexForCarSelection;
        // Past the last car this wraps back to position 0.
        indexForCarSelection %= carObjects.Length;
        SetSelectedCar();
        MakeNewCar();
    }

    public void CarSelectLeftArrow()
    {
        //- 1 allowed as index can't be negative.
        indexForCarSelection += (carObjects.Length - 1);
        // With 20 cars, position 0 becomes (0 + 19) % 20 = 19, the dearest car.
        indexForCarSelection %= carObjects.Length;
        SetSelectedCar();
        MakeNewCar();
    }

    private void SetSelectedCar()
    {
        // indexForCarSelection is a position in price order; this maps it back to the index used
        // by carStats and carObjects.
        currentlySelectedCar = carIndicesInPriceOrder[indexForCarSelection];
        PlayerPrefs.SetInt("currentlySelectedCar", currentlySelectedCar);
    }

    private void MakeNewCar()
    {
        // Destroy takes effect at the end of the frame, so the old car still exists for the rest
        // of this frame.
        if (currentCarInScene != null)
        {
            //Destroy the current car that is shown.
            Destroy(currentCarInScene);
        }

        currentCarInScene = Instantiate(carObjects[currentlySelectedCar]);

        //Set position to the target transform.
        currentCarInScene.transform.position = carSelectHelper.position;
        currentCarInScene.transform.rotation = carSelectHelper.rotation;
        currentCarInScene.transform.localScale = carSelectHelper.localScale;

        //Need to disable the controller scripts, so the car shown doesn't move.
        MonoBehaviour[] scriptsOnCar = currentCarInScene.GetComponents<MonoBehaviour>();
        // This turns off every MonoBehaviour on the instance, not only the controllers.
        foreach (MonoBehaviour currentScript in scriptsOnCar)
        {
            currentScript.enabled = false;
        }

        //Need to also freeze the rotation, or the visual model will rotate.
        Rigidbody currentRigidbody = currentCarInScene.GetComponent<Rigidbody>();
        if (currentRigidbody != null)
        {
            currentRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        }

        //Sets the name of the car under so the player knows if it's car x or car y that is shown.
        carNameText.text = carStats[currentlySelectedCar].nameOfCar;
    }

    /// <summary>
    /// Acceleration and handling divide the best by the current value because lower is better. All
    /// four ratios give 1 for a value equal to the best fully upgraded one. Example: best 4,
    /// current 8 gives 0.5.
    /// </summary>
    public float GetAccelerationRatio()
    {
        return bestAcceleration / carStats[currentlySelectedCar].GetAcceleration();
    }

    public float GetSpeedRatio()
    {
        return carStats[currentlySelectedCar].GetTopSpeed() / bestSpeed;
    }

    public float GetHandlingRatio()
    {
        return bestHandling / carStats[currentlySelectedCar].GetHandling();
    }

    public float GetHealthRatio()
    {
        return carStats[currentlySelectedCar].GetHealth() / bestHealth;
    }

    //The next three are called from a button which immediatly upgrades the stat for the car.
    public void UpgradeSelectedCarsEngine()
    {
        // Nothing happens once every upgrade of this kind is bought; the same check guards the
        // other two.
        if (carStats[currentlySelectedCar].numberOfBoughtEngineUpgrades >= carStats[currentlySelectedCar].numberOfUpgradesAvailable)
        {
            return;
        }
        carStats[currentlySelectedCar].UpgradeEngine();
    }

    public void UpgradeSelectedCarsHandling()
    {
        if (carStats[currentlySelectedCar].numberOfBoughtHandlingUpgrades >= carStats[currentlySelectedCar].numberOfUpgradesAvailable)
        {
            return;
        }
        carStats[currentlySelectedCar].UpgradeHandling();
    }

    public void UpgradeSelectedCarsHealth()
    {
        if (carStats[currentlySelectedCar].numberOfBoughtHealthUpgrades >= carStats[currentlySelectedCar].numberOfUpgradesAvailable)
        {
            return;
        }
        carStats[currentlySelectedCar].UpgradeHealth();
    }

    //The three next methods are sort of the same, but they specify which upgrade the price is for.
    public int GetEngineUpgradeCost()
    {
        if (carStats[currentlySelectedCar].numberOfBoughtEngineUpgrades >= carStats[currentlySelectedCar].numberOfUpgradesAvailable)
        {
            return -1;
        }
        // costOfUpgraades is indexed by the bought count, so it needs at least
        // numberOfUpgradesAvailable entries. The -1 above means nothing is left to buy.
        return carStats[currentlySelectedCar].costOfUpgraades[carStats[currentlySelectedCar].numberOfBoughtEngineUpgrades];
    }

    public int GetHandlingUpgradeCost()
    {
        if (carStats[currentlySelectedCar].numberOfBoughtHandlingUpgrades >= carStats[currentlySelectedCar].numberOfUpgradesAvailable)
        {
            return -1;
        }
        return carStats[currentlySelectedCar].costOfUpgraades[carStats[currentlySelectedCar].numberOfBoughtHandlingUpgrades];
    }

    public int GetHealthUpgradeCost()
    {
        if (carStats[currentlySelectedCar].numberOfBoughtHealthUpgrades >= carStats[currentlySelectedCar].numberOfUpgradesAvailable)
        {
            return -1;
        }
        return carStats[currentlySelectedCar].costOfUpgraades[carStats[currentlySelectedCar].numberOfBoughtHealthUpgrades];
    }

    //Returns the cost of the selected car. Used when the player wants to buy a car.
    public int GetCostOfCar()
    {
        int currentlySelectedCar = PlayerPrefs.GetInt("currentlySelectedCar", 0);
        return carStats[currentlySelectedCar].costOfCar;
    }
}
