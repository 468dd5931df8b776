/*
 * When this can's trigger touches a collider named "Wall", it sends ChangeCanIndex with itself to
 * this object and its ancestors; nothing fails if none of them handles it.
 */
using UnityEngine;

public class CanView : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.name.Equals("Wall"))
        {
            EffectiveDestroy();
        }
    }

    private void EffectiveDestroy()
    {
        SendMessageUpwards("ChangeCanIndex", gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
