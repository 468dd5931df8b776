/*
 * While any 2D trigger overlaps this item, its light is on; each entry also plays the wheel rotate
 * sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelItemLighter : MonoBehaviour
{
    [SerializeField]
    private Image light;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        light.enabled = true;
        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoWheelOfForRotate);
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        light.enabled = false;
    }
}
