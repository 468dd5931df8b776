using UnityEngine;

/// <summary>
/// Pulses an object: grows to amount times its size and back, each half taking scaleTime / 2, with
/// delayTime between pulses.
/// </summary>
public class ScaleAnimator : MonoBehaviour
{
    
    [SerializeField]
    float amount;

    [SerializeField]
    float scaleTime;

    [SerializeField]
    float delayTime;

    [SerializeField]
    iTween.EaseType easeType;

    private bool isStoped = false;

    // Use this for initialization
    void Start()
    {
        // Starting through OnComplete makes the first pulse wait delayTime as well.
        OnComplete();
    }

    void Forth(){
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * amount, "time", scaleTime / 2f, "easetype", easeType,
                           "looptype", iTween.LoopType.none, "oncomplete", "Back", "oncompletetarget", gameObject));
    }

    void Back(){
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", scaleTime / 2,
                           "easetype", easeType, "looptype", iTween.LoopType.none, "oncomplete", "OnComplete", "oncompletetarget", gameObject));
    }
 
    void OnComplete(){
        if (!isStoped)
            Invoke("Forth", delayTime);
    }

    public void StopAnimation(){
        // The flag and CancelInvoke stop the next pulse; iTween.Stop ends a pulse in progress, which
        // may leave the object partly scaled.
        isStoped = true;
        CancelInvoke("Forth");
        iTween.Stop(gameObject);
    }

    public void StartAnimation(){
        isStoped = false;
        OnComplete();
    }
}
