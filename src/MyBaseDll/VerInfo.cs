/*
 * Shapes that JsonUtility fills from a version file: one overall version plus a name and version
 * for each file.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyBaseDll
{
[System.Serializable]
public class VerInfoItem
{
    public string name;
    public int ver;
}
[System.Serializable]
public class VerInfo
{
    public int ver;
    public VerInfoItem[] item;
}
}
