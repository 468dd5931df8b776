/*
 * Plays a walk animation and makes a character jump on Space. One coroutine moves it up until its
 * world y reaches jumpHeight. It then starts a second coroutine that moves it down 1.5 times as
 * fast until it reaches the y recorded in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestRunner : MonoBehaviour
{
    public Transform karimObj;
    public Animator karim;
    public float jumpSpeed = 3f;
    float firstYPos;
    public float jumpHeight = 3f;

    // Use this for initialization
    void Start()
    {
        karim.Play("karim_walk");
        // The landing height is recorded once, so JumpDown always returns to this value.
        firstYPos = karimObj.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            StartCoroutine(JumpUp());
        }
    }

    IEnumerator JumpUp()
    {
        while (true)
        {
            karimObj.Translate(Vector3.up * jumpSpeed * Time.deltaTime);
            // Compares the absolute world y, not the rise above firstYPos.
            if (karimObj.position.y >= jumpHeight)
            {
                StartCoroutine(JumpDown());
                break;
            }
            else
            {
                yield return null;
            }
        }
    }

    IEnumerator JumpDown()
    {
        while (true)
        {
            karimObj.Translate(Vector3.down * jumpSpeed * 1.5f * Time.deltaTime);
            if (karimObj.position.y <= firstYPos)
            {
                // Snaps to the recorded height, because the last step of the frame usually
                // overshoots below it.
                karimObj.position = new Vector3(karimObj.position.x, firstYPos);
                break;
            }
            else {
                yield return null;
            }
        }
    }
}
