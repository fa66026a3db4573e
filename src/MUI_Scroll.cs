/*
 * Moves a transform by dragging inside a rectangle around its starting local position, to scroll
 * UI content. Awake halves size into half-extents and sets center to the original position plus
 * startOffset. Clamp then keeps the shared pos field within center plus or minus those
 * half-extents times localScale. Update, ScrollTo and UpdateZoom each load pos from the transform,
 * change it, clamp it and write it back. An optional scrollWithMe transform follows at a fixed
 * offset.
 */
using UnityEngine;

public class MUI_Scroll : MonoBehaviour {

	public Vector2 size = new Vector2(5,5);
	public Vector2 startOffset = new Vector2(5,5);
	public float speed = 5;
	public Transform scrollWithMe;
	public bool resetOnDisable;
	public bool scaleSpeed;
	public bool useBoundary;
	/// <summary>
	/// Screen area, as fractions of the screen size, where a drag counts: x and y are the minimum,
	/// z and w the maximum.
	/// </summary>
	public Vector4 boundary = new Vector4(0,0,1,1);
	private Vector2 sizeMin = new Vector2();
	private Vector2 sizeMax = new Vector2();

	private Vector3 orgPos;
	private Vector3 center;
	private Vector3 pos;

	void Awake () {
		// Example: the default (5,5) becomes (2.5,2.5); with orgPos at the origin and startOffset
		// (5,5), center is (5,5) and x and y range from 2.5 to 7.5 at scale 1.
		size /= 2;
		sizeMin.x = sizeMax.x = size.x;
		sizeMin.y = sizeMax.y = size.y;
		orgPos = transform.localPosition;
		center = orgPos;
		center.x += startOffset.x;
		center.y += startOffset.y;
	}

	void Start () {
		ResetScroll();
	}

	void OnDisable () {
		if (resetOnDisable) ResetScroll();
	}

	public void ResetOrgPos (Vector3 org)
	{
		orgPos = org;
	}

	public void SetSizeMinY (float y)
	{
		sizeMin.y = y;
	}

	public void SetSize (Vector2 _size)
	{
		size = _size / 2;
		size.x = Mathf.Max(0, size.x);
		size.y = Mathf.Max(0, size.y);
		sizeMin.x = sizeMax.x = size.x;
		sizeMin.y = sizeMax.y = size.y;
	}

	public void SetOffset (Vector2 _offset)
	{
		startOffset = _offset;
		// center is not recomputed here, so a new offset moves the bounds only on the next
		// ResetScroll.
		sizeMin.x = sizeMax.x = size.x;
		sizeMin.y = sizeMax.y = size.y;
	}

	public void ResetScroll ()
	{
		center = orgPos;
		center.x += startOffset.x;
		center.y += startOffset.y;
		transform.localPosition = orgPos;
		pos = transform.localPosition;
		Clamp();
		transform.localPosition = pos;
	}

	void OnDrawGizmosSelected(){
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(
			transform.position+new Vector3(startOffset.x, startOffset.y, 0),
			new Vector3(size.x,size.y,0.1f)
			);
	}

	void Update () {
		if (MUI_Input.drag) {
			Vector3 diff = new Vector3(0,0,0);
			// The follower's offset is taken before the move so it can be kept afterwards.
			if (scrollWithMe) diff = scrollWithMe.localPosition-transform.localPosition;
			if (useBoundary) {
				float bx = Input.mousePosition.x*1.0f/MUI_Screen.width;
				float by = Input.mousePosition.y*1.0f/MUI_Screen.height;
				if (bx < boundary.x || by < boundary.y || bx > boundary.z || by > boundary.w)
					return;
			}
			float mulScale = 1;
			if (scaleSpeed)
				mulScale = 1/MUI_data.scale;
			
			pos = transform.localPosition;
			// Example: a vDrag of (0,100) with speed 5 on a 1000-high screen moves 0.5 units.
			pos += MUI_Input.vDrag*mulScale*speed/MUI_Screen.height;

			Clamp();
					
			transform.localPosition = pos;
			if (scrollWithMe) scrollWithMe.localPosition = transform.localPosition+diff;
		}

		if (!useBoundary)
		{
			float val = Input.GetAxis("Mouse ScrollWheel");
			// Wheel values between -0.1 and 0.1 are ignored; others move y by val times speed.
			if ( val > 0.1 || val < -0.1 )
			{
				Vector3 diff = new Vector3(0,0,0);
				if (scrollWithMe) diff = scrollWithMe.localPosition-transform.localPosition;
				
				pos = transform.localPosition;
				pos += new Vector3(0,val,0)*speed;

				Clamp();
						
				transform.localPosition = pos;
				if (scrollWithMe) scrollWithMe.localPosition = transform.localPosition+diff;
			}
		}
	}

	public void ScrollTo( float x, float y )
	{
		pos = transform.localPosition;
		// Both coordinates are negated, so the content moves opposite to the requested point.
		pos.x = -x;
		pos.y = -y;

		Clamp();
		transform.localPosition = pos;
	}

	public void Clamp()
	{
		float minSizeX = (sizeMin.x*transform.localScale.x);
		float minSizeY = (sizeMin.y*transform.localScale.y);
		float maxSizeX = (sizeMax.x*transform.localScale.x);
		float maxSizeY = (sizeMax.y*transform.localScale.y);

		pos.x = Mathf.Clamp(pos.x, center.x-minSizeX, center.x+maxSizeX);
		pos.y = Mathf.Clamp(pos.y, center.y-minSizeY, center.y+maxSizeY);
	}

	public void UpdateZoom()
	{
		pos = transform.localPosition;
		Clamp();
		transform.localPosition = pos;
	}

}
