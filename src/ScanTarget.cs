/*
 * Raises scanEvent with its quad and bottle type on every frame in which data capture is on, the
 * renderer is visible and the object faces the main camera's direction. While capture is off and
 * the menu is not in SingleBottle, it returns the parent to the position recorded in Start.
 */
using UnityEngine;
using Vuforia;
using UnityEngine.Events;
using System;

public class ScanTarget : MonoBehaviour
{
	public struct QuadInfo
	{
		public PlaylistsDataHolder.eBottleType bottleType;
		public GameObject targetQuad;

		public QuadInfo(GameObject quad, PlaylistsDataHolder.eBottleType type)
		{
			targetQuad = quad;
			bottleType = type;
		}
	}

	[Serializable]
	public class ScanEvent : UnityEvent<QuadInfo> { }

	public MenuController menuCont			= null;
	public ScanEvent scanEvent				= null;
	public GameObject targetQuad			= null;

	public PlaylistsDataHolder.eBottleType bottleType;

	public float facingThreshold;
	private bool facingCamera;
	private Vector3 parentOriginalPos;

	void Start()
	{
		if (scanEvent == null)
		{
			scanEvent = new ScanEvent();
		}

		parentOriginalPos = transform.parent.position;
	}

	void Update()
	{
		if (CLVuforiaManager.Instance.isCapturingData == true)
		{
			// Both forwards are unit vectors, so a dot above 0.9 means they are less than about 26
			// degrees apart.
			facingCamera = Vector3.Dot(Camera.main.transform.forward, this.transform.forward) > 0.9f;

			if (GetComponent<Renderer>().isVisible && facingCamera)
			{
				scanEvent.Invoke(new QuadInfo(targetQuad, bottleType));
			}
		}
		else
		{
			if ((menuCont.GetCurrentState() != MenuController.MenuStates.SingleBottle) && transform.parent.position != parentOriginalPos)
			{
				transform.parent.position = parentOriginalPos;
				facingCamera = false;
			}
		}
	}
}
