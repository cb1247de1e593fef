/*
 * Lets the pointer drag an object inside a clamped X/Y box and, after a quick release, glides it
 * vertically toward a point up to 5 units away. Each frame, Update handles press, hold and release
 * in turn. Press records the start position and the touch offset, hold moves the object, and
 * release picks a glide target. If the press lasted under tapLimit seconds, CheckOffset may start
 * the glide, which later frames advance by lerping.
 */
using UnityEngine;

public class DragObject : MonoBehaviour, SELVARIA.Toolkit.IResetable
{
	private Camera myCamera;

	private float maxVelocity = 4.0f;
	public GameObject gameObjectToDrag;
	private Vector3 GOcenter;
	private Vector3 touchPosition;
	private Vector3 offset;
	private Vector3 newGoCenter;

	public float minX;
	public float maxX;
	public float minY;
	public float maxY;
	private Vector3 previousPoint;
	private Vector3 inertiaStartPoint;
	private Vector3 inertiaEndPoint;
	public float offsetDistanceUp;
	public float offsetDistanceDown;
	private float velocity;

	private float tapLimit = 0.3f;
	private float smoothTime = 1.8f;
	private bool beginTime;
	private bool beginInertia;
	private float tapTimer;

	private RaycastHit hit;

	private bool draggingMode;

	private void OnEnable()
	{
		ResetContent();
	}

	public void ResetContent()
	{
		// ResetContent runs from OnEnable, so an object named RoomCamera must exist by then;
		// otherwise Find returns null and the GetComponent call throws.
		myCamera = GameObject.Find("RoomCamera").GetComponent<Camera>();
		previousPoint = gameObjectToDrag.transform.position;

		// Move the painting texture on top of the eraser when puzzle begins
		SpriteRenderer[] rends = gameObjectToDrag.GetComponentsInChildren<SpriteRenderer>();

		foreach (SpriteRenderer rend in rends)
		{
			rend.sortingLayerName = "testLayer";
		}
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			tapTimer = 0;
			velocity = 0;
			beginTime = true;
			beginInertia = false;
			smoothTime = 1.8f;
			previousPoint = gameObjectToDrag.transform.position;
			Ray ray = myCamera.ScreenPointToRay(Input.mousePosition);

			// Only a touch on the serialized object (or a child of it) starts a drag.
			if (Physics.Raycast(ray, out hit) && hit.collider.transform.IsChildOf(gameObjectToDrag.transform))
			{
				GOcenter = gameObjectToDrag.transform.position;
				touchPosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
				// Keeping the offset between the touch and the centre stops the object from
				// jumping so that its centre sits under the finger.
				offset = (touchPosition - GOcenter);
				draggingMode = true;
			}
		}

		if (Input.GetMouseButton(0) && draggingMode)
		{
			touchPosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
			newGoCenter = touchPosition - offset;
			float boundedX = Mathf.Clamp(newGoCenter.x, minX, maxX);
			float boundedY = Mathf.Clamp(newGoCenter.y, minY, maxY);
			// Z comes from the press-time centre, so the depth of the touch point never changes
			// the object's depth.
			gameObjectToDrag.transform.position = new Vector3(boundedX, boundedY, GOcenter.z);
		}

		if (Input.GetMouseButtonUp(0))
		{
			print(tapTimer + "IS THE TAP TIME");
			beginTime = false;
			draggingMode = false;
			inertiaStartPoint = gameObjectToDrag.transform.position;
			// The glide follows the net vertical move since the press. For example, a start y of 1
			// and a release y of 2 give a target y of 7, capped at maxY. With no vertical move,
			// the previous target is kept.
			if (inertiaStartPoint.y > previousPoint.y)
			{
				inertiaEndPoint = new Vector3(inertiaStartPoint.x, inertiaStartPoint.y + 5f, GOcenter.z);
				if (inertiaEndPoint.y >= maxY)
				{
					inertiaEndPoint.y = maxY;
				}
			}
			else if (inertiaStartPoint.y < previousPoint.y)
			{
				inertiaEndPoint = new Vector3(inertiaStartPoint.x, inertiaStartPoint.y - 5f, GOcenter.z);
				if (inertiaEndPoint.y <= minY)
				{
					inertiaEndPoint.y = minY;
				}
			}
			if (tapTimer < tapLimit)
			{
				CheckOffset(inertiaStartPoint.y, previousPoint.y);
			}
		}

		if (beginTime)
		{
			tapTimer += Time.deltaTime;
		}
		if (beginInertia)
		{
			gameObjectToDrag.transform.position = new Vector3(gameObjectToDrag.transform.position.x,
				Mathf.Lerp(inertiaStartPoint.y, inertiaEndPoint.y, velocity), GOcenter.z);

			// smoothTime falls by 0.05 per frame from 1.8 to 0, so velocity, the lerp factor, gets
			// smaller steps and stops growing after 36 frames.
			smoothTime -= 0.05f;
			if (smoothTime <= 0)
			{
				smoothTime = 0;
			}
			velocity += smoothTime*Time.deltaTime;
		}
	}

	void CheckOffset(float start, float end)
	{
		// Start minus end is positive for an upward drag. Inertia starts when the offset is above
		// offsetDistanceDown or below offsetDistanceUp.
		float offset = start - end;
		print(offset + "IS THE CURRENT OFFSET");
		if (offset > offsetDistanceDown)
		{
			beginInertia = true;
		}
		if (offset < offsetDistanceUp)
		{
			beginInertia = true;
		}
	}
}
