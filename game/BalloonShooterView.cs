/*
 * Empty component with no fields; its Start and Update hooks do nothing.
 */
using UnityEngine;

public class BalloonShooterView : MonoBehaviour
{
	void Start ()
    {
	
	}
	
	void Update ()
    {
	
	}
}
