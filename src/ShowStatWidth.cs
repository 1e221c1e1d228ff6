/*
 * Animates the width of one stat bar toward the selected car's ratio for that stat, taken from
 * CarManager. The bar's starting width counts as a ratio of 1. The bar moves at a fixed rate each
 * frame instead of jumping.
 */
using UnityEngine;
using TMPro;

public class ShowStatWidth : MonoBehaviour
{
    [Tooltip("A reference to the CarManager script.")]
    public CarManager carManager;
    [Tooltip("The rect transform on the stat image.")]
    public RectTransform rectTransform;

    [Tooltip("The name of the stat shown in upper camel case.")]
    public string statToShow;

    [Tooltip("The displayed width can change by this much per second.")]
    public float widthChangePerSecond;

    private float maxWidth;
    private float currentWidth;

    void Start()
    {
        currentWidth = rectTransform.sizeDelta.x;
        // The width set in the editor is kept as full scale, so a ratio of 0.5 targets half of it.
        maxWidth = currentWidth;
    }

    void Update()
    {
        float targetWidth = 0;
        // statToShow must exactly match one of these four names. If none matches, the target stays
        // 0 and the bar shrinks away.
        if (statToShow.Equals("Acceleration"))
        {
            targetWidth = maxWidth * carManager.GetAccelerationRatio();
        }
        if (statToShow.Equals("Speed"))
        {
            targetWidth = maxWidth * carManager.GetSpeedRatio();
        }
        if (statToShow.Equals("Handling"))
        {
            targetWidth = maxWidth * carManager.GetHandlingRatio();
        }
        if (statToShow.Equals("Health"))
        {
            targetWidth = maxWidth * carManager.GetHealthRatio();
        }
        // Each frame moves a fixed step toward the target. For example, 100 per second at a
        // deltaTime of 0.02 gives a step of 2.
        float widthChange = Mathf.Sign(targetWidth - currentWidth) * widthChangePerSecond * Time.deltaTime;

        currentWidth += widthChange;
        // This snaps the width onto the target once it gets close. For example, with a step of 2,
        // a width of 96.5 heading to 100 becomes 98.5, which is within 3, so it snaps to 100.
        if (Mathf.Abs(currentWidth - targetWidth) <= 1.5f * widthChange) {
            currentWidth = targetWidth;
        }
        rectTransform.sizeDelta = new Vector2(currentWidth, rectTransform.sizeDelta.y);
    }
}
