// Stand-in for the iTween plug-in: ScaleTo and MoveTo move localScale / position to the goal frame
// by frame, reaching it exactly at the given time.
using UnityEngine;

public class iTween : MonoBehaviour
{
    private bool mScale;
    private Vector3 mFrom;
    private Vector3 mTo;
    private double mStart;
    private float mTime;

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Add(target, true, target.transform.localScale, scale, time);
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        Add(target, false, target.transform.position, position, time);
    }

    private static void Add(GameObject target, bool scale, Vector3 from, Vector3 to, float time)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.mScale = scale;
        tween.mFrom = from;
        tween.mTo = to;
        tween.mStart = Player.sTime;
        tween.mTime = time;
    }

    private void Update()
    {
        bool done = Player.Due(mStart + mTime);
        Vector3 v = done ? mTo : Vector3.Lerp(mFrom, mTo, (float)((Player.sTime - mStart) / mTime));
        if (mScale)
            transform.localScale = v;
        else
            transform.position = v;
        if (done)
            Destroy(this);
    }
}
