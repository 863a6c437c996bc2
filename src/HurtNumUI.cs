/*
 * Shows a floating damage label whose characters are Image children of a child named "P": a sign
 * image "t" and digit slots at child indices 1 through 10. SetNNum hides the sign and shows "n"
 * digit sprites, SetCNum shows the "cT" sign with "c" digits, and SetMiss shows only the "nT"
 * sign. Each setter turns on the slots it uses and hides the rest. SetAniInfo then places, grows
 * and lifts the label, and destroys it when the animation time ends.
 */
using MyBaseDll;
using UnityEngine;
using UnityEngine.UI;

public class HurtNumUI : MonoBehaviour
{
    /// <summary>
    /// 设置N数字
    /// </summary>
    /// <param name="num"></param>
    public void SetNNum(int num)
    {
        Transform tran = transform.Find("P");

        GameObject sig = tran.Find("t").gameObject;
        sig.SetActive(false);

        int i;
        string str = num.ToString();
        // Digit i goes into child i + 1, so 305 loads sprites "n3", "n0" and "n5" into children 1
        // to 3.
        for (i = 0; i < str.Length; i++)
        {
            GameObject imgGo = tran.GetChild(i + 1).gameObject; 
           
            Image img = imgGo.GetComponent<Image>();
            img.overrideSprite = MyFunction.Instance.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", ("n" + str[i]));
            img.SetNativeSize();
    
            imgGo.SetActive(true);
        }

        // The loop carries on from the first unused slot and hides it and every later slot up to
        // child 10, so digits left from a longer earlier number are not shown.
        for (; i < 10; i++)
        {
            tran.GetChild(i + 1).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 设置C数字
    /// </summary>
    /// <param name="num"></param>
    public void SetCNum(int num)
    {
        Transform tran = transform.Find("P");

        Image signImg = tran.Find("t").GetComponent<Image>();
        signImg.overrideSprite = MyFunction.Instance.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", "cT");
        signImg.SetNativeSize();

        tran.Find("t").gameObject.SetActive(true);

        int i;
        string str = num.ToString();
        // Same digit layout as SetNNum, but the sprites use the "c" prefix.
        for (i = 0; i < str.Length; i++)
        {
            GameObject imgGo = tran.GetChild(i + 1).gameObject;
            Image img = imgGo.GetComponent<Image>();
            img.overrideSprite = MyFunction.Instance.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", ("c" + str[i]));
            img.SetNativeSize();

            imgGo.SetActive(true);
        }

        for (; i < 10; i++)
        {
            tran.GetChild(i + 1).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 设置未命中
    /// </summary>
    public void SetMiss()
    {
        Transform tran = transform.Find("P");

        Image signImg = tran.Find("t").GetComponent<Image>();
        signImg.overrideSprite = MyFunction.Instance.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", "nT");
        signImg.SetNativeSize();

        tran.Find("t").gameObject.SetActive(true);

        // With no digits in use, all ten slots are hidden.
        for (int i = 0; i < 10; i++)
        {
            tran.GetChild(i + 1).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 设置动画
    /// </summary>
    /// <param name="disTime"></param>
    /// <param name="startPos"></param>
    public void SetAniInfo(float disTime,Vector3 startPos)
    {
        transform.localPosition = new Vector3(startPos.x, startPos.y + 10, startPos.z);
        // LookAt turns the object's forward axis toward the camera, so the negative x scale flips
        // it horizontally to keep the digits readable.
        transform.localScale = new Vector3(-0.05f, 0.05f, 1);
        transform.LookAt(Camera.main.transform.position);
        // The scale doubles from 0.05 to 0.1 over disTime, and the x value stays negative so the
        // flip is kept.
        iTween.ScaleTo(gameObject, new Vector3(-0.1f, 0.1f, 1), disTime);
        // The label rises from 10 to 25 units above startPos.
        iTween.MoveTo(gameObject, new Vector3(startPos.x, startPos.y + 25, startPos.z), disTime);
        // Destroying it after disTime removes the object just as both tweens finish.
        Destroy(gameObject, disTime);
    }
}
