/*
 * Slides an upgrade panel in from the bottom by easing its top anchor each physics step, and
 * deactivates the panel once it slides back out. Each time it is enabled, it resets its position,
 * clears the button highlight and refreshes the cost labels from the CarManager found by tag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UpgradeMenu : MonoBehaviour
{
    [Tooltip("The value of the max anchor value for y when positioned normally.")]
    public float maxAnchorValue;
    [Tooltip("How quickly to lerp toward the correct anchor value.")]
    public float lerpFactor;
    [Tooltip("The rect transform attached to this object.")]
    public RectTransform rectTransform;

    [Tooltip("The upgrade buttons in the menu.")]
    public Button[] upgradeButtons;
    [Tooltip("The texts on each button.")]
    public TextMeshProUGUI[] costTextOnButtons;

    public int selectedButton;
    private float targetAnchorValue;

    private void OnEnable() {
        // Setting anchorMax.y to 0 starts the panel fully collapsed, so it slides up again every
        // time it is enabled.
        rectTransform.anchorMax = new Vector2(1f, 0f);
        targetAnchorValue = maxAnchorValue;
        SetSelectedButton(-1);
        UpdateUpgradeTexts();
    }

    /// <summary>
    /// The easing covers a fixed fraction of the remaining gap each step, so the panel never quite
    /// lands. For example, with a lerpFactor of 0.2 and a target of 0.5, the anchor goes 0, 0.1,
    /// 0.18, 0.244, and so on.
    /// </summary>
    private void FixedUpdate()
    {
        //Slide towards the correct point.
        rectTransform.anchorMax = new Vector2(1f, Mathf.Lerp(rectTransform.anchorMax.y, targetAnchorValue, lerpFactor));

        //If exiting the menu and the menu is almost off screen completely, turn it off (deactivate it).
        if (targetAnchorValue == 0 && rectTransform.anchorMax.y < 0.01f) {
            // Deactivating the panel means OnEnable runs again on the next activation, which
            // resets the slide and the labels.
            gameObject.SetActive(false);
        }
    }

    public void UpdateUpgradeTexts()
    {
        // This needs an active object tagged "CarManager" that has a CarManager component.
        CarManager carManager = GameObject.FindGameObjectWithTag("CarManager").GetComponent<CarManager>();
        int[] costs = new int[3];
        costs[0] = carManager.GetEngineUpgradeCost();
        costs[1] = carManager.GetHandlingUpgradeCost();
        costs[2] = carManager.GetHealthUpgradeCost();
        for (int i = 0; i < 3; ++i)
        {
            // CarManager returns -1 once every upgrade of a kind is bought. A cost of 0 shows the
            // same "Bought all upgrades" text.
            if (costs[i] > 0)
            {
                costTextOnButtons[i].text = "Upgrade: " + costs[i];
            }
            else
            {
                costTextOnButtons[i].text = "Bought all upgrades";
            }
        }
    }

    public void SetSelectedButton(int index)
    {
        selectedButton = index;
        for (int i = 0; i < upgradeButtons.Length; ++i)
        {
            // All buttons are reset to white first, so at most one button is green at a time.
            upgradeButtons[i].GetComponent<Image>().color = Color.white;
        }
        if (selectedButton != -1)
        {
            // Passing -1 clears the highlight. Any other index must lie within upgradeButtons.
            upgradeButtons[selectedButton].GetComponent<Image>().color = Color.green;
        }
    }

    public void ExitMenu()
    {
        // FixedUpdate then slides the panel down and deactivates it once it falls below 0.01.
        targetAnchorValue = 0f;
    }
}
