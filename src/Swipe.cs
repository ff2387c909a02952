using SpinAce;
using UnityEngine;

public class Swipe : MonoBehaviour {
	[SerializeField] private float speedMod = 35f;
	private SensitivityCheck sensitivityCheck;
	private bool isDragging;
	private Vector2 startTouchPos;

	private float swipeDelta;
	private float oldSwipeDelta;

	/// <summary>
	/// Input runs while playing, during a countdown, or whenever a SensitivityCheck is on this
	/// object, so sensitivity can be tested outside a game. It reads input every frame, since the
	/// press and touch-began events last only the frame they happen in.
	/// </summary>
	private void Update() {
		if (SpinAceManager.GameState != GameState.Playing &&
		    !SpinAceManager.UIManager.IsCountdownRunning() && sensitivityCheck == null) return;

		// Mouse inputs
		if (Input.GetMouseButtonDown(0)) {
			isDragging = true;
			startTouchPos = Input.mousePosition;
		}

		else if (Input.GetMouseButtonUp(0)) Reset();

		// Touch inputs
		if (Input.touchCount > 0) {
			switch (Input.GetTouch(0).phase) {
				case TouchPhase.Began:
					isDragging = true;
					startTouchPos = Input.GetTouch(0).position;
					break;

				case TouchPhase.Canceled:
				case TouchPhase.Ended:
					Reset();
					break;
			}
		}

		if (isDragging) {
			// Catches a release missed by the Up/Ended events: no touch and no held button ends
			// the drag.
			if (Input.touchCount == 0 && !Input.GetMouseButton(0)) Reset();
			else CalculateDelta();
		}
	}

	/// <summary>
	/// Returns movement since the previous call, not since the touch began. Example: deltas 40 then
	/// 55 give 15 before the multiplier. The sign flips when GameMode is not Normal.
	/// </summary>
	public float GetSwipeValue() {
		if (!isDragging) return 0;
		var delta = (swipeDelta - oldSwipeDelta) * SpinAceManager.GameEngine.swipeMultiplier * (SpinAceManager.GameMode == GameMode.Normal ? 1 : -1);
		oldSwipeDelta = swipeDelta;
		return delta;
	}

	private void Reset() {
		isDragging = false;
		swipeDelta = 0;
		oldSwipeDelta = 0;
		startTouchPos = Vector2.zero;
	}

	private void CalculateDelta() {
		switch (Application.platform) {
			case RuntimePlatform.Android:
			case RuntimePlatform.IPhonePlayer:
				// Positive when the finger moves left of where it started.
				swipeDelta = startTouchPos.x - Input.GetTouch(0).position.x;
				break;
			default:
				swipeDelta = startTouchPos.x - Input.mousePosition.x;
				break;
		}
	}

	private void Start() {
		sensitivityCheck = GetComponent<SensitivityCheck>();
	}
}
