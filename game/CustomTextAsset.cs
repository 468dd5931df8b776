/*
 * Plain holder pairing a text name with its data string.
 */
using UnityEngine;

public class CustomTextAsset {
	public string name;
	public string data;
}
