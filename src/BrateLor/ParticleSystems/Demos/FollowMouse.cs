/*
 * Each frame, eases this object toward the mouse cursor's world position at a fixed depth in front
 * of the main camera.
 */
namespace BrateLor.ParticleSystems.Demos
{
	using UnityEngine;

	[System.Serializable]
	public class FollowMouse : MonoBehaviour
	{
		public float speed = 8;
		public float distanceFromCamera = 5.0f;

		void Awake()
		{
		}

		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			var mouse = Input.mousePosition;
			mouse.z = distanceFromCamera;

			var pos = Camera.main.ScreenToWorldPoint(mouse);

			// The factor 1 - exp(-speed * deltaTime) keeps the easing independent of frame rate;
			// with speed 8 and deltaTime 0.1 it moves about 55% of the remaining distance.
			var result = Vector3.Lerp(transform.position, pos, 1 - Mathf.Exp( -speed * Time.deltaTime ));
			transform.position = result;
		}

		void LateUpdate()
		{
		}
	}
}
