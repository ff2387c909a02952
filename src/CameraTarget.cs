/*
 * Points this object at a target transform every frame, including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraTarget : MonoBehaviour
{
    public Transform m_TargetOffset;

	void LateUpdate ()
    {
        transform.LookAt(m_TargetOffset);
    }
}
