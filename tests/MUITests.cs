/*
 * Tests for the MUI components, run on a simulated engine. Example builds the scene and
 * components, Example.Press and Input fields feed pointer and wheel input, and Engine.RunFrame
 * advances one frame. The tests check scroll limits and input boundary, slider values, the screen
 * keyboard flow, sound pack picking, text cutting and line breaking.
 * MUI_setup_LineBreak.dontRemoveLineBreaks is static, so the test that sets it clears it again.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MUITests
{
	/// <summary>
	/// Builds a vertical scroll with size 10, start offset 5 and a boundary, then runs one frame so
	/// it is set up before any input.
	/// </summary>
	static MUI_Scroll List(Vector3 at, bool useBoundary)
	{
		Example.Scene();
		MUI_Scroll list = Example.Add<MUI_Scroll>("List", at, null, s =>
		{
			s.size = new Vector2(0, 10);
			s.startOffset = new Vector2(0, 5);
			s.useBoundary = useBoundary;
			s.boundary = new Vector4(0, 0, 0.5f, 1);
		});
		Engine.RunFrame();
		return list;
	}

	[Fact]
	public void ScrollFollowsTheDragAndTheWheelWithinItsSize()
	{
		MUI_Scroll list = List(Vector3.zero, false);
		// Dragging from y 500 to 700 moves the list up 1 unit, and a wheel of 0.5 adds 2.5, giving
		// 3.5. A huge drag stops at the size of 10, and a wheel of -5 stops at 0.
		Example.Press(500, 500, 500, 700);
		Assert.Equal(1, list.transform.localPosition.y, 4);
		Input.mouseScrollWheel = 0.5f;
		Engine.RunFrame();
		Assert.Equal(3.5f, list.transform.localPosition.y, 4);
		Example.Press(500, 500, 500, 5000);
		Assert.Equal(10, list.transform.localPosition.y, 4);
		Input.mouseScrollWheel = -5;
		Engine.RunFrame();
		Assert.Equal(0, list.transform.localPosition.y, 4);
	}

	[Fact]
	public void ScrollCallsAndTheBoundaryKeepItInPlace()
	{
		MUI_Scroll list = List(new Vector3(0, 0, 0), true);
		// ScrollTo takes the negated position, so -3 puts the list at 3, and -20 is held at the
		// size of 10.
		list.ScrollTo(0, -3);
		Assert.Equal(3, list.transform.localPosition.y);
		list.ScrollTo(0, -20);
		Assert.Equal(10, list.transform.localPosition.y);
		list.ResetScroll();
		Assert.Equal(0, list.transform.localPosition.y);

		// With the boundary on, a press at x 700 and the wheel after it leave the list at 0, while
		// a drag at x 300 scrolls it as before.
		Example.Press(700, 500, 700, 700);
		Input.mouseScrollWheel = 0.5f;
		Engine.RunFrame();
		Assert.Equal(0, list.transform.localPosition.y);
		Example.Press(300, 500, 300, 700);
		Assert.Equal(1, list.transform.localPosition.y, 4);

		list.SetSize(new Vector2(0, 4));
		list.UpdateZoom();
		Assert.Equal(3, list.transform.localPosition.y);
		list.transform.localScale = new Vector3(1, 2, 1);
		list.ScrollTo(0, -10);
		Assert.Equal(9, list.transform.localPosition.y);
		// After SetOffset, ResetScroll still returns the list to 0.
		list.SetOffset(new Vector2(0, 1));
		list.ResetScroll();
		Assert.Equal(0, list.transform.localPosition.y);
	}

	[Fact]
	public void SliderTakesThePointerIntoMUIDataOrItsCustomValue()
	{
		Example.Scene();
		MUI_Slider[] sliders = new MUI_Slider[2];
		// Both sliders are 4 units wide and bound to eSlider.Sound. The second sits 2 units lower,
		// and only the first gets a callback.
		for (int i = 0; i < 2; ++i)
			sliders[i] = Example.Add<MUI_Slider>("Slider", new Vector3(0, -2 * i, 0), null, s =>
			{
				s.transform.localScale = new Vector3(4, 1, 1);
				s.gameObject.AddComponent<BoxCollider>();
				s.square = new GameObject("Square").transform;
				s.val = eSlider.Sound;
			});
		List<float> values = new List<float>();
		sliders[0].SetValChangedCallback((s, v) => values.Add(v));
		Example.Press(600, 500, 700, 500);
		// The press reports one value per step, and values stop at 1. That 1 is stored in
		// MUI_data.
		Assert.Equal(new[] { 0.8125f, 1, 1 }, values.ConvertAll(v => (float)System.Math.Round(v, 4)));
		Assert.Equal(1, MUI_data.GetFloat(eSlider.Sound), 4);
		Assert.Equal(0.4f, sliders[0].square.localPosition.x, 4);

		// With a custom value, the press sets 0.1875 on the slider and leaves the MUI_data Sound
		// value at 1. Both square positions fit x = 0.8·v − 0.4.
		sliders[1].SetCustomVal(0.5f);
		Example.Press(400, 300, 400, 300);
		Assert.Equal(0.1875f, sliders[1].GetCustomVal(), 4);
		Assert.Equal(1, MUI_data.GetFloat(eSlider.Sound), 4);
		Assert.Equal(-0.25f, sliders[1].square.localPosition.x, 4);
	}

	[Fact]
	public void ScreenKeyboardFillsTheFieldThatThenTakesTypedKeys()
	{
		Example.Scene();
		GameObject screen = new GameObject("Screen");
		MUI_InputText field = Example.Add<MUI_InputText>("Field", new Vector3(3, 1, 0), screen.transform, f => f.text = "old");
		MUI_ScreenKeyboard keyboard = Example.Add<MUI_ScreenKeyboard>("Keyboard", Vector3.zero, null, k =>
			k.label = Example.Add<TextMesh>("KeyboardLabel", Vector3.zero, k.transform, t => { }));
		Example.Add<MUI_Show_ScreenKeyboard>("Button", new Vector3(3, 3, 0), screen.transform, b =>
		{
			b.gameObject.AddComponent<BoxCollider>();
			b.keyboard = keyboard;
			b.inputField = field;
			b.inputLabel = Example.Add<TextMesh>("Label", Vector3.zero, b.transform, t => t.text = "Name");
			b.hideScreen = screen;
		});
		// Pressing the button copies its label to the keyboard, hides the screen and opens
		// TouchScreenKeyboard with the field's old text.
		Example.Press(800, 800, 800, 800);
		Assert.Equal("Name", keyboard.label.text);
		Assert.False(screen.activeSelf);
		Assert.Equal("old", TouchScreenKeyboard.current.text);

		TouchScreenKeyboard.current.text = "Bob";
		TouchScreenKeyboard.current.done = true;
		// Once the keyboard reports done, one frame restores the screen and hides the keyboard.
		Engine.RunFrame();
		Assert.True(screen.activeSelf);
		Assert.False(keyboard.gameObject.activeSelf);
		// "\b" deletes the previous character: "Bob" + "b" + "y", then the backspace drops "y" and
		// "x" is added, giving "Bobbx".
		Input.inputString = "by\bx";
		Engine.RunFrame();
		Assert.Equal("Bobbx", field.text);
		// With keyboard input off, typed keys no longer reach the field.
		field.SetKeyboardInputActive(false);
		Input.inputString = "z";
		Engine.RunFrame();
		Assert.Equal("Bobbx", field.text);
	}

	[Fact]
	public void SoundPackPicksOneOfItsClips()
	{
		MUI_SoundPack pack = new GameObject("Sounds").AddComponent<MUI_SoundPack>();
		// A null array and an empty array both give null. Otherwise the pack returns one of its
		// clips.
		Assert.Null(pack.GetClip());
		pack.clip = new AudioClip[0];
		Assert.Null(pack.GetClip());
		pack.clip = new[] { new AudioClip(), new AudioClip() };
		Assert.Contains(pack.GetClip(), pack.clip);
	}

	[Fact]
	public void CutTextEndsWithTheSuffixOnlyWhenCut()
	{
		// Each case is an input and its expected text. At width 0.85 the long text is cut to
		// "Hello..." while "Hello" fits unchanged.
		foreach (string[] c in new[] { new[] { "Hello wonderful world", "Hello..." }, new[] { "Hello", "Hello" } })
		{
			TextMesh mesh = Example.Add<MUI_cut_TextArea>("Cut", Vector3.zero, null, t =>
			{
				t.W = 0.85f;
				t.GetComponent<TextMesh>().text = c[0];
			}).GetComponent<TextMesh>();
			Engine.RunFrame();
			Assert.Equal(c[1], mesh.text);
		}
	}

	/// <summary>
	/// The options callback runs inside setup, so flags are set before the first frame. The
	/// renderer stays off until that frame has laid out the text.
	/// </summary>
	static MUI_setup_LineBreak Break(string text, float width, Transform parent, System.Action<MUI_setup_LineBreak> options)
	{
		MUI_setup_LineBreak l = Example.Add<MUI_setup_LineBreak>("Break", Vector3.zero, parent, b =>
		{
			b.wantedWidth = width;
			b.GetComponent<TextMesh>().text = text;
			options(b);
		});
		Assert.False(l.renderer.enabled);
		Engine.RunFrame();
		Assert.True(l.renderer.enabled);
		return l;
	}

	static string Text(MUI_setup_LineBreak l)
	{
		return l.GetComponent<TextMesh>().text;
	}

	[Fact]
	public void LineBreakFitsTheTextToTheWidth()
	{
		const string fox = "The quick brown fox jumps";
		// At width 1.15, two words fit per line. Justification pads the gaps with spaces.
		Assert.Equal("The quick\nbrown fox\njumps", Text(Break(fox, 1.15f, null, b => { })));
		Assert.Equal("The   quick\nbrown   fox\njumps", Text(Break(fox, 1.15f, null, b => b.justifyLines = true)));

		const string poem = "one\ntwo\n\nthree\nfour";
		// removeSingleLineBreaks joins single breaks but keeps the blank line. removeLineBreaks
		// joins everything.
		Assert.Equal("one two\n\nthree four", Text(Break(poem, 5, null, b => b.removeSingleLineBreaks = true)));
		Assert.Equal("one two three four", Text(Break(poem, 5, null, b => b.removeLineBreaks = true)));
		// leaveFirstNbreaks set to 2 keeps the leading breaks and joins only "three" and "four".
		Assert.Equal("one\ntwo\n\nthree four", Text(Break(poem, 5, null, b => { b.removeLineBreaks = true; b.leaveFirstNbreaks = 2; })));
		MUI_setup_LineBreak.dontRemoveLineBreaks = true;
		// The static dontRemoveLineBreaks overrides removeLineBreaks and leaves the text as it
		// was.
		Assert.Equal(poem, Text(Break(poem, 5, null, b => b.removeLineBreaks = true)));
		MUI_setup_LineBreak.dontRemoveLineBreaks = false;
	}

	[Fact]
	public void LineBreakMeasuresAgainWhenTheScaleChanges()
	{
		GameObject parent = new GameObject("Parent");
		MUI_setup_LineBreak l = Break("aaa bbb ccc", 0.75f, parent.transform, b => { });
		Assert.Equal("aaa bbb\nccc", Text(l));
		// After the parent's scale doubles and the text is reset, TextChanged measures again, and
		// the wrap stays the same.
		parent.transform.localScale = new Vector3(2, 2, 1);
		l.GetComponent<TextMesh>().text = "aaa bbb ccc";
		l.TextChanged();
		Assert.Equal("aaa bbb\nccc", Text(l));
	}
}
