/*
 * Moves a single bullet straight up in UI space and scores the cans it passes. Each frame it
 * raycasts in 2D from the previous world position to the current one, so hits are found along the
 * whole step and not just at its end point. Past anchored y 800 it stops and tells the game, which
 * starts the post-shot pause.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class CasinoGunBullet : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTr;

    /// <summary>
    /// Anchored units per second.
    /// </summary>
    [SerializeField]
    private ObscuredFloat moveSpeed = 12 * 100;

    private bool _isMoving = false;

    private Vector3 _lastPos;

    void Update()
    {
        if (_isMoving)
        {
            rectTr.anchoredPosition += new Vector2(0, moveSpeed * Time.deltaTime);
            CheckRayCast();
            if (IsOutOfRange())
            {
                Stop();
            }
            // Kept in world space to serve as the next frame's raycast origin.
            _lastPos = rectTr.position;
        }
    }

    public void Shoot(Vector2 startPos)
    {
        // A second shot is ignored while one is in flight.
        if (_isMoving)
            return;
        rectTr.anchoredPosition = startPos;
        _lastPos = rectTr.position;
        _isMoving = true;
    }

    private void Stop()
    {
        _isMoving = false;
        CasinoGun.Instance.SetShootingFinished();
    }

    private void CheckRayCast()
    {
        // Skips a zero-length ray when the bullet has not moved.
        if (rectTr.position == _lastPos)
            return;

        Vector3 direction = rectTr.position - _lastPos;
        RaycastHit2D[] raycastHits = Physics2D.RaycastAll(_lastPos, direction, direction.magnitude);
        for (int i = 0; i < raycastHits.Length; i++)
        {
            if (raycastHits[i].collider.gameObject.tag == CasinoGun.TAG__CAN)
            {
                CasinoGunCan can = raycastHits[i].collider.gameObject.GetComponent<CasinoGunCan>();
                // Dead cans are skipped, so a can scores only once until it is revived.
                if (!can.IsDead)
                {
                    can.SetIsDead(true);
                    CasinoGun.Instance.AddScore((int)can.Score);
                }    
            }
        }
    }

    private bool IsOutOfRange()
    {
        if (rectTr.anchoredPosition.y > 800)
            return true;
        return false;
    }
}
