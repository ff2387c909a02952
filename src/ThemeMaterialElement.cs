/*
 * Gives its mesh the current sky's forward or rotating tunnel material, picked by skyMaterialType.
 * Outside play the swap is immediate; while Playing the material's _Color fades from white to
 * black, the material is swapped after one second, then it fades back to white. Fades step t by
 * 0.02 every 0.02 s through InvokeRepeating, and for the forward tunnel each step also points
 * RenderSettings.skybox at this renderer's material.
 */
using System.Collections;
using UnityEngine;

public class ThemeMaterialElement : MonoBehaviour {
	[SerializeField]
	private SpinAce.SkyMaterialType skyMaterialType;
	
	private MeshRenderer meshRenderer;
	
	private float t;

	void Start() {
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		UpdateMaterial();
	}

	public void UpdateMaterial() {
		StartCoroutine(ChangeMaterial());
	}
	
	private IEnumerator ChangeMaterial() {
		if (meshRenderer != null) {
			if (SpinAce.SpinAceManager.GameState == SpinAce.GameState.Playing) {
				// About fifty steps bring t to 1, close to the one-second wait; the clamp in each
				// step stops rounding from going past 1.
				t = 0;
				InvokeRepeating("BlackIn", 0, 0.02f);
				yield return new WaitForSeconds(1f);
			}
			

			switch (skyMaterialType) {
				case SpinAce.SkyMaterialType.ForwardTunnel:
					// Read after the wait, so a theme change during the fade uses the newest sky.
					meshRenderer.material = SpinAce.SpinAceManager.ThemeManager.SkyMaterial.forwardTunnelMaterial;
					break;
				case SpinAce.SkyMaterialType.RotatingTunnel:
					meshRenderer.material = SpinAce.SpinAceManager.ThemeManager.SkyMaterial.rotatingTunnelMaterial;
					break;
			}

			if (SpinAce.SpinAceManager.GameState == SpinAce.GameState.Playing) {
				t = 0;
				InvokeRepeating("BlackOut", 0, 0.02f);
			}
		}
	}
	private void BlackIn() {
		t += 0.02f;

		if (t > 1f)
			t = 1f;

		if (skyMaterialType == SpinAce.SkyMaterialType.ForwardTunnel) {
			if (RenderSettings.skybox != meshRenderer.material) {
				RenderSettings.skybox = meshRenderer.material;
			}
		}
		
		meshRenderer.material.SetColor("_Color", Color.Lerp(Color.white, Color.black, t));

		if (t >= 1f) {
			CancelInvoke("BlackIn");
		}
	}
	
	private void BlackOut() {
		t += 0.02f;

		if (t > 1f)
			t = 1f;
		
		if (skyMaterialType == SpinAce.SkyMaterialType.ForwardTunnel) {
			if (RenderSettings.skybox != meshRenderer.material) {
				RenderSettings.skybox = meshRenderer.material;
			}
		}

		meshRenderer.material.SetColor("_Color", Color.Lerp(Color.black, Color.white, t));

		if (t >= 1f) {
			CancelInvoke("BlackOut");
		}
	}
}
