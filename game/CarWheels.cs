using UnityEngine;

/// <summary>
/// Car wheels.
/// </summary>
public class CarWheels : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// The rotating speed.
    /// </summary>
    [SerializeField]
    private int speed = 10;

    /// <summary>
    /// The rotating time.
    /// </summary>
    [SerializeField]
    private float rotatingTime;

    /// <summary>
    /// The wheels.
    /// </summary>
    [SerializeField]
    private Transform[] wheels;

    /// <summary>
    /// Is the object rotating.
    /// </summary>
    private bool isRotating;
    #endregion

    #region Internal Methods

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        if (isRotating)
        {
            // Wheels keep their angle when stopped and carry on from there.
            for (int i = 0; i < wheels.Length; i++)
            {
                // Speed is in degrees per second, so 10 turns each wheel 10 degrees per second
                // whatever the frame rate.
                wheels[i].Rotate(new Vector3(0, 0, 1), speed * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Starts the rotating.
    /// </summary>
    public void StartRotating()
    {
        isRotating = true;
    }

    /// <summary>
    /// Stops the rotating.
    /// </summary>
    public void StopRotating()
    {
        isRotating = false;
    }
    #endregion
}
