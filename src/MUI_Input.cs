/*
 * Turns mouse button 0 into messages to the object under the cursor, which is found by a raycast
 * from the main camera. Pressing sends "Down", dragging sends "MoveSlider", and releasing over the
 * same object sends "Click". The drag flag, drag vector and hit point are published in static
 * fields.
 */
using UnityEngine;

public class MUI_Input : MonoBehaviour {

	public static bool drag;
	public static Vector3 vDrag;
	public static Vector3 hitPointMUI;

	protected GameObject downObject;
	protected Vector3 lastMousePosition;

	void Update () {
		GameObject pointed = PointedObject();

		vDrag = Input.mousePosition - lastMousePosition;
		// A drag needs the button held past the press frame and a pointer that has moved, so the
		// press frame itself is never a drag.
		drag = Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0) && (vDrag.x != 0 || vDrag.y != 0);
		lastMousePosition = Input.mousePosition;

		if (Input.GetMouseButtonDown(0)) {
			downObject = pointed;
			if (downObject) downObject.SendMessage("Down", SendMessageOptions.DontRequireReceiver);
		}
		else if (drag && downObject) {
			downObject.SendMessage("MoveSlider", SendMessageOptions.DontRequireReceiver);
		}

		if (Input.GetMouseButtonUp(0)) {
			if (pointed && pointed == downObject) pointed.SendMessage("Click", SendMessageOptions.DontRequireReceiver);
			downObject = null;
		}
	}

	protected GameObject PointedObject()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		hitPointMUI = ray.origin;
		if (!Physics.Raycast(ray, out hit)) return null;
		hitPointMUI = hit.point;
		return hit.collider.gameObject;
	}
}
