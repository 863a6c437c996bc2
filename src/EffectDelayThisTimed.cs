/*
 * Hides its game object on start, then uses Invoke to schedule DelayFunc, which switches it back
 * on after delayTime seconds.
 */
using UnityEngine;

public class EffectDelayThisTimed : MonoBehaviour
{
    public float delayTime = 0.5f;
    float afterTime;

    bool IsPause = false;

    void Start()
    {
        transform.gameObject.SetActive(false);
        Invoke("DelayFunc", delayTime);
        afterTime = delayTime;
    }

    void DelayFunc()
    {
        gameObject.SetActive(true);
    }



    public void SetPause(bool p = false)
    {
        IsPause = p;
    }
}
