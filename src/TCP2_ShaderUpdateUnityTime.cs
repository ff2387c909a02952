using UnityEngine;

/// <summary>
/// Sample script updating global unityTime shader variable
/// </summary>
public class TCP2_ShaderUpdateUnityTime : MonoBehaviour
{
	void LateUpdate ()
	{
		// Runs after every Update, so shaders reading unityTime see this frame's time.
		Shader.SetGlobalFloat("unityTime", Time.time);
	}
}
