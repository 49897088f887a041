/*
 * Turns a dialogue string into colored, wrapped lines inside a box and hands each colored piece to
 * an abstract Font drawer, optionally revealing the text one character at a time. setDialogueText
 * prepares the font; breakText then splits the string at breakTag, parseKeyWord turns
 * header/footer tag pairs into colored clips, and breakTextByWidth wraps each block into
 * EditLineText lines. refresh resets the typing position, and updateText positions and draws the
 * lines. Update advances the typewriter every typeTimePerWord seconds and notifies the listener
 * after the last line. initFont has to run before any measuring, which isInitFont tracks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;

/// <summary>
/// 剧情文字
/// </summary>
public class GDialogue : MonoBehaviour {
	/// <summary>
	/// 绘制文字的字库，为null时不绘制
	/// </summary>
	public Font dialogueFont;
	/// <summary>
	/// Start()中设置预设文字
	/// </summary>
	public bool autoSetContentText;
	/// <summary>
	/// 预设文字
	/// </summary>
	public string contentText;
	/// <summary>
	/// 对白绘制区域中心
	/// </summary>
	public Vector2 dialogueCenter;
	/// <summary>
	/// 对白绘制区域大小
	/// </summary>
	public Vector2 dialogueSize;
	/// <summary>
	/// 对白绘制区域对齐方式
	/// </summary>
	public Adjust dialogueAdjust;
	/// <summary>
	/// 对白绘制区域垂直对齐方式
	/// </summary>
	public Align dialogueAlign;
	/// <summary>
	/// 对白绘制区域锚点
	/// </summary>
	public Anchor dialogueAnchor = Anchor.MidCenter;
	/// <summary>
	/// 换行符
	/// </summary>
	public string breakTag = "[/br]";
	/// <summary>
	/// 行间距
	/// </summary>
	public float lineSpacing;
	/// <summary>
	/// 关键字
	/// </summary>
	public KeyWordDefine[] keyWordDefines;
	/// <summary>
	/// 默认颜色
	/// </summary>
	public Color defaultTextColor = Color.black;
	/// <summary>
	/// 文字打印机效果（需要Update()不为空）
	/// </summary>
	public bool useTyping;
	/// <summary>
	/// 每个文字的打印时间（必须大于0）
	/// </summary>
	public float typeTimePerWord = 0.033f;
	/// <summary>
	/// 文字打印完毕事件接受者
	/// </summary>
	public GameObject typeEndListener;
	/// <summary>
	/// 文字打印完毕回掉
	/// </summary>
	public string typeEndCallback;

	/// <summary>
	/// Wrapped lines built by breakText. They stay null until text is set while a font is present,
	/// and a later null text keeps the previous lines.
	/// </summary>
	private EditLineText[] editTexts;
	/// <summary>
	/// While typing, typingTextIndex is the index of the last visible character on line
	/// typingLineIndex; typingLineIndex equal to editTexts.Length means typing is finished and
	/// every line shows in full.
	/// </summary>
	private int typingTextIndex;
	private int typingLineIndex;
	private float typingTimeCount;
	/// <summary>
	/// Set by setDialogueFont, so Start and setDialogueText run initFont only once.
	/// </summary>
	private bool isInitFont;
	/// <summary>
	/// Used as the alpha of every drawn piece, replacing the alpha of the piece colors.
	/// </summary>
	private float textAlpha = 1f;
	
	void Start() {
		if(dialogueFont != null && !isInitFont) {
			setDialogueFont(dialogueFont);
		}
		
		// Runs after the font setup so the preset text can be measured.
		if(autoSetContentText) {
			setDialogueText(contentText);
		}
	}
	
	/// <summary>
	/// 设置绘制文字的字库
	/// </summary>
	/// <param name="font">Font.</param>
	public void setDialogueFont(Font font) {
		if(font == null) {
			return;
		}
		dialogueFont = font;
		// A direct call always runs initFont again, even for the same font.
		dialogueFont.initFont(gameObject);
		isInitFont = true;
	}
	
	/// <summary>
	/// 设置剧情文字内容
	/// </summary>
	/// <param name="text">剧情文字</param>
	public void setDialogueText(string text) {
		// The font is initialized before prepareText, and prepareText receives the raw string,
		// breakTag and keyword tags included, before breakText measures anything.
		if(dialogueFont != null && !isInitFont) {
			setDialogueFont(dialogueFont);
		}
		if(dialogueFont != null) {
			dialogueFont.prepareText(text);
		}
		breakText(text);
		refresh();
	}
	
	/// <summary>
	/// 设置剧情文字透明度
	/// </summary>
	/// <param name="alpha">Alpha（0为完全透明，1为完全不透明）</param>
	public void setDialogueOpacity(float alpha) {
		textAlpha = alpha;
		// Only the font is told here; the stored alpha reaches the piece colors on the next
		// updateText, which comes from refresh or from the typewriter advancing.
		if(dialogueFont != null) {
			dialogueFont.setDrawTextOpacity(textAlpha);
		}
	}
	
	/// <summary>
	/// 刷新文字预设结果
	/// </summary>
	public void refresh() {
		typingTextIndex = 0;
		typingLineIndex = 0;
		typingTimeCount = 0;
		updateText();
	}
	
	/// <summary>
	/// 是否在打印机效果绘制中
	/// </summary>
	public bool isTypeWriting() {
		// False when typing is off or no text is set.
		return useTyping && editTexts != null && typingLineIndex < editTexts.Length;
	}
	
	/// <summary>
	/// 结束打印机效果
	/// </summary>
	public void endTypeWriting() {
		// Jumps to the finished state and redraws all lines at once; typeEndCallback is not sent
		// on this path.
		if(useTyping && editTexts != null) {
			typingTextIndex = 0;
			typingLineIndex = editTexts.Length;
			updateText();
		}
	}
	
	/// <summary>
	/// 获取剧情文字行数
	/// </summary>
	public int getLineCount() {
		return editTexts == null ? 0 : editTexts.Length;
	}

	
	/// <summary>
	/// Without both a font and lines, nothing advances.
	/// </summary>
	void Update() {
		if(dialogueFont == null || editTexts == null) {
			return;
		}
		float deltaTime = Time.deltaTime;
		if(useTyping) {
			typingTimeCount += deltaTime;
			// The counter resets to 0 rather than subtracting typeTimePerWord, so at most one
			// character appears per frame and leftover time is dropped.
			if(typingTimeCount >= typeTimePerWord) {
				typingTimeCount = 0;
				if(typingLineIndex < editTexts.Length) {
					typingTextIndex++;
					// Example: a line of length 3 shows 1, 2 and 3 characters at index 0, 1 and 2.
					// Reaching 3 moves to the next line at index 0, where its first character
					// shows. An empty line is passed after one tick.
					if(typingTextIndex >= editTexts[typingLineIndex].textLength) {
						typingTextIndex = 0;
						typingLineIndex++;
						if(typingLineIndex >= editTexts.Length) {
							typingLineIndex = editTexts.Length;
							// DontRequireReceiver means no error is raised when no component on
							// the listener has the named method.
							if(typeEndListener != null) {
								typeEndListener.SendMessage(typeEndCallback, SendMessageOptions.DontRequireReceiver);
							}
						}
					}
					// No redraw once finished, because the last line was already drawn in full at
					// its final index.
					if(typingLineIndex < editTexts.Length) {
						updateText();
					}
				}
			}
		}
	}
	
	
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// 刷新剧情文字绘制结果
	/// </summary>
	private void updateText() {
		if(dialogueFont == null || editTexts == null) {
			return;
		}
		// beginDrawText receives the line count, and every updateDrawText call below passes the
		// index of the line its piece belongs to.
		dialogueFont.beginDrawText(editTexts.Length);
		
		// totalOffset is how far below anchorY the current line starts; it grows by each line's
		// height plus lineSpacing.
		float totalOffset = 0;
		float anchorY = 0;
		
		// anchorY is the y of the first line. Top uses the box's top edge, Middle centers the text
		// block on dialogueCenter.y, and Bottom makes the block end at the box's bottom edge.
		// Block height counts lineSpacing only between lines. Example: two lines of height 20,
		// lineSpacing 5, center y 0 and Middle give anchorY 22.5.
		switch(dialogueAlign) {
		case Align.Top:
			anchorY = dialogueCenter.y + dialogueSize.y * 0.5f;
			break;
		case Align.Middle:
			float totalHeight = 0;
			for (int i = 0; i < editTexts.Length; i++) {
				if(i == editTexts.Length - 1) {
					totalHeight += dialogueFont.getStringHeight(editTexts[i].getString());
				} else {
					totalHeight += dialogueFont.getStringHeight(editTexts[i].getString()) + lineSpacing;
				}
			}
			anchorY = dialogueCenter.y + totalHeight * 0.5f;
			break;
		case Align.Bottom:
			float offset = 0;
			for (int i = 0; i < editTexts.Length; i++) {
				if(i == editTexts.Length - 1) {
					offset += dialogueFont.getStringHeight(editTexts[i].getString());
				} else {
					offset += dialogueFont.getStringHeight(editTexts[i].getString()) + lineSpacing;
				}
			}
			anchorY = dialogueCenter.y - dialogueSize.y * 0.5f + offset;
			break;
		}
		
		// Every position has this offset subtracted, which moves the box so that its anchor point,
		// not its center, sits at dialogueCenter.
		Vector2 anchorOffset = getAnchorOffset();
		
		if(useTyping) {
			for (int i = 0; i <= typingLineIndex; i++) {
				if(i >= editTexts.Length) {
					continue;
				}
				
				string str = editTexts[i].getString();
				// Alignment uses the full line width even while the line is only partly typed, so
				// characters do not shift as more of them appear.
				float width = dialogueFont.getStringWidth(str);
				
				float anchorX = 0;
				switch(dialogueAdjust) {
				case Adjust.Left:
					anchorX = dialogueCenter.x - dialogueSize.x * 0.5f;
					break;
				case Adjust.Center:
					anchorX = dialogueCenter.x - width * 0.5f;
					break;
				case Adjust.Right:
					anchorX = dialogueCenter.x + dialogueSize.x * 0.5f - width;
					break;
				}
				
				
				width = 0;
				// Lines before typingLineIndex draw all their clips. On the current line, the
				// clips before the one holding typingTextIndex are drawn whole, followed by that
				// clip's front part up to and including the index. Example: clips "ab" and "cde"
				// with index 3 draw "ab" then "cd", four characters. On an empty line findClip
				// returns -1, so both steps draw nothing.
				int textClip = i == typingLineIndex ? editTexts[i].findClip(typingTextIndex) : editTexts[i].texts.Length;
				for (int j = 0; j < textClip; j++) {
					Color color = editTexts[i].textColors[j];
					color.a = textAlpha;
					dialogueFont.updateDrawText(i, editTexts[i].texts[j], anchorX + width - anchorOffset.x, anchorY - totalOffset - anchorOffset.y, color);
					// Each piece starts where the previous one ended, as measured by the font.
					width += dialogueFont.getStringWidth(editTexts[i].texts[j]);
				}
				if(i == typingLineIndex && textClip >= 0) {
					Color color = editTexts[i].textColors[textClip];
					color.a = textAlpha;
					dialogueFont.updateDrawText(i, editTexts[i].findClipText(typingTextIndex, true), anchorX + width - anchorOffset.x, anchorY - totalOffset - anchorOffset.y, color);
				}
				
				totalOffset += dialogueFont.getStringHeight(str) + lineSpacing;
			}
			
		} else {
			for (int i = 0; i < editTexts.Length; i++) {
				
				string str = editTexts[i].getString();
				float width = dialogueFont.getStringWidth(str);
				
				float anchorX = 0;
				switch(dialogueAdjust) {
				case Adjust.Left:
					anchorX = dialogueCenter.x - dialogueSize.x * 0.5f;
					break;
				case Adjust.Center:
					anchorX = dialogueCenter.x - width * 0.5f;
					break;
				case Adjust.Right:
					anchorX = dialogueCenter.x + dialogueSize.x * 0.5f - width;
					break;
				}
				
				
				width = 0;
				for (int j = 0; j < editTexts[i].texts.Length; j++) {
					Color color = editTexts[i].textColors[j];
					color.a = textAlpha;
					dialogueFont.updateDrawText(i, editTexts[i].texts[j], anchorX + width - anchorOffset.x, anchorY - totalOffset - anchorOffset.y, color);
					width += dialogueFont.getStringWidth(editTexts[i].texts[j]);
				}
				
				totalOffset += dialogueFont.getStringHeight(str) + lineSpacing;
			}
		}
		
		dialogueFont.endDrawText();
	}

	/// <summary>
	/// Offset of the anchor point from the box center, in half sizes. Example: dialogueSize (200,
	/// 100) with TopLeft gives (-100, 50); subtracting it puts the box center at dialogueCenter +
	/// (100, -50), so the top-left corner lands on dialogueCenter.
	/// </summary>
	private Vector2 getAnchorOffset() {
		switch(dialogueAnchor) {
		case Anchor.TopLeft:
			return new Vector2(-dialogueSize.x * 0.5f, dialogueSize.y * 0.5f);
		case Anchor.TopCenter:
			return new Vector2(dialogueSize.x * 0f, dialogueSize.y * 0.5f);
		case Anchor.TopRight:
			return new Vector2(dialogueSize.x * 0.5f, dialogueSize.y * 0.5f);
		case Anchor.MidLeft:
			return new Vector2(-dialogueSize.x * 0.5f, dialogueSize.y * 0f);
		case Anchor.MidCenter:
			return new Vector2(dialogueSize.x * 0f, dialogueSize.y * 0f);
		case Anchor.MidRight:
			return new Vector2(dialogueSize.x * 0.5f, dialogueSize.y * 0f);
		case Anchor.BotLeft:
			return new Vector2(-dialogueSize.x * 0.5f, -dialogueSize.y * 0.5f);
		case Anchor.BotCenter:
			return new Vector2(dialogueSize.x * 0f, -dialogueSize.y * 0.5f);
		case Anchor.BotRight:
			return new Vector2(dialogueSize.x * 0.5f, -dialogueSize.y * 0.5f);
		}
		// Reached only for a value outside the declared members.
		return Vector2.zero;
	}

	/// <summary>
	/// 在对应对白出现的地方画出蓝色四边形
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.blue;
		// Uses the same center shift as updateText and scales both the offset and the size by
		// lossyScale; the edges follow the object's right and up axes.
		Vector2 anchorOffset = dialogueCenter - getAnchorOffset();
		anchorOffset = new Vector2(anchorOffset.x * transform.lossyScale.x, anchorOffset.y * transform.lossyScale.y);
		Vector2 scaleSize = new Vector2(dialogueSize.x * transform.lossyScale.x, dialogueSize.y * transform.lossyScale.y);
		Vector3 center = transform.position + new Vector3(anchorOffset.x, anchorOffset.y, 0);
		Vector3 topLeft = center - transform.right * scaleSize.x * 0.5f + transform.up * scaleSize.y * 0.5f;
		Vector3 topRight = center + transform.right * scaleSize.x * 0.5f + transform.up * scaleSize.y * 0.5f;
		Vector3 bottomRight = center + transform.right * scaleSize.x * 0.5f - transform.up * scaleSize.y * 0.5f;
		Vector3 bottomLeft = center - transform.right * scaleSize.x * 0.5f - transform.up * scaleSize.y * 0.5f;
		Gizmos.DrawLine(topLeft, topRight);
		Gizmos.DrawLine(topRight, bottomRight);
		Gizmos.DrawLine(bottomRight, bottomLeft);
		Gizmos.DrawLine(bottomLeft, topLeft);
	}

	private void breakText(string dialogueText) {
		if(dialogueFont == null || dialogueText == null) {
			return;
		}
		// Nothing changes when the font or text is null, and an empty string yields zero lines.
		// Every block yields at least one line, so consecutive tags produce blank lines.
		string[] dialogueBlock = splitString(breakTag, dialogueText);
		
		ArrayList editLineTexts = new ArrayList();
		for (int i = 0; i < dialogueBlock.Length; i++) {
			EditLineText text = parseKeyWord(dialogueBlock[i]);
			EditLineText[] blockTexts = breakTextByWidth(text);
			for (int j = 0; j < blockTexts.Length; j++) {
				editLineTexts.Add(blockTexts[j]);
			}
		}
		
		editTexts = new EditLineText[editLineTexts.Count];
		for (int i = 0; i < editTexts.Length; i++) {
			editTexts[i] = (EditLineText)editLineTexts[i];
		}
	}
	private EditLineText[] breakTextByWidth(EditLineText lineText) {
		// Break opportunities are spaces, the listed punctuation, the last character, and every
		// character with code 256 or above, so text made of such characters can wrap between any
		// two of them. str is the run since the previous opportunity, charText is the character at
		// this one, and lastWidth is the width already on the current line. breakPoints collects
		// the index of the last character kept on each line.
		string text = lineText.getString();
		StringBuilder buffer = new StringBuilder();
		ArrayList breakPoints = new ArrayList();
		
		int lastIndex = 0;
		float lastWidth = 0;
		int lastCharaIndex = text.Length - 1;
		for (int i = 0; i <= lastCharaIndex; i++) {
			char charac = text[i];
			if(i == lastCharaIndex || charac >= 256 || charac == ' ' || charac == '-' || charac == ',' 
			   || charac == '.' || charac == '?' || charac == '!' || charac == ':' || charac == ';') {
				string str = text.Substring(lastIndex, i - lastIndex);
				float strWidth = dialogueFont.getStringWidth(str);
				string charText = charac.ToString();
				float charTextWidth = dialogueFont.getStringWidth(charText);
				
				// The run does not fit, so the line breaks before it and the new line starts with
				// the run and its trailing character.
				if(lastWidth + strWidth > dialogueSize.x) {
					breakPoints.Add(lastIndex - 1);
					buffer.Remove(0, buffer.Length);
					lastWidth = strWidth + charTextWidth;
					buffer.Append(str + charText);
				} else if(lastWidth + strWidth + charTextWidth > dialogueSize.x) {
					if(charac >= 256) {
						lastWidth += strWidth;
						buffer.Append(str);
						
						breakPoints.Add(i - 1);
						buffer.Remove(0, buffer.Length);
						lastWidth = charTextWidth;
						buffer.Append(charText);
					} else {
						breakPoints.Add(lastIndex - 1);
						buffer.Remove(0, buffer.Length);
						lastWidth = strWidth + charTextWidth;
						buffer.Append(str + charText);
					}
				} else {
					lastWidth += strWidth + charTextWidth;
					buffer.Append(str + charText);
				}
				
				lastIndex = i + 1;
			}
		}
		
		buffer.Remove(0, buffer.Length);
		
		EditLineText[] out_texts = new EditLineText[breakPoints.Count + 1];
		for (int i = 0; i < out_texts.Length; i++) {
			out_texts[i] = new EditLineText();
		}
		
		// Each line is rebuilt from lineText's clips so colors survive wrapping. A line inside one
		// clip is a substring of it. A line spanning clips takes the tail of the previous break's
		// clip, the whole clips in between, and the head of the clip holding its own break.
		int lastClipIndex = 0;
		int lastClip = -1;
		for (int i = 0; i < breakPoints.Count; i++) {
			
			int index = (int)breakPoints[i];
			int clip = lineText.findClip(index);
			if(clip == lastClip) {
				int prevIndex = (int)breakPoints[i - 1];
				out_texts[i].append(text.Substring(prevIndex + 1, index - prevIndex), lineText.textColors[clip]);
			} else {
				if(lastClip != -1) {
					out_texts[i].append(lineText.findClipText((int)breakPoints[i - 1], false), lineText.textColors[lastClip]);
				}
				
				for (int j = lastClipIndex; j < clip; j++) {
					out_texts[i].append(lineText.texts[j], lineText.textColors[j]);
				}
				// Example: clips "Hello " and red "world" with a break at 7. Clip 1 holds index 7,
				// so this line is "Hello " plus red "wo", and the last line later receives the red
				// tail "rld".
				out_texts[i].append(lineText.findClipText((int)breakPoints[i], true), lineText.textColors[clip]);
			}
			
			lastClipIndex = clip + 1;
			lastClip = clip;
		}
		
		// The last line takes everything after the final break; with no breaks it takes every
		// clip, and the block stays one line.
		int totalClipCount = lineText.texts.Length - 1;
		if(breakPoints.Count > 0) {
			int clip = lineText.findClip((int)breakPoints[breakPoints.Count - 1]);
			out_texts[out_texts.Length - 1].append(lineText.findClipText((int)breakPoints[breakPoints.Count - 1], false), lineText.textColors[clip]);
			for (int i = clip + 1; i <= totalClipCount; i++) {
				out_texts[out_texts.Length - 1].append(lineText.texts[i], lineText.textColors[i]);
			}
		} else {
			for (int i = lastClipIndex; i <= totalClipCount; i++) {
				out_texts[out_texts.Length - 1].append(lineText.texts[i], lineText.textColors[i]);
			}
		}
		
		
		for (int i = 0; i < out_texts.Length; i++) {
			out_texts[i].apply();
		}
		
		return out_texts;
	}
	
	/// <summary>
	/// Example with "[/br]": "a[/br][/br]b" gives "a", "" and "b"; a trailing tag adds no empty
	/// block, and an empty body gives none.
	/// </summary>
	private string[] splitString(string tag, string body) {
		ArrayList blocks = new ArrayList();
		
		int next = body.IndexOf(tag);
		while(next != -1) {
			string block = body.Substring(0, next);
			blocks.Add(block);
			
			next += tag.Length;
			body = body.Substring(next, body.Length - next);
			next = body.IndexOf(tag);
		}
		
		if(body != string.Empty) {
			blocks.Add(body);
		}
		
		string[] out_vs = new string[blocks.Count];
		for (int i = 0; i < out_vs.Length; i++) {
			out_vs[i] = (string)blocks[i];
		}
		
		return out_vs;
	}
	
	/// <summary>
	/// Repeatedly finds the earliest header of any keyword, then that same keyword's footer after
	/// it. A matched pair emits the pending plain text in defaultTextColor (if non-empty) and the
	/// inner text in the keyword color, with both tags dropped. A header without its footer stays
	/// as plain text, and the search resumes after it. Example with "&lt;r&gt;" and "&lt;/r&gt;":
	/// "a&lt;r&gt;b&lt;/r&gt;c" gives "a", red "b" and "c".
	/// </summary>
	private EditLineText parseKeyWord(string text) {
		EditLineText outLineText = new EditLineText();
		
		string remainText = text;
		string skippedText = string.Empty;
		while(true) {
			int[] headerIndex = findFirstKeyWord(remainText, true);
			if(headerIndex[0] == -1) {
				break;
			} else {
				int head_index = headerIndex[0];
				// Position and keyword are copied out before the next findFirstKeyWord call,
				// because both calls return the same shared array.
				int kIndex = headerIndex[1];
				
				int findIndex = head_index + keyWordDefines[kIndex].tagHeader.Length;
				string findText = remainText.Substring(findIndex, remainText.Length - findIndex);
				
				int[] footerIndex = findFirstKeyWord(findText, false, kIndex);
				if(footerIndex[0] != -1) {
					if(skippedText.Length + head_index != 0) {
						outLineText.append(skippedText + remainText.Substring(0, head_index), defaultTextColor);
					}
					outLineText.append(findText.Substring(0, footerIndex[0]), keyWordDefines[footerIndex[1]].keyWordColor);
					
					int nextFindIndex = footerIndex[0] + keyWordDefines[footerIndex[1]].tagFooter.Length;
					string nextFindText = findText.Substring(nextFindIndex, findText.Length - nextFindIndex);
					remainText = nextFindText;
					// text holds the remainder after the last matched pair, so the final append
					// below includes any unmatched headers; that append happens even when the
					// remainder is empty.
					text = remainText;
					skippedText = string.Empty;
				} else {
					skippedText += remainText.Substring(0, findIndex);
					remainText = findText;
				}
			}
		}
		
		outLineText.append(text, defaultTextColor);
		outLineText.apply();
		
		return outLineText;
	}
	
	/// <summary>
	/// Shared by every instance and returned from each call, so a result must be read before the
	/// next call.
	/// </summary>
	private static int[] intTemp = new int[2];
	private int[] findFirstKeyWord(string text, bool findHeader, int kIndex = -1) {
		intTemp[0] = -1;
		intTemp[1] = -1;
		// On equal positions the later define wins, since only a strictly smaller index keeps the
		// earlier one.
		if(kIndex == -1) {
			for (int k = 0; k < keyWordDefines.Length; k++) {
				int index = text.IndexOf(findHeader ? keyWordDefines[k].tagHeader : keyWordDefines[k].tagFooter);
				if(index != -1) {
					if(intTemp[0] == -1) {
						intTemp[0] = index;
						intTemp[1] = k;
					} else {
						bool closer = intTemp[0] < index;
						intTemp[0] = closer ? intTemp[0] : index;
						intTemp[1] = closer ? intTemp[1] : k;
					}
				}
			}
		} else {
			int index = text.IndexOf(findHeader ? keyWordDefines[kIndex].tagHeader : keyWordDefines[kIndex].tagFooter);
			if(index != -1) {
				intTemp[0] = index;
				intTemp[1] = kIndex;
			}
		}
		
		return intTemp;
	}

	#region Sub
	/// <summary>
	/// 一行文字（支持多重颜色）
	/// </summary>
	private class EditLineText {
		/// <summary>
		/// texts and textColors are parallel clip arrays filled only by apply; textLength is the
		/// total character count.
		/// </summary>
		public string[] texts;
		public int textLength;
		public Color[] textColors;
		
		private ArrayList clipTextTemp;
		private ArrayList clipColorTemp;
		
		/// <summary>
		/// Clips collect in temporary lists until apply is called.
		/// </summary>
		public void append(string clipText, Color clipColor) {
			if(clipTextTemp == null) {
				clipTextTemp = new ArrayList();
				clipColorTemp = new ArrayList();
			}
			
			clipTextTemp.Add(clipText);
			clipColorTemp.Add(clipColor);
		}
		
		/// <summary>
		/// apply replaces the arrays with exactly the clips appended since the last apply, so
		/// appending after apply and applying again drops the earlier clips. With nothing appended,
		/// it yields empty arrays.
		/// </summary>
		public void apply() {
			if(clipTextTemp == null) {
				texts = new string[0];
				textLength = 0;
				textColors = new Color[0];
				return;
			}
			
			texts = new string[clipTextTemp.Count];
			textColors = new Color[clipColorTemp.Count];
			textLength = 0;
			
			for (int i = 0; i < texts.Length; i++) {
				texts[i] = (string)clipTextTemp[i];
				textLength += texts[i].Length;
				textColors[i] = (Color)clipColorTemp[i];
			}
			
			clipTextTemp.Clear();
			clipTextTemp = null;
			clipColorTemp.Clear();
			clipColorTemp = null;
		}
		
		public string getString() {
			if(texts == null) {
				return null;
			}
			string outStr = string.Empty;
			for (int i = 0; i < texts.Length; i++) {
				outStr += texts[i];
			}
			return outStr;
		}
		
		/// <summary>
		/// Returns the clip holding the character at textIndex in the joined text, or -1 past the
		/// end. Example: for clips "ab" and "cde", index 1 gives 0, index 2 gives 1 and index 5
		/// gives -1.
		/// </summary>
		public int findClip(int textIndex) {
			if(texts == null) {
				return - 1;
			}
			
			int totalLength = 0;
			for (int i = 0; i < texts.Length; i++) {
				totalLength += texts[i].Length;
				if(textIndex < totalLength) {
					return i;
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// With front true, returns the containing clip from its start through textIndex inclusive;
		/// with front false, returns the rest of that clip after textIndex. Example: for clips "ab"
		/// and "cde" at index 3, front gives "cd" and the other gives "e".
		/// </summary>
		public string findClipText(int textIndex, bool front) {
			if(texts == null) {
				return null;
			}
			
			int totalLength = 0;
			int lastLength = 0;
			for (int i = 0; i < texts.Length; i++) {
				totalLength += texts[i].Length;
				if(textIndex < totalLength) {
					if(front) {
						return texts[i].Substring(0, textIndex - lastLength + 1);
					} else {
						return texts[i].Substring(textIndex - lastLength + 1, totalLength - textIndex - 1);
					}
				}
				lastLength = totalLength;
			}
			
			return null;
		}
	}
	
	/// <summary>
	/// 文字绘制位置对齐
	/// </summary>
	public enum Adjust {
		Left,
		Center,
		Right,
	}
	
	/// <summary>
	/// 文字垂直绘制位置对齐
	/// </summary>
	public enum Align {
		Top,
		Middle,
		Bottom,
	}

	/// <summary>
	/// 文字绘制区域锚点
	/// </summary>
	public enum Anchor {
		/// <summary>
		/// Names the point of the box that is placed at dialogueCenter, as computed by
		/// getAnchorOffset.
		/// </summary>
		TopLeft,
		TopCenter,
		TopRight,
		MidLeft,
		MidCenter,
		MidRight,
		BotLeft,
		BotCenter,
		BotRight,
	}

	/// <summary>
	/// 字体绘制器
	/// </summary>
	public abstract class Font : MonoBehaviour {
		/// <summary>
		/// GDialogue calls these in order: initFont once, prepareText with each new raw string,
		/// then width and height queries during wrapping and layout. Each redraw is beginDrawText
		/// with the line count, one updateDrawText per colored piece, then endDrawText. The y
		/// values passed fall as lines go down.
		/// </summary>
		public abstract void initFont(GameObject dialogueObject);
		public abstract void prepareText(string text);
		public abstract float getStringWidth(string text);
		public abstract float getStringHeight(string text);
		public abstract void setDrawTextOpacity(float alpha);
		public abstract void beginDrawText(int totalLineCount);
		public abstract void updateDrawText(int lineIndex, string text, float x, float y, Color textColor);
		public abstract void endDrawText();
	}

	/// <summary>
	/// 关键字
	/// </summary>
	[Serializable]
	public class KeyWordDefine {
		/// <summary>
		/// Tags are matched as literal substrings and removed from the shown text; a header counts
		/// only when its own footer follows it.
		/// </summary>
		public string tagHeader;
		public string tagFooter;
		public Color keyWordColor;
	}
	#endregion
}
