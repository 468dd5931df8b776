/*
 * Turns a light object on or off through ChangeStatus.
 */
using UnityEngine;

public class HolojenLightBlinker : MonoBehaviour
{
    // General.
    [SerializeField] private GameObject _lightObject;

    public void ChangeStatus(bool isOn)
    {
        _lightObject.SetActive(isOn);
    }
}
