/*
 * Shows the night light only at night, checked once at Start.
 */
using UnityEngine;

public class NightLightView : BaseView
{
	private void Start()
	{
		gameObject.SetActive(!CityView.isDayTime);
	}
}
