/*
 * Lets the player inspect a clue object by turning it. Show opens the menu and stores the clue.
 * Start then attaches the menu to the main camera and places the clue at the centre of a pivot.
 * Each frame, a touch or mouse drag rotates the pivot, and after 3.5 s without input the pivot
 * spins slowly about its vertical axis.
 */
using UnityEngine;
using UnityEngine.UI;

using Renbevan.MenuSystem;

namespace Menus
{
	public class ManipulableClueMenu : Menu<ManipulableClueMenu>
	{
		[SerializeField] private Button closeButton;
		[SerializeField] private Transform pivot;

		private Transform clueObject;

		float idleTime;
		
		void Start()
		{
			transform.SetParent(Camera.main.transform);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			
			closeButton.onClick.AddListener(Hide);
			
			// This runs in Start, so Show must have stored clueObject before the menu's Start
			// runs.
			SetCluePosition(clueObject);
		}

		void Update()
		{
			if (Input.touchCount > 0)
			{
				var touch = Input.GetTouch(0);
				if (touch.phase == TouchPhase.Moved)
				{
					// A vertical drag tilts around x and a horizontal drag turns around y. The x
					// delta is negated so the object follows the finger's direction.
					Vector3 eulerRotation = new Vector3(touch.deltaPosition.y, -touch.deltaPosition.x);
					pivot.Rotate(eulerRotation);
				}

				idleTime = 0;
			}
			else if (Input.GetMouseButton(0))
			{
				Vector3 eulerRotation = new Vector3(Input.GetAxis("Mouse Y"), -Input.GetAxis("Mouse X"));
				pivot.Rotate(eulerRotation * 10f);
				idleTime = 0;
			}
			
			// Input resets idleTime to zero. Once it reaches 3.5 s, the pivot turns 1 degree each
			// frame, so the spin speed depends on frame rate.
			if ((idleTime += Time.deltaTime) >= 3.5f)
			{
				pivot.Rotate(-Vector3.up); 
			}
		}

		private void SetCluePosition(Transform clueObject)
		{
			clueObject.SetParent(pivot);
			clueObject.localPosition = Vector3.zero;
		}

		public static void Show(Transform clueObject)
		{
			Open();
			instance.clueObject = clueObject;
		}

		public static void Hide()
		{
			Close();
		}
	}
}
