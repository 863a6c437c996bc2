/*
 * Handles the lifetime of a spawned effect. On start it removes any sibling with the same name.
 * Each frame it can snap to a followed transform. It destroys itself once a watched animation clip
 * stops playing, or when a timer set through SetDestroyTime runs out.
 */
using UnityEngine;

public class EffectDestroyEx : MonoBehaviour
{
    string aniName = "";
    Animation ani;
    bool bAni = false;

    bool bFollow = false;
    Transform follow;

    public void SetFollowInfo(Transform target)
    {
        bFollow = true;
        follow = target;
    }

    public void SetDestroyTime(float destroyTime)
    {
        Destroy(gameObject, destroyTime);
    }

    public void SetAniName(Transform target, string name)
    {
        bAni = true;
        aniName = name;
        ani = target.GetComponent<Animation>();
    }

    void Start()
    {
        if (transform.parent != null)
        {
            string name = transform.name;

            // Walks the children from last to first so that destroying one at once does not shift
            // the indices still to be visited.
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

    void LateUpdate()
    {
        if (bFollow && follow != null)
        {
            transform.position = follow.position;
        }

        if (bAni && !ani.IsPlaying(aniName))
        {
            DestroyImmediate(gameObject);
        }
    }
}
