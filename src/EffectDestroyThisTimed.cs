/*
 * Destroys its game object destroyTime seconds after start. Unless CanRepeat is set, it first
 * removes any sibling with the same name, so only the newest copy stays under a parent.
 */
using UnityEngine;

public class EffectDestroyThisTimed : MonoBehaviour
{
    public float destroyTime = 5f;
    public bool CanRepeat = false;
    float liveTime;

    bool IsPause = false;

    public void SetPause(bool p = false)
    {
        IsPause = p;
    }

    void Start()
    {
        if (!CanRepeat)
        {
            if (transform.parent != null)
            {
                string name = transform.name;

                // Counts down from the last child because each immediate removal re-indexes the
                // children after it.
                for (int n = transform.parent.childCount - 1; n >= 0; n--)
                {
                    GameObject go = transform.parent.GetChild(n).gameObject;

                    if ((name == go.name) && (go != gameObject))
                    {
                        DestroyImmediate(go);
                    }
                }
            }
        }

        Destroy(gameObject, destroyTime);
    }
}
