using UnityEngine;

/// <summary>
/// Moves the followed slider toward the target value so that every jump takes about length seconds.
/// </summary>
public class UISliderFollow : MonoBehaviour
{

	public UISlider slider;
	public float length = 0.5f;

	float speed;

	float targetVal = 1;

	/// This method is called when user changes the value of target slider.
	void OnTargetSliderChange(float val)
	{
		// Speed of moving followed slider (this depends on changed value of Target Slider
		speed = Mathf.Abs((targetVal-val) /length);

		// Save new target slider value to variable to set Followed slider value in next Update call
		targetVal = val;
	}
	
	void Update () 
	{
		if (slider != null && targetVal != slider.value)
		{
			// Change Followed slider value
			slider.value = Mathf.MoveTowards(slider.value,targetVal,speed*Time.deltaTime);
		}
	}
}
