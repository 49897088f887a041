/*
 * Checks how GDialogue lays out tagged text, line breaks and the typewriter by reading each child
 * TextMesh's text, local position and red colour.
 */
using System.Linq;
using ElementalCraft.Host;
using UnityEngine;
using Xunit;

// GDialogue drawn through GDialogueDynamicFont: 10-pixel characters, ASCII 6 wide, CJK 10 wide
public class TextTests : World
{
	static string[] Drawn(GDialogue dialogue)
	{
		// Produces one entry per drawn clip: the text, then local x and y, then " red" for red
		// clips.
		return dialogue.GetComponentsInChildren<TextMesh>().Select(t => t.text + "@" + t.transform.localPosition.x + "," + t.transform.localPosition.y + (t.color == Color.red ? " red" : "")).ToArray();
	}

	[Fact]
	public void TextIsSplitColouredWrappedAndDrawnClipByClip()
	{
		GDialogue dialogue = Scenes.Dialogue(null, "hi <k>fire</k> go[/br]你好你好你好你好", false);
		Engine.Frame();
		Assert.Equal(3, dialogue.getLineCount());
		Assert.Equal(new[] { "hi @-30,50", "fire@-12,50 red", " go@12,50", "你好你好你好@-30,40", "你好@-30,30" }, Drawn(dialogue));
	}

	[Fact]
	public void TheTypewriterShowsAWordAtATimeAcrossABlankLineThenSendsItsEndMessage()
	{
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		// The two [/br] in a row leave an empty line, which the typewriter must pass without an
		// exception before sending onClick.
		GDialogue dialogue = Scenes.Dialogue(null, "ab[/br][/br]c", true);
		dialogue.typeEndListener = recorder.gameObject;
		dialogue.typeEndCallback = "onClick";
		dialogue.setDialogueOpacity(1);
		Engine.Frame();
		Assert.True(dialogue.isTypeWriting());
		Assert.Equal(new[] { "a@-30,50" }, Drawn(dialogue));
		Engine.Run(0.1f);
		Assert.Equal(new[] { "ab@-30,50" }, Drawn(dialogue));
		Engine.Run(1);
		Assert.Equal(0, Engine.exceptions);
		Assert.False(dialogue.isTypeWriting());
		Assert.Contains("click", recorder.calls);
	}
}
