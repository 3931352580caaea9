/*
 * Clamps a value into the range from minValue to maxValue, shows it as the label's text, and tints
 * the label between two colors according to where the value sits in that range.
 */
using UnityEngine;
using PFExtensions;

[RequireComponent(typeof(UILabel))]
public class ColorProgressAnimator : MonoBehaviour
{
    public UILabel target;
    public float maxValue;
    public float minValue;
    public Color minValueColor = Color.red;
    public Color maxValueColor = Color.green;
    [SerializeField]
    private float _currentValue;

    void Awake()
    {
        if(target == null)
        {
            target = GetComponent<UILabel>();
        }
    }

    public void SetValue(float newValue)
    {
        _currentValue = newValue.ToLimited(minValue, maxValue);
        float currentProgress = _currentValue - minValue; // it compensating min value bound
        float boundsProgress = maxValue - minValue;
        // Example: min 0, max 200 and value 50 give 50 / 200 = 0.25, which is a color a quarter of
        // the way from minValueColor to maxValueColor.
        float actualProgress = currentProgress / boundsProgress;

        if (target == null)
        {
            // Awake is called directly so SetValue also works when it runs before Unity has run
            // Awake on this component.
            Awake();
        }

        target.text = _currentValue.ToString();
        target.color = Color.Lerp(minValueColor, maxValueColor, actualProgress);
    }
}
