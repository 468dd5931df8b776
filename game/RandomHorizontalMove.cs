/*
 * Sways the object along its local x axis between StartIt and StopIt, reversing direction whenever
 * the running offset from the start passes the limit.
 */
using UnityEngine;

public class RandomHorizontalMove : MonoBehaviour
{
    [SerializeField]
    private float speed = 1;

	[SerializeField]
	private float translocateValue = 1;
    
    private float x;
    private float addedValue;
    private int sign = 1;
    private bool shouldMove;
	private Vector3 mainPos;

	internal void StartIt()
	{
		shouldMove = true;
        mainPos = transform.position;
        x = 0;
		sign = 1;
		addedValue = 0;
	}

	internal void StopIt()
	{
		shouldMove = false;
		transform.position = new Vector3(mainPos.x,transform.position.y,transform.position.z);
	}

	void Update()
	{
		if (shouldMove)
		{
			x = Time.deltaTime * speed * sign;
			addedValue += x;
		
			// The flip happens only after the offset overshoots, so it can pass the limit by up to
			// one frame's step.
			if (addedValue > translocateValue || addedValue < -translocateValue)
			{
				sign *= -1;
			}

			transform.Translate(x, 0, 0);
		}
	}
}
