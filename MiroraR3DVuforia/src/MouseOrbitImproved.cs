using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Orbit with zoom")]
public class MouseOrbitImproved : MonoBehaviour
{
	//Press reset to return the position to those marked here.
	public Transform target;
	/// <summary>
	/// The fields below are the starting values that Reset lerps back to; x and y are yaw and pitch
	/// in degrees.
	/// </summary>
	public float distance = 5.0f;
	public float xSpeed = 120.0f;
	public float ySpeed = 120.0f;
	public float pinchSpeed = 1.0f;
	public float resetSpeed = 0.5f;

	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;

	public float distanceMin = .5f;
	public float distanceMax = 15f;

	public bool reset = false;

	private float curDist;
	private float lastDist;

	public float x = 0.0f;
	public float y = 0.0f;

	private float startX = 0;
	private float startY = 0;
	private float startDist = 0;

	private float currX;
	private float currY;
	private float currDist;
	private float resetStep;

	private float touchTime;

	private Touch touch1;
	private Touch touch2;

	private Camera thisCamera;

	// Use this for initialization
	void  Start ()
	{
		thisCamera = GetComponent<Camera>();
		var angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;


		startX = x;
		startY = y;
		startDist = distance;
	}

	// Update is called once per frame
	void  Update ()
	{

		//Place the script on the camera you want to control, and set the target to the object you want it to rotate around.
		if (target && thisCamera.enabled)
		{
			// Each scroll unit moves the camera 5 units, limited to the distance range.
			distance -= Input.GetAxis("Mouse ScrollWheel") * 5f;
			distance = Mathf.Clamp (distance, distanceMin, distanceMax);

			if (!reset)	//No reset so we allow cam management from the user
			{
				//For touch input.
				if (Input.touchCount == 1)
				{
					if (Input.GetTouch(0).phase == TouchPhase.Moved)
					{
						touch1 = Input.GetTouch(0);
						// The 0.02 factor scales pixel or axis deltas into degrees; with xSpeed
						// 120 a 10 pixel drag turns the view 24 degrees.
						x += touch1.deltaPosition.x * xSpeed * 0.02f;
						y -= touch1.deltaPosition.y * ySpeed * 0.02f;
					}
				}
				if (Input.touchCount > 1)
				{
					if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
					{
						touch1 = Input.GetTouch(0);
						touch2 = Input.GetTouch(1);
						curDist = Vector2.Distance(touch1.position, touch2.position);
						// Fingers spreading moves the camera closer, pinching moves it away, by
						// the delta spread times pinchSpeed / 10. lastDist persists between
						// gestures, so the first frame of a new pinch compares against the old
						// one.
						if (curDist  > lastDist)
						{
							distance -= Vector2.Distance(touch1.deltaPosition, touch2.deltaPosition) * pinchSpeed / 10;
						}
						else
						{
							distance += Vector2.Distance(touch1.deltaPosition, touch2.deltaPosition) * pinchSpeed / 10;
						}
						lastDist = curDist;
					}
				}

			// Mouse drag runs only with no touches so a touch that also sets the mouse button is
			// not counted twice.
			if (Input.GetMouseButton (0) && Input.touchCount == 0) {//Should enable click while rotating
				x += Input.GetAxis ("Mouse X") * xSpeed * 0.02f;
				y -= Input.GetAxis ("Mouse Y") * ySpeed * 0.02f;
			}
			}
			else	//We are currently reseting the view. It lerps to initial values.
			{
				// resetStep goes from 0 to 1 over 1 / resetSpeed seconds, 2 seconds at 0.5, and is
				// then eased with smoothstep.
				resetStep += Time.deltaTime * resetSpeed;

				if (resetStep > 1)
				{
					resetStep = 1.0f;
				}

				var smoothStep = resetStep * resetStep * (3.0f - 2.0f * resetStep); // SmoothStep

				x = Mathf.Lerp(currX, startX, smoothStep);
				y = Mathf.Lerp(currY, startY, smoothStep);
				distance = Mathf.Lerp(currDist, startDist, smoothStep);

				// Exact equality holds once smoothStep reaches 1, since Lerp then returns the
				// target value.
				if (x == startX && y == startY && distance == startDist)
				{
					reset = false;
					resetStep = 0;
				}
			}

			// Keeps yaw in the range -90 to 270 so it cannot drift without bound.
			if (x > 270)
			{
				x -= 360;
			}
			if (x < -90)
			{
				x += 360;
			}

			y = ClampAngle(y, yMinLimit, yMaxLimit);

			//Calculates the camera angles to put in change position and angles.
			var rotation = Quaternion.Euler(y, x, 0);

			RaycastHit hit;
			// A collider between the target and the camera raises the minimum distance to one unit
			// past the hit, and this persists after the obstacle is gone.
			if (Physics.Linecast(target.position, transform.position, out hit))
			{
				distanceMin = hit.distance + 1;
			}

			var negDistance = new Vector3(0.0f, 0.0f, -distance);
			var position = rotation * negDistance + target.position;

			transform.rotation = rotation;
			transform.position = position;

		}
	}

	//Reset the camera to those in the script
	public void Reset()
	{
		// Takes a snapshot of the current view as the start of the lerp; Update then takes over
		// until the start values are reached.
		currX = x;
		currY = y;
		currDist = distance;

		reset = true;
	}

	//Angles shouldn't go over -360 or over 360
	public static float ClampAngle(float angle, float min, float max)
	{
		// Shifts by one turn at most and then clamps to the pitch limits.
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
}
