/*
 * Tunnel segment: forward tunnels spin about their local forward axis each frame while the shared
 * static isTunnelRotating is set, by 0.5 degrees times the engine speed multiplier per frame.
 */
using System.Collections.Generic;
using SpinAce;
using UnityEngine;

public class Tunnel : MonoBehaviour {
	[SerializeField] private bool isForwardTunnel;
	public Transform endConnector;

	[SerializeField] public List<Vector3> spawnRotation;

	public static bool isTunnelRotating;

	private Transform tr;

	private void Start() {
		tr = transform;
	}

	public static void SetRotating(bool state) {
		isTunnelRotating = state;
	}

	private void Update() {
		if (isForwardTunnel) {
			if (isTunnelRotating) {
				tr.Rotate(Vector3.forward, 0.5f * SpinAceManager.GameEngine.SpeedMultiplier);
			}
		}
	}

	public void ChangeRotation() {
		if (!tr) tr = gameObject.transform;
		// Consumes the first entry, so each call applies the next stored rotation; an empty list
		// throws.
		tr.rotation = Quaternion.Euler(spawnRotation[0]);
		spawnRotation.RemoveAt(0);
	}
}
