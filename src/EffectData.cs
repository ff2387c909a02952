/*
 * Serializable settings for one effect: a prefab, a time in seconds, position, rotation, scale and
 * sorting values, plus foldout flags for inspector display.
 */
using System;
using UnityEngine;
[Serializable]
public class EffectData
{
    public bool m_bFoldoutOpen = true;
        
    public float m_fTimeSec;
    public GameObject m_goEffect;
    public bool m_bTransformFoldout = true;
    public Vector3 m_goPos = new Vector3(0, 0, 0);
    public Vector3 m_goRotation = new Vector3(0, 0, 0);
    public Vector3 m_goScale = new Vector3(1, 1, 1);

    public bool m_bSortingFoldout = true;
    public int m_SortingLayerID;
    public int m_SortingOrder;
}
