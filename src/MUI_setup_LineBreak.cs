/*
 * Wraps a TextMesh's text to wantedWidth times the parents' combined x scale, using a TextSize
 * helper. The renderer is hidden in Awake and turned on by the first BreakNow. BreakNow runs once
 * from Update and again on each TextChanged.
 */
using UnityEngine;

[RequireComponent (typeof (TextMesh))]
public class MUI_setup_LineBreak : MonoBehaviour
{
	public bool removeLineBreaks;
	public bool removeSingleLineBreaks;
	public int leaveFirstNbreaks;
	public bool justifyLines;
	public static bool dontRemoveLineBreaks=false;


	private TextSize ts;
	public float wantedWidth=5;
	private float lastScale=1;
	private bool breakLine=true;

	void Awake() {
		ts = new TextSize(gameObject.GetComponent<TextMesh>());
		renderer.enabled =false;
	}

	void OnDrawGizmosSelected(){
		float scale = 1;
		Vector3 o = new Vector3(0,0,0);

		TextMesh tm = GetComponent<TextMesh>();

		for (Transform t=this.transform.parent; t; t=t.parent){
			scale*=t.localScale.x;
		}

		//Out width gizmos
		if (tm.anchor==TextAnchor.MiddleLeft || tm.anchor==TextAnchor.LowerLeft || tm.anchor==TextAnchor.UpperLeft)
			o.x = wantedWidth*scale/2;
		
		if (tm.anchor==TextAnchor.MiddleRight || tm.anchor==TextAnchor.LowerRight || tm.anchor==TextAnchor.UpperRight)
			o.x = -wantedWidth*scale/2;
		
		Gizmos.color = Color.green;
		// The guide box is a fixed 10 units high; only its width follows wantedWidth.
		Gizmos.DrawWireCube(transform.position+o, new Vector3(wantedWidth*scale,10,0.1f));
	}


	void Update () {
		if (breakLine) BreakNow();
	}

	public void TextChanged()
	{
		BreakNow();
	}

	void BreakNow(){
		if (ts==null) return;
	
		renderer.enabled=true;
		breakLine=false;
		float scale=1;
		for (Transform t=this.transform.parent; t; t=t.parent){
			scale*=t.localScale.x;
		}
		// The last argument is true only when the combined scale differs from the one seen last
		// time, which is then stored.
		if (scale==lastScale) ts.FitToWidth(wantedWidth*scale, removeLineBreaks, removeSingleLineBreaks, leaveFirstNbreaks, justifyLines, false);
		else
		{
			lastScale=scale;
			ts.FitToWidth(wantedWidth*scale, removeLineBreaks, removeSingleLineBreaks, leaveFirstNbreaks, justifyLines, true);
		}		
	}
}
