/*
 * Spins a wheel about its z axis so that a chosen target ends at the position marked by the
 * helpers. Init captures the starting rotation, and ResetIt restores it along with full speed.
 * StartRotating computes the total degrees to turn and runs a coroutine that turns at speed, slows
 * near the end, undoes any overshoot and calls the callback. ResetIt must run before each spin,
 * because the previous spin leaves speed at its minimum.
 */
using System;
using System.Collections;
using UnityEngine;

public class WheelOfFortuneRotation : MonoBehaviour
{
    [SerializeField]
    private Transform helperStart;
    [SerializeField]
    private Transform helperEnd;
    [SerializeField]
    private Transform _helper_defaultPoint;


    [SerializeField]
    private int numberOfCycle = 15;

    [SerializeField]
    private float speedAmount = 2000;

    [SerializeField]
    private float startDecreaseDegree = 500;

    [SerializeField]
    private float decreaseSpeedAmount = 50;

    [SerializeField]
    private float minimumSpeed=20;

    private float speed;
    private float decreaseSpeed;

    private Vector2 _defaultLine;
    private Action _onEndRotating;

    private Quaternion _defaultRotation;
    public void Init()
    {
        _defaultLine = _helper_defaultPoint.position - transform.position;
        _defaultRotation = transform.rotation;
    }

    public void ResetIt()
    {
        Reset();
    }

    public void StartRotating(Transform target, Action onEndRotating)
    {
        this._onEndRotating = onEndRotating;
        float degree = CalculatingDegree(target);
        StartCoroutine(RotateIt(degree));
    }

    private IEnumerator RotateIt(float degree)
    {
        
        float addedAmount = 0;
        

        while (true)
        {
            // The step scales with frame time, so speed is in degrees per second.
            float currentAddingAmount = Time.deltaTime*speed;
            addedAmount += currentAddingAmount;
            transform.Rotate(0,0, currentAddingAmount);

            // Slowing starts in the last startDecreaseDegree degrees. With the defaults, speed
            // drops by 50 degrees per second each second and is clamped between 20 and 2000, so
            // the tail is slow and never stops.
            if(addedAmount>degree-startDecreaseDegree && 
                speed>minimumSpeed)
            {
                speed -= Time.deltaTime*decreaseSpeed;
                speed = Mathf.Clamp(speed, minimumSpeed, speedAmount);
            }
            if(addedAmount > degree)
            {
                // The overshoot of the final frame is turned back, so the total turn equals degree
                // exactly.
                float diff = addedAmount - degree;
                transform.Rotate(0, 0,-diff);
                OnRotateEnd();

                break;
            }

            yield return null;
        }
    }

    private float CalculatingDegree(Transform target)
    {
        Vector2 wholeLine = helperEnd.position - helperStart.position;
        Vector2 targetLine = target.position - helperStart.position;

        // Vector2.Angle is unsigned (0 to 180), so the side of the end marker the target lies on
        // supplies the sign below.
        float calculatedAngle = Vector2.Angle(wholeLine, targetLine);

        // For example, with 15 cycles and an angle of 40, a target right of helperEnd gives 5440
        // degrees, and one to its left gives 5360.
        float totalAngle = numberOfCycle * 360 ;
        if (target.position.x > helperEnd.position.x)
        {
            totalAngle += calculatedAngle;
        }else if(target.position.x < helperEnd.position.x)
        {
            totalAngle -= calculatedAngle;
        }
        else if(target.position.x == helperEnd.position.x)
        {
            // When the target is level with helperEnd on x, 180 is added only if it lies above
            // helperStart; otherwise only whole cycles are turned.
            if(target.position.y> helperStart.position.y)
            {
                totalAngle += 180;
            }
        }

        return totalAngle;
    }

    private void Reset()
    {
        transform.rotation = _defaultRotation;
        speed = speedAmount;
        decreaseSpeed = decreaseSpeedAmount;
    }

    private void OnRotateEnd()
    {
        if(_onEndRotating != null)
        {
            _onEndRotating();
        }
    }
}
