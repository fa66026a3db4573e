/*
 * Shortens a TextMesh's text from the end and adds a suffix so it fits within W times the parents'
 * combined x scale. Each character's width is measured by putting it alone in the TextMesh and
 * reading the renderer bounds. These widths are then cached per character. Calculate runs on Start
 * and on TextChanged.
 */
using UnityEngine;
using System.Collections;


[RequireComponent(typeof(TextMesh))]
public class MUI_cut_TextArea : MonoBehaviour {

	protected TextMesh textMesh;
	public float W = 0.9f;

	public string cutSuffix = "...";

	protected Hashtable dictCharWidth = new Hashtable();

	void Awake() {
		textMesh = GetComponent<TextMesh>();
	}

	void Start() {
		Calculate();
	}

	void Update () {
	}

	public void TextChanged()
	{
		Calculate();
	}

	public void Calculate()
	{
		if (!textMesh) return;

		string s = textMesh.text;
		float suffWidth = GetTextWidth(cutSuffix, false);
		float usedWidth = 0;
		// Example: a W of 0.9 under parents scaled by 2 gives a limit of 1.8.
		float maxWidth = W*Scale().x;
		bool cutted = false;

		float widthWithCut = GetTextWidth(s, false);
		// The suffix width counts only once cutting starts, so text that fits whole gets no
		// suffix.
		while((widthWithCut+usedWidth)>maxWidth && s.Length>0)
		{
			widthWithCut -= GetCharWidth(s[s.Length-1], false);
			s = s.Remove(s.Length-1);
			usedWidth = suffWidth;
			cutted = true;
		}

		if (cutted)
			textMesh.text = s+cutSuffix;
		else
			textMesh.text = s;
	}

	/// <summary>
	/// Only parent scales are multiplied; the object's own scale is left out.
	/// </summary>
	private Vector2 Scale()
	{
		Vector2 scale = new Vector2(1,1);
		for (Transform t=this.transform.parent; t; t=t.parent)
		{
			scale.x *= t.localScale.x;
			scale.y *= t.localScale.y;
		}
		return scale;
	}

	void OnDrawGizmosSelected(){
		Vector2 scale = Scale();
		Vector3 o = new Vector3(0,0,0);
		
		TextMesh tm = GetComponent<TextMesh>();

		float fontHeight = 1;
		float width = W*scale.x;
		float height = fontHeight*scale.y;
		
		// The wire box is shifted by half its size according to the anchor, so it lines up with
		// the text.
		Gizmos.color = new Color(1, 1, 0, 1);
		//Out width gizmos
		if (tm.anchor==TextAnchor.MiddleLeft || tm.anchor==TextAnchor.LowerLeft || tm.anchor==TextAnchor.UpperLeft)
			o.x = width/2;
		else if (tm.anchor==TextAnchor.MiddleRight || tm.anchor==TextAnchor.LowerRight || tm.anchor==TextAnchor.UpperRight)
			o.x = -width/2;
		
		if (tm.anchor==TextAnchor.UpperCenter || tm.anchor==TextAnchor.UpperLeft || tm.anchor==TextAnchor.UpperRight)
			o.y = -height/2;
		if (tm.anchor==TextAnchor.LowerCenter || tm.anchor==TextAnchor.LowerLeft || tm.anchor==TextAnchor.LowerRight)
			o.y = height/2;
		
		Gizmos.DrawWireCube(transform.position+o, new Vector3(width,height,0.1f));
	}
	

	protected float GetCharWidth(char c, bool restoreOldText)
	{
		// Widths are cached for the life of this component, so a later font change is not
		// reflected.
		if (dictCharWidth.ContainsKey(c)) return (float)(dictCharWidth[c]);
		string s = string.Empty;
		if (restoreOldText) s = textMesh.text;
		float res;
		// Measures "a a" and subtracts two "a" widths to get the width of the space.
		if (c==' ') // space will not give any width
		{
			textMesh.text = "a";
			float aw = textMesh.renderer.bounds.size.x;
			textMesh.text = "a a";
			res = textMesh.renderer.bounds.size.x - 2*aw;
		}
		else
		{
			textMesh.text = string.Empty+c;
			res = textMesh.renderer.bounds.size.x;
		}

		dictCharWidth.Add(c, res);

		if (restoreOldText) textMesh.text = s;
		return res;
	}

	protected float GetTextWidth(string txt, bool restoreOldText)
	{
		float sum = 0;
		for (int i=0; i<txt.Length; i++)
		{
			sum += GetCharWidth(txt[i], restoreOldText && i==txt.Length-1);
		}
		return sum;
	}
}
