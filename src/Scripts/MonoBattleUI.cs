/*
 * Drives the battle screen's UI. Each frame it shows the player's stats. It also plays floating
 * damage and heal numbers, screen border pulses, spell and buff labels that stack in columns,
 * monster skill names, the ready banner, tutorial overlays, and the victory or defeat result
 * screens with an experience count-up. Most visuals are CocosAction sequences: the caller's
 * CCCallFunc is appended as the last step, and string-named CCCallFunc steps route back into this
 * component's private methods. Start builds the object pools that nearly every method draws from,
 * so it must run before those methods are called. The result and tutorial flows end by arming a
 * flag that Update checks against a touch to exit the battle or dismiss the overlay.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoBattleUI : MonoBehaviour {

	public Camera uiCamera;
	public Camera worldCamera;

	public UILabel hpTextLabel;
	public UILabel atkTextLabel;
	public UILabel defTextLabel;
	public UILabel spdTextLabel;
	public UILabel actTextLabel;
	public UILabel hpValueLabel;
	public UILabel hpPercentLabel;
	public UISprite hpValueSprite;
	public UILabel atkValueLabel;
	public UILabel defValueLabel;
	public UILabel spdValueLabel;
	public UILabel actPercentLabel;
	public UISprite actValueSprite;
	/// <summary>
	/// The first character added uses this prototype object itself. Each later character gets a
	/// clone placed under the same parent.
	/// </summary>
	public MonoCharacterInfo characterInfoPrototype;

	public UILabel normalDamageLabel;
	public UILabel weakDamageLabel;
	public UILabel healDamageLabel;
	public UISprite borderWarningSprite;
	public UISprite borderHealingSprite;

	public MonoBuffItem spellEffectItemPrototype;
	public MonoBuffItem buffEffectItemPrototype;
	/// <summary>
	/// Color that the active background widget of a buff item flashes to and back from during
	/// buffCast.
	/// </summary>
	public Color buffCastColor = Color.gray;

	/// <summary>
	/// A single reused item rather than a pooled one, so it shows one monster skill name at a time,
	/// and a new call restarts its position and alpha.
	/// </summary>
	public MonoBuffItem monsterSkillItem;

	public GameObject readyLogoObj;
	public GameObject readyLogoTopObj;
	public GameObject readyLogoBottomObj;

	public GameObject resultObj; 
	public UISprite resultMaskSprite;
	public GTouch resultTouch;
	public UILabel victoryLabel;
	public UILabel failedLabel;
	public UILabel lvupLabel;
	public UIWidget victoryRootWidget;
	public UIWidget lvupRootWidget;
	public UIWidget resultInfoWidget;
	public UILabel expTextLabel;
	public UILabel expValueLabel;
	public UILabel lvTextLabel;
	public UILabel lvExpValueLabel;
	public UISprite lvExpLineSprite;
	public UIWidget firstKillWidget;
	public UILabel firstKillLabel;
	public UILabel firstKillRateLabel;

	public GameObject resultSpellInfoObj;
	public UILabel getSpellLabel;
	public UILabel spellNameLabel;
	public UILabel spellDescriptionLabel;
	public UIWidget descriptionRootWidget;
	public UIWidget cubeRootWidget;
	/// <summary>
	/// Indexed in step with cubeValueLabels. In onVictoryEnd, indexes 0 to 3 take the earth, water,
	/// fire and wind costs; any further index gets cost 0 and is hidden.
	/// </summary>
	public GameObject[] cubeObjs;
	public UILabel[] cubeValueLabels;

	public UIWidget tutorialRootWidget;
	public GTouch tutorialTouch;
	/// <summary>
	/// Indexed directly by the index argument of playTutorial, and all of them are hidden in Start.
	/// </summary>
	public GameObject[] tutorialObjs;
	public GameObject tutorialMonsterRangeObj;
	public UILabel tutorialUILabel;
	public UILabel tutorialAttackLabel;
	public UILabel tutorialSpell01Label;
	public UILabel tutorialSpell02Label;
	public UILabel tutorialSkillLabel;
	public UILabel tutorialMonsterLabel;

	// CHARACTER INFO
	private List<MonoCharacterInfo> characterInfoList;
	// DAMAGE, EFFECT
	private GGameObjectPool normalPool;
	private GGameObjectPool weakPool;
	private GGameObjectPool healPool;

	private GGameObjectPool victoryPool;
	private GGameObjectPool failedPool;
	private GGameObjectPool lvupPool;
	// SPELL
	private GGameObjectPool spellEffectPool;
	private GGameObjectPool buffEffectPool;
	/// <summary>
	/// Level shown at that moment during the experience count-up. fadeExpValue compares each step's
	/// level with it to decide when to play the level-up effect.
	/// </summary>
	private int levelTemp;

	public const int EFFECT_TEXT_NORMAL = 0;
	public const int EFFECT_TEXT_WEAK = 1;
	public const int EFFECT_TEXT_HEAL = 2;

	public const int EFFECT_WARNING = 0;
	public const int EFFECT_HEALING = 1;

	private const int RESULT_ANIMATING = 0;
	private const int RESULT_TOUCH_DETECT = 1;
	/// <summary>
	/// Gates the result-screen touch in Update: only RESULT_TOUCH_DETECT lets a press exit the
	/// battle. The sequences set it to RESULT_TOUCH_DETECT only after their animations finish.
	/// </summary>
	private int resultState;

	/// <summary>
	/// Built by playTutorial but not run there; Update runs it after the overlay fades out on a
	/// tap.
	/// </summary>
	private CCFiniteTimeAction tutorialTouchAction;
	/// <summary>
	/// Becomes true only after the tutorial fade-in plus a one-second pause, so an early tap is
	/// ignored.
	/// </summary>
	private bool isTutorialTouch;

	// CHARACTER INFO
	public void addCharacter(MonoCharacter character) {
		// The list is created on the first add. hideCharacter returns early while the list is
		// still null.
		if(characterInfoList == null) {
			characterInfoList = new List<MonoCharacterInfo>();
		}
		MonoCharacterInfo info;
		// SetParent keeps the world transform by default, so the clone's localScale is copied back
		// from the prototype to match it.
		if(characterInfoList.Count > 0) {
			GameObject infoObj = GameObject.Instantiate(characterInfoPrototype.gameObject);
			infoObj.transform.SetParent(characterInfoPrototype.transform.parent);
			infoObj.transform.localScale = characterInfoPrototype.transform.localScale;
			info = infoObj.GetComponent<MonoCharacterInfo>();
		} else {
			info = characterInfoPrototype;
		}
		info.setCharacter(character);
		characterInfoList.Add(info);
		// Gives the character a back-reference to its info panel.
		character.info = info;
	}
	public void hideCharacter(MonoCharacter character, bool isHide) {
		if(characterInfoList == null)
			return;
		// Matches by reference, and only the first matching panel is changed.
		for(int i = 0 ; i < characterInfoList.Count; i++) {
			if(characterInfoList[i].getCharacter() == character) {
				characterInfoList[i].hideCharacter(isHide);
				return;
			}
		}
	}
	// SPELL
	public void addSpellLabelEffect(string spellkey, CCCallFunc callback) {
		// Spell labels come from a pool. The vertical slot depends on how many pooled labels are
		// in use.
		MonoBuffItem item = spellEffectPool.getObject().GetComponent<MonoBuffItem>();
		item.buffKey = spellkey;
		item.buffLabel.text = GameSystem.GetSpellData(spellkey).Name;
		item.buffWidget.alpha = 1f;
		item.transform.localScale = Vector3.one;
		// The label starts at x = -width/2 and slides right by one width to end at +width/2. Its y
		// is -30 - 50*(inUseCount-1), so a count of 1 gives -30 and a count of 3 gives -130.
		item.transform.localPosition = new Vector3(-item.buffWidget.width * 0.5f, -30 - 50 * (spellEffectPool.getUsingObjs().Count - 1), 0);
		// The caller's callback runs when the 0.2 second slide-in ends.
		CocosAction.RunAction(item.gameObject, CCSequence.Create(
			CCMoveBy.Create(item.gameObject, 0.2f, new Vector3(item.buffWidget.width, 0, 0), CCCoordinate.Local), callback)
			);
	}
	public void removeSpellLabelEffect(string spellkey, CCCallFunc callback) {
		// Only the first label matching the key fades out, slides left, and is recycled. Later
		// labels move up 50 to close the gap, but only if they are idle; one still running an
		// action is left where it is.
		List<GameObject> objList = spellEffectPool.getUsingObjs();
		bool found = false;
		for(int i = 0; i < objList.Count; i++) {
			MonoBuffItem item = objList[i].GetComponent<MonoBuffItem>();
			if(!found && spellkey == item.buffKey) {
				found = true;
				CocosAction.StopAllActions(item.gameObject);
				CocosAction.RunAction(item.gameObject, CCSequence.Create(
					CCSpawn.Create(
						CCEaseIn.Create(CCNGUIAlphaTo.Create(0.2f, item.buffWidget, 1, 0), 5),
						CCEaseOut.Create(CCMoveBy.Create(item.gameObject, 0.2f, new Vector3(-item.buffWidget.width, 0, 0), CCCoordinate.Local), 5)
					),
					CCCallFunc.Create(this.gameObject, "recycleSpellItem", item.gameObject),
					callback
				));
			} else if(found && CocosAction.NumberOfRunningActions(item.gameObject) <= 0) {
				CocosAction.RunAction(item.gameObject, CCMoveBy.Create(item.gameObject, 0.2f, new Vector3(0, 50, 0), CCCoordinate.Local));
			}
		}
		// When no label matches, the callback is still run through this object so the caller's
		// chain continues.
		if(!found) {
			CocosAction.RunAction(this.gameObject, callback);
		}
	}
	/// <summary>
	/// Called by name from CCCallFunc once the removal or fade-out animation ends.
	/// </summary>
	private void recycleSpellItem(GameObject itemObj) {
		spellEffectPool.recycle(itemObj);
	}
	public void recycleSpellItems() {
		spellEffectPool.recycleAll();
	}
	/// <summary>
	/// If a buff with the same key is already shown, the spell label only flies to center and
	/// fades. Otherwise it flies to center and turns into a new buff item.
	/// </summary>
	public void spellToBuff(string key, CCCallFunc callback) {
		bool found = false;
		List<GameObject> buffList = buffEffectPool.getUsingObjs();
		for(int i = 0; i < buffList.Count; i++) {
			MonoBuffItem buffItem = buffList[i].GetComponent<MonoBuffItem>();
			if(key == buffItem.buffKey) {
				found = true;
				break;
			}
		}
		if(found) {
			spellFadeOut(key, callback);
		} else {
			GAudio.PlaySFX("SFX/decision23");
			spellToCenter(key, callback, "onCenterToBuff");
		}
	}
	public void spellFadeOut(string key, CCCallFunc callback) {
		spellToCenter(key, callback, "onCenterFadeOut");
	}
	/// <summary>
	/// Moves the first matching label to the world origin at double scale over 0.2 seconds and
	/// holds it 0.5 seconds. It then calls the private method named by next with [item, callback].
	/// Later labels move up 50 even if they are still animating.
	/// </summary>
	private void spellToCenter(string key, CCCallFunc callback, string next) {
		List<GameObject> objList = spellEffectPool.getUsingObjs();
		bool found = false;
		for(int i = 0; i < objList.Count; i++) {
			MonoBuffItem item = objList[i].GetComponent<MonoBuffItem>();
			if(!found && key == item.buffKey) {
				found = true;
				CocosAction.RunAction(item.gameObject, CCSequence.Create(
					CCSpawn.Create(
						CCEaseOut.Create(CCMoveTo.Create(item.gameObject, 0.2f, new Vector3(0, 0, 0), CCCoordinate.World), 2),
						CCScaleTo.Create(item.gameObject, 0.2f, new Vector3(2, 2, 1))
					),
					CCDelayTime.Create(0.5f),
					CCCallFunc.Create(this.gameObject, next, new object[] {item, callback})
				));
			} else if(found) {
				CocosAction.RunAction(item.gameObject, CCMoveBy.Create(item.gameObject, 0.2f, new Vector3(0, 50, 0), CCCoordinate.Local));
			}
		}
		if(!found) {
			CocosAction.RunAction(this.gameObject, callback);
		}
	}
	private void onCenterToBuff(object[] param) {
		// The param order is set by spellToCenter: the spell item first, then the callback.
		MonoBuffItem item = (MonoBuffItem)param[0];
		CCCallFunc callback = (CCCallFunc)param[1];

		// Swaps the centered spell label for a new positive buff item at the same world position
		// and scale, then recycles the spell label.
		MonoBuffItem buffItem = buffEffectPool.getObject().GetComponent<MonoBuffItem>();
		buffItem.buffKey = item.buffKey;
		buffItem.buffLabel.text = GameSystem.GetSpellData(buffItem.buffKey).Name;
		buffItem.buffWidget.alpha = 1f;
		buffItem.positiveWidget.gameObject.SetActive(true);
		buffItem.negativeWidget.gameObject.SetActive(false);
		buffItem.transform.localScale = item.transform.localScale;
		buffItem.transform.position = item.transform.position;
		spellEffectPool.recycle(item.gameObject);

		// The buff item eases into its column slot at x = -width/2 and y = -30 -
		// 50*(inUseCount-1), shrinking back to scale 1. This is the same slot addBuffEffect would
		// give it.
		CocosAction.RunAction(buffItem.gameObject, CCSequence.Create(
			CCSpawn.Create(
				CCEaseOut.Create(CCMoveTo.Create(buffItem.gameObject, 0.2f, new Vector3(-buffItem.buffWidget.width * 0.5f, -30 - 50 * (buffEffectPool.getUsingObjs().Count - 1), 0), CCCoordinate.Local), 2),
				CCScaleTo.Create(buffItem.gameObject, 0.2f, Vector3.one)
			),
			callback
		));
	}
	private void onCenterFadeOut(object[] param) {
		MonoBuffItem item = (MonoBuffItem)param[0];
		CCCallFunc callback = (CCCallFunc)param[1];

		// Fades the centered spell label out over 0.2 seconds, recycles it, then runs the
		// callback.
		CocosAction.RunAction(item.gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.2f, item.buffWidget, 1, 0),
			CCCallFunc.Create(this.gameObject, "recycleSpellItem", item.gameObject),
			callback
		));
	}

	public void addBuffEffect(string spellKey, string buffKey, bool isPositive, CCCallFunc callback) {
		MonoBuffItem buffItem = buffEffectPool.getObject().GetComponent<MonoBuffItem>();
		// With a non-empty buffKey, the item is keyed by buffKey and shows the spell's SecondName.
		// Otherwise it is keyed and labelled by the spell itself, so buffCast and buffRemove must
		// be given the same key chosen here.
		bool isUseBuffKey = !string.IsNullOrEmpty(buffKey);
		buffItem.buffKey = isUseBuffKey? buffKey : spellKey;
		SpellData spell = GameSystem.GetSpellData(spellKey);
		buffItem.buffLabel.text = isUseBuffKey? spell.SecondName : spell.Name;
		buffItem.buffWidget.alpha = 1f;
		// Exactly one of the positive and negative backgrounds is shown. buffCast reads which one
		// is active.
		buffItem.positiveWidget.gameObject.SetActive(isPositive);
		buffItem.negativeWidget.gameObject.SetActive(!isPositive);

		buffItem.transform.localScale = Vector3.one;
		// The item starts at x = +width/2 and slides left by one width to -width/2, with y set by
		// the same 50-unit stacking rule as the spell column.
		buffItem.transform.localPosition = new Vector3(buffItem.buffWidget.width * 0.5f, -30 - 50 * (buffEffectPool.getUsingObjs().Count - 1), 0);
		CocosAction.RunAction(buffItem.gameObject, CCSequence.Create(
			CCMoveBy.Create(buffItem.gameObject, 0.2f, new Vector3(-buffItem.buffWidget.width, 0, 0), CCCoordinate.Local),
			callback
		));	
	}
	public void buffCast(string key, CCCallFunc callback) {
		List<GameObject> buffList = buffEffectPool.getUsingObjs();
		// Only the first buff matching the key flashes. If no buff matches, no action runs and the
		// callback is not invoked.
		for(int i = 0; i < buffList.Count; i++) {
			MonoBuffItem buffItem = buffList[i].GetComponent<MonoBuffItem>();
			if(key == buffItem.buffKey) {
				GAudio.PlaySFX("SFX/decision26");

				UIWidget targetWidget = buffItem.positiveWidget.gameObject.activeSelf? buffItem.positiveWidget : buffItem.negativeWidget;
				Color orgColor = targetWidget.color;
				// Three round trips of 0.2 seconds each way give 1.2 seconds of flashing before
				// the callback.
				CocosAction.RunAction(buffItem.gameObject, CCSequence.Create(
					CCRepeat.Create(CCSequence.Create(
							CCNGUIColorTo.Create(0.2f, targetWidget, orgColor, buffCastColor),
							CCNGUIColorTo.Create(0.2f, targetWidget, buffCastColor, orgColor)
						), 3),
					callback
				));
				break;
			}
		}
	}
	public void buffRemove(string key, CCCallFunc callback) {
		List<GameObject> buffList = buffEffectPool.getUsingObjs();
		bool found = false;
		// Only the first matching buff fades and slides out by its width plus 10 over 0.4 seconds,
		// then is recycled. Every later buff moves up 50 whether or not it is still animating.
		for(int i = 0; i < buffList.Count; i++) {
			MonoBuffItem buffItem = buffList[i].GetComponent<MonoBuffItem>();
			if(!found && key == buffItem.buffKey) {
				found = true;
				CocosAction.RunAction(buffItem.gameObject, CCSequence.Create(
					CCSpawn.Create(
						CCEaseIn.Create(CCNGUIAlphaTo.Create(0.4f, buffItem.buffWidget, 1, 0), 5),
						CCEaseOut.Create(CCMoveBy.Create(buffItem.gameObject, 0.4f, new Vector3(-buffItem.buffWidget.width - 10, 0, 0), CCCoordinate.Local), 5)
					),
					CCCallFunc.Create(this.gameObject, "recycleBuffItem", buffItem.gameObject),
					callback
				));
			} else if(found) {
				CocosAction.RunAction(buffItem.gameObject, CCMoveBy.Create(buffItem.gameObject, 0.4f, new Vector3(0, 50, 0), CCCoordinate.Local));
			}
		}
		// When no buff matches, the callback still runs through this object.
		if(!found) {
			CocosAction.RunAction(this.gameObject, callback);
		}
	}
	public void buffRemoveAll(CCCallFunc callback) {
		List<GameObject> buffList = buffEffectPool.getUsingObjs();
		if(buffList.Count > 0) {
			// All buffs fade together over 0.4 seconds. The callback is appended to the last
			// item's sequence only, so it fires once, as that item finishes.
			for(int i = 0; i < buffList.Count; i++) {
				MonoBuffItem buffItem = buffList[i].GetComponent<MonoBuffItem>();
				CCActionInterval act = CCSequence.Create(
					CCNGUIAlphaTo.Create(0.4f, buffItem.buffWidget, 1, 0),
					CCCallFunc.Create(this.gameObject, "recycleBuffItem", buffItem.gameObject)
				);
				if(i == buffList.Count - 1) {
					act = CCSequence.Create(act, callback);
				}
				CocosAction.RunAction(buffItem.gameObject, act);
			}
		} else {
			// With no buffs in use, the callback runs right away through this object.
			CocosAction.RunAction(this.gameObject, callback);
		}
	}
	private void recycleBuffItem(GameObject itemObj) {
		// Called by name from the buff removal sequences.
		buffEffectPool.recycle(itemObj);
	}
	public void monsterSkillCast(MonoCharacter monster, string key, bool isSecondName, CCCallFunc callback) {
		// Places the skill label at the monster's info panel. It then resets local x to 0 and sets
		// local y to min(y + 70, -100); for example, -300 becomes -230 and -150 becomes -100. If
		// the monster is not found, the previous position is kept.
		for(int i = 0; i < characterInfoList.Count; i++) {
			if(characterInfoList[i].getCharacter() == monster) {
				monsterSkillItem.transform.position = characterInfoList[i].transform.position;
				monsterSkillItem.transform.localPosition = new Vector3(0, Mathf.Min(monsterSkillItem.transform.localPosition.y + 70, -100), 0);
				break;
			}
		}
		monsterSkillItem.gameObject.SetActive(true);
		monsterSkillItem.buffLabel.text = isSecondName? GameSystem.GetSpellData(key).SecondName : GameSystem.GetSpellData(key).Name;
		monsterSkillItem.buffWidget.alpha = 0f;

		// Fades in over 0.4 seconds, holds for 1 second, fades out over 0.4 seconds, deactivates,
		// and then runs the callback.
		CocosAction.RunAction(monsterSkillItem.gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, monsterSkillItem.buffWidget, 0, 1),
			CCDelayTime.Create(1f),
			CCNGUIAlphaTo.Create(0.4f, monsterSkillItem.buffWidget, 1, 0),
			CCSetActive.Create(monsterSkillItem.gameObject, false),
			callback
		));
	}

	// DAMAGE
	public void playScreenEffect(int effect, float fadeTime, int ticks) {
		UISprite spr = null;
		// Only EFFECT_WARNING and EFFECT_HEALING select a sprite here.
		switch(effect) {
		case EFFECT_WARNING:
			spr = borderWarningSprite;
			break;
		case EFFECT_HEALING:
			spr = borderHealingSprite;
			break;
		}
		spr.gameObject.SetActive(true);
		spr.alpha = 0;

		// Each tick fades in over half of fadeTime and out over the other half. For example,
		// fadeTime 1 with ticks 3 pulses for 3 seconds, then hides the sprite.
		CocosAction.RunAction(this.gameObject, CCSequence.Create(
			CCRepeat.Create(CCSequence.Create(
				CCNGUIAlphaTo.Create(fadeTime * 0.5f, spr, 0f, 1f),
				CCNGUIAlphaTo.Create(fadeTime * 0.5f, spr, 1f, 0f)
			), ticks),
			CCSetActive.Create(spr.gameObject, false)
		));
	}
	public void playTextEffect(float delay, string text, int effect, Vector3 worldPosition) {
		// Converts a world point into this component's local UI space: world camera to screen,
		// then UI camera back to world, then InverseTransformPoint. This makes the label appear
		// over the target.
		Vector3 screenPos = worldCamera.WorldToScreenPoint(worldPosition);
		Vector3 uiPos = uiCamera.ScreenToWorldPoint(screenPos);
		uiPos = transform.InverseTransformPoint(uiPos);

		UILabel label = null;
		// The effect constant picks the pool, and the same constant is passed to recycleEffect so
		// the label returns to the pool it came from.
		switch(effect) {
		case EFFECT_TEXT_NORMAL:
			label = normalPool.getObject().GetComponent<UILabel>();
			break;
		case EFFECT_TEXT_WEAK:
			label = weakPool.getObject().GetComponent<UILabel>();
			break;
		case EFFECT_TEXT_HEAL:
			label = healPool.getObject().GetComponent<UILabel>();
			break;
		}
		label.text = text;
		label.transform.localPosition = uiPos;
		switch(effect) {
		case EFFECT_TEXT_NORMAL:
			// The normal hit grows from scale 0 to 1 while rising 200 over 0.3 seconds with a
			// strong ease-out, holds for 0.5 seconds, then fades over 0.2 seconds.
			float time = 0.3f;
			label.alpha = 1f;
			label.transform.localScale = Vector3.zero;
			CocosAction.RunAction(label.gameObject, 
				CCSequence.Create(
					CCDelayTime.Create(delay),
					CCSpawn.Create(
						CCEaseOut.Create(CCMoveBy.Create(label.gameObject, time, new Vector3(0, 200f, 0), CCCoordinate.Local), 5),
						CCEaseOut.Create(CCScaleTo.Create(label.gameObject, time, Vector3.one), 5)
					), 
					CCDelayTime.Create(0.5f),
					CCNGUIAlphaTo.Create(0.2f, label, 1f, 0f),
					CCCallFunc.Create(gameObject, "recycleEffect", new object[] {label, effect})
				)
			);
			break;
		case EFFECT_TEXT_HEAL:
			// The heal number rises 200 over 1 second. Its alpha fades in over 0.1 seconds, holds
			// for 0.7, and fades out over 0.2, so the three parts fill exactly time2.
			float time2 = 1f;
			label.alpha = 0;
			CocosAction.RunAction(label.gameObject, 
				CCSequence.Create(
					CCDelayTime.Create(delay),
					CCSpawn.Create(
						CCMoveBy.Create(label.gameObject, time2, new Vector3(0, 200f, 0), CCCoordinate.Local),
						CCSequence.Create(
							CCNGUIAlphaTo.Create(time2 * 0.1f, label, 0, 1),
							CCDelayTime.Create(time2 * 0.7f),
							CCNGUIAlphaTo.Create(time2 * 0.2f, label, 1, 0)
						)
					),					
					CCCallFunc.Create(gameObject, "recycleEffect", new object[] {label, effect})
				)
			);
			break;
		case EFFECT_TEXT_WEAK:
			// The weak hit appears after the delay and stretches to 3x width while rising 220 in
			// 0.12 seconds. It settles 20 down at normal scale in 0.03 seconds, holds for 0.65
			// seconds, then fades while growing to 3x.
			float time3 = 0.15f;
			label.alpha = 0;			
			label.transform.localScale = Vector3.one;
			CocosAction.RunAction(label.gameObject, 
				CCSequence.Create(
					CCDelayTime.Create(delay),
					CCNGUISetAlpha.Create(label, 1f),
					CCSpawn.Create(
						CCMoveBy.Create(label.gameObject, time3 * 0.8f, new Vector3(0, 220, 0), CCCoordinate.Local), 
						CCScaleTo.Create(label.gameObject, time3 * 0.8f, new Vector3(3f, 1f, 1f))
					),
					CCSpawn.Create(
						CCMoveBy.Create(label.gameObject, time3 * 0.2f, new Vector3(0, -20, 0), CCCoordinate.Local),
						CCScaleTo.Create(label.gameObject, time3 * 0.2f, Vector3.one)
					),
					CCDelayTime.Create(0.65f),
					CCSpawn.Create(
						CCNGUIAlphaTo.Create(0.2f, label, 1, 0),
						CCScaleTo.Create(label.gameObject, 0.2f, new Vector3(3, 3, 1))
					),
					CCCallFunc.Create(gameObject, "recycleEffect", new object[] {label, effect})
				)
			);

			break;
		}
	}
	/// <summary>
	/// The param order is set by playTextEffect: the label first, then the effect constant.
	/// </summary>
	private void recycleEffect(object[] param) {
		UILabel effect = (UILabel)param[0];
		int type = (int)param[1];
		switch(type) {
		case EFFECT_TEXT_NORMAL:
			normalPool.recycle(effect.gameObject);
			break;
		case EFFECT_TEXT_WEAK:
			weakPool.recycle(effect.gameObject);
			break;
		case EFFECT_TEXT_HEAL:
			healPool.recycle(effect.gameObject);
			break;
		}
	}
	// RESULT
	public void playFailed() {
		resultObj.SetActive(true);
		resultInfoWidget.gameObject.SetActive(false);
		// Touch is disabled until the falling-letter animation finishes.
		resultState = RESULT_ANIMATING;

		resultMaskSprite.gameObject.SetActive(true);
		resultMaskSprite.alpha = 0;
		// A dark mask fades up to 0.7 alpha behind the result text.
		CocosAction.RunAction(resultMaskSprite.gameObject, CCNGUIAlphaTo.Create(0.4f, resultMaskSprite, 0, 0.7f));
		string defeatStr = GameSystem.GetText("TEXT_BATTLE_FAILED");
		// Each character of the localized text becomes its own pooled label, and the widths are
		// summed so the word can be centered.
		UILabel[] defeatLabels = new UILabel[defeatStr.Length];
		int totalWidth = 0;
		for(int i = 0; i < defeatLabels.Length; i++) {
			defeatLabels[i] = failedPool.getObject().GetComponent<UILabel>();
			defeatLabels[i].text = defeatStr[i].ToString();
			totalWidth += defeatLabels[i].width;
		}
		int padding = 10;
		// Centering: x starts at -(total + padding*(n-1))/2. Each label then adds half its width
		// before placement and half its width plus padding after. For example, three labels 40
		// wide with padding 10 span 140 and are centered at -50, 0 and 50.
		float x = -(totalWidth + padding * (defeatLabels.Length - 1)) * 0.5f;
		for(int i = 0; i < defeatLabels.Length; i++) {
			x += defeatLabels[i].width * 0.5f;
			defeatLabels[i].transform.localPosition = new Vector3(x, 800f, 0f);
			x += defeatLabels[i].width * 0.5f + padding;

			// Each letter starts at y 800 and falls after a 0.2*i second stagger. It eases down to
			// 0 over 1 second, then makes one 150-high jump in place.
			CCActionInterval act = CCSequence.Create(
				CCDelayTime.Create(0.2f * i),
				CCEaseIn.Create(CCMoveTo.Create(defeatLabels[i].gameObject, 1f, new Vector3(defeatLabels[i].transform.localPosition.x, 0, 0), CCCoordinate.Local), 2),
				CCJumpTo.Create(defeatLabels[i].gameObject, 1f, new Vector3(defeatLabels[i].transform.localPosition.x, 0, 0), 150f, 1, CCCoordinate.Local)
			);
			// Only the last letter's sequence enables the result touch, 0.5 seconds after it
			// lands.
			if(i == defeatLabels.Length - 1) {
				act = CCSequence.Create(act, 
					CCSequence.Create(
						CCDelayTime.Create(0.5f),
						CCCallFunc.Create(gameObject, "setResultState", RESULT_TOUCH_DETECT)
					)
				);
			}
			CocosAction.RunAction(defeatLabels[i].gameObject, act );
		}
	}
	public void playVictory(int expBefore, int originExp, string obtainSpell, bool isFirstKill) {
		resultObj.SetActive(true);
		resultInfoWidget.gameObject.SetActive(false);

		resultMaskSprite.gameObject.SetActive(true);
		resultMaskSprite.alpha = 0;
		CocosAction.RunAction(resultMaskSprite.gameObject, CCNGUIAlphaTo.Create(0.4f, resultMaskSprite, 0, 0.7f));
		string victoryStr = GameSystem.GetText("TEXT_BATTLE_VICTORY");
		UILabel[] victoryLabels = new UILabel[victoryStr.Length];
		int totalWidth = 0;
		for(int i = 0; i < victoryLabels.Length; i++) {
			victoryLabels[i] = victoryPool.getObject().GetComponent<UILabel>();
			victoryLabels[i].text = victoryStr[i].ToString();
			totalWidth += victoryLabels[i].width;
		}
		int padding = 5;
		// Uses the same centering as playFailed with padding 5. Each letter starts invisible at 5x
		// scale.
		float x = -(totalWidth + padding * (victoryLabels.Length - 1)) * 0.5f;
		for(int i = 0; i < victoryLabels.Length; i++) {
			x += victoryLabels[i].width * 0.5f;
			victoryLabels[i].transform.localPosition = new Vector3(x, 0f, 0f);
			x += victoryLabels[i].width * 0.5f + padding;
			victoryLabels[i].alpha = 0;
			victoryLabels[i].transform.localScale = new Vector3(5f, 5f, 1f);

			// Each letter, staggered by 0.2 seconds, jumps 300 high in place while shrinking to
			// scale 1 over 0.8 seconds and fading in over 0.2 seconds.
			CCActionInterval act = CCSequence.Create(
				CCDelayTime.Create(0.2f * i),
				CCSpawn.Create(
					CCEaseOut.Create(CCJumpTo.Create(victoryLabels[i].gameObject, 0.8f, victoryLabels[i].transform.localPosition, 300f, 1, CCCoordinate.Local), 2),
					CCEaseOut.Create(CCScaleTo.Create(victoryLabels[i].gameObject, 0.8f, Vector3.one), 2),
					CCNGUIAlphaTo.Create(0.2f, victoryLabels[i], 0f, 1f)
				)
			);
			if(i == victoryLabels.Length - 1) {
				// 0.8 seconds after the last letter finishes, onVictoryEnd is called by name. The
				// four values must stay in the order its casts expect.
				act = CCSequence.Create(act, 
					CCSequence.Create(
						CCDelayTime.Create(0.8f), 
						CCCallFunc.Create(gameObject, "onVictoryEnd", new object[4] { expBefore, originExp, obtainSpell, isFirstKill })
					)
				);
			}
			CocosAction.RunAction(victoryLabels[i].gameObject, act);
		}
	}
	private void onVictoryEnd(object[] param) {
		int expBefore = (int)param[0];
		int originExp = (int)param[1];
		string obtainSpell = (string)param[2];
		bool isFirstKill = (bool)param[3];

		expTextLabel.text = GameSystem.GetText("TEXT_GET_EXP");
		// The gained-exp label first shows the full originExp, and the level bar shows the
		// experience from before the battle.
		expValueLabel.text = originExp.ToString();
		setExpValue(expBefore);

		bool isGetNewSpell = !string.IsNullOrEmpty(obtainSpell);
		if(isGetNewSpell) {
			SpellData spell = GameSystem.GetSpellData(obtainSpell);
			getSpellLabel.text = GameSystem.GetText("TEXT_GET_SPELL");
			spellNameLabel.text = spell.Name;
			spellDescriptionLabel.text = spell.getDescription(null);
			int cubeCnt = 0;
			for(int i = 0; i < cubeObjs.Length; i++) {
				int cost = 0;
				switch(i) {
				case 0: cost = spell.earthCost; break;
				case 1: cost = spell.waterCost; break;
				case 2: cost = spell.fireCost; break;
				case 3: cost = spell.windCost; break;
				}
				// A cost of zero hides that cube. Otherwise the cube shows the cost and is counted
				// for centering.
				if(cost == 0) {
					cubeObjs[i].SetActive(false);
				} else {
					cubeObjs[i].SetActive(true);
					cubeValueLabels[i].text = cost.ToString();
					cubeCnt++;
				}
			}
			int cubeWidth = 90;
			// Visible cubes are centered 90 apart. For example, two cubes start at -90 and sit at
			// -45 and 45.
			float cubeX  = cubeWidth * cubeCnt * -0.5f;
			for(int i = 0; i < cubeObjs.Length; i++) {
				if(cubeObjs[i].activeSelf) {
					cubeX += cubeWidth * 0.5f;
					cubeObjs[i].transform.localPosition = new Vector3(cubeX, 0, 0);
					cubeX += cubeWidth * 0.5f;
				}
			}
		}
		resultInfoWidget.alpha = 0;
		// Seeded with the starting level so that the first level change during the count-up
		// triggers playLevelUp.
		levelTemp = GameSystem.GetLevel(expBefore);
		resultSpellInfoObj.SetActive(false);

		// The count-up lasts 1 second plus 1 second per 100 exp, capped at 3 seconds. For example,
		// 50 exp takes 1.5 seconds and 250 takes 3.
		float marginDuration = Mathf.Min(3, 1f + originExp * 0.01f);
		// The victory letters fade out, the info panel fades in, and then there is a one-second
		// pause.
		CCActionInterval resultAct = CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, victoryRootWidget, 1f, 0f),
			CCSetActive.Create(resultInfoWidget.gameObject, true),
			CCNGUIAlphaTo.Create(0.4f, resultInfoWidget, 0, 1),
			CCDelayTime.Create(1f)
		);
		firstKillWidget.gameObject.SetActive(isFirstKill);
		if(isFirstKill) {
			firstKillLabel.text = GameSystem.GetText("TEXT_FIRST_KILL");
			firstKillWidget.alpha = 0;
			firstKillLabel.transform.localScale = new Vector3(5f, 5f, 5f);
			// On a first kill, the label tweens from the base exp to triple. originExp is then
			// tripled so that the main count-up and the final total both use it; for example, 40
			// becomes 120.
			int firstExpBefore = originExp;
			originExp *= 3;
			resultAct = CCSequence.Create(resultAct, 
				CCSpawn.Create(
					CCNGUIAlphaTo.Create(0.4f, firstKillWidget, 0, 1),
					CCEaseOut.Create(CCScaleTo.Create(firstKillLabel.gameObject, 0.4f, Vector3.one), 2)
				),
				CCCallFunc.Create(this.gameObject, "playSFX", "SFX/decision8"),
				CCDelayTime.Create(1f),
				CCCallFunc.Create(this.gameObject, "playExpSFX", true),
				CCSpawn.Create(
					CCActionTween.Create(1f, gameObject, "setGetExp", firstExpBefore, originExp),
					CCNGUIAlphaTo.Create(1f, firstKillWidget, 1, 0)
				),
				CCSetActive.Create(firstKillWidget.gameObject, false),
				CCCallFunc.Create(this.gameObject, "playExpSFX", false),
				CCDelayTime.Create(1f)
			);
		}
		// Two tweens run in parallel: the gained-exp label counts down to 0 while fadeExpValue
		// counts the total from expBefore to expBefore + originExp. A looping sound plays until
		// the step ends.
		resultAct = CCSequence.Create(resultAct, 
			CCCallFunc.Create(this.gameObject, "playExpSFX", true),
			CCSpawn.Create(
				CCActionTween.Create(marginDuration, gameObject, "setGetExp", originExp, 0),
				CCActionTween.Create(marginDuration, gameObject, "fadeExpValue", expBefore, expBefore + originExp)
			),
			CCCallFunc.Create(this.gameObject, "playExpSFX", false)
		);
		if(isGetNewSpell) {
			// The spell pieces start hidden. After 0.5 seconds, the "get spell" label shrinks from
			// 5x while fading in, then a sound plays, and the name, cubes and description fade in
			// one after another over 0.4 seconds each.
			getSpellLabel.transform.localScale = new Vector3(5f, 5f, 1f);
			getSpellLabel.alpha = 0f;
			spellNameLabel.alpha = 0f;
			cubeRootWidget.alpha = 0f;
			descriptionRootWidget.alpha = 0f;
			resultAct = CCSequence.Create(resultAct, CCDelayTime.Create(0.5f), CCSetActive.Create(resultSpellInfoObj, true),
				CCSpawn.Create(
					CCEaseIn.Create(CCScaleTo.Create(getSpellLabel.gameObject, 0.5f, Vector3.one), 2),
					CCNGUIAlphaTo.Create(0.5f, getSpellLabel, 0f, 1f)
				), 
				CCCallFunc.Create(gameObject, "playSFX", "SFX/decision4"),
				CCDelayTime.Create(0.8f),
				CCNGUIAlphaTo.Create(0.4f, spellNameLabel, 0f, 1f),
				CCNGUIAlphaTo.Create(0.4f, cubeRootWidget, 0f, 1f),
				CCNGUIAlphaTo.Create(0.4f, descriptionRootWidget, 0f, 1f)
			);
		}
		// The result touch is enabled 0.5 seconds after the final step, so an exit cannot skip the
		// count-up.
		resultAct = CCSequence.Create(resultAct, CCDelayTime.Create(0.5f), CCCallFunc.Create(gameObject, "setResultState", RESULT_TOUCH_DETECT));
		CocosAction.RunAction(this.gameObject, resultAct);
	}
	private void playSFX(string sfx) {
		GAudio.PlaySFX(sfx);
	}
	private void playExpSFX(bool isPlay) {
		// Starts or stops the same looping sound, so each start in onVictoryEnd is paired with a
		// stop.
		if(isPlay)
			GAudio.PlaySFX("SFX/telepathy1", true);
		else
			GAudio.StopLoopSFX("SFX/telepathy1");
	}
	private void setGetExp(double value) {
		// Called by the tween with a double, which is truncated to a whole number for display.
		expValueLabel.text = ((int)value).ToString();
	}
	private void fadeExpValue(double totalExp) {
		int totalexpInt = (int)totalExp;
		// Runs on each tween step. When the level differs from levelTemp, it plays a sound and the
		// level-up effect. If several levels are crossed in one step, the effect plays once and
		// levelTemp jumps to the new level.
		int currentLevel = GameSystem.GetLevel(totalexpInt);
		if(currentLevel != levelTemp) {
			GAudio.PlaySFX("SFX/decision21");
			playLevelUp();
			levelTemp = currentLevel;
		}
		setExpValue(totalexpInt);
	}
	private void setExpValue(int totalExp) {
		// Caps the total at the experience for the maximum level, so larger values show the
		// max-level state.
		totalExp = Mathf.Min(totalExp, GameSystem.GetCurrentAllExp(GameSystem.GetMaxLevel()));

		int lv = GameSystem.GetLevel(totalExp);
		lvTextLabel.text = "LV. " + lv;

		int currentAllExp = GameSystem.GetCurrentAllExp(lv);
		// totalNeedExp is the exp span of the current level, and a value of zero or less is
		// treated as max: red "Max" markup and a full bar. For example, if a level starts at 100
		// and the next at 250, a total of 175 shows "75/150" with the bar at 0.5.
		int totalNeedExp = GameSystem.GetNextAllExp(lv) - currentAllExp;
		int currentExp = totalExp - currentAllExp;
		lvExpValueLabel.text = totalNeedExp <= 0? "[FF0000]Max[-]" : currentExp + "/" + totalNeedExp;
		lvExpLineSprite.fillAmount = totalNeedExp <= 0? 1 : (float)currentExp / totalNeedExp;
	}
	private void playLevelUp() {
		// Every letter's action runs on lvupRootWidget. Stopping its actions and recycling the
		// pool therefore cancels a level-up still playing and restarts it cleanly.
		CocosAction.StopAllActions(lvupRootWidget.gameObject);
		lvupRootWidget.alpha = 1f;
		lvupPool.recycleAll();
		string levelStr = GameSystem.GetText("TEXT_LEVEL_UP");
		UILabel[] victoryLabels = new UILabel[levelStr.Length];
		int totalWidth = 0;
		for(int i = 0; i < victoryLabels.Length; i++) {
			victoryLabels[i] = lvupPool.getObject().GetComponent<UILabel>();
			victoryLabels[i].text = levelStr[i].ToString();
			totalWidth += victoryLabels[i].width;
		}
		int padding = 5;
		float x = -(totalWidth + padding * (victoryLabels.Length - 1)) * 0.5f;
		for(int i = 0; i < victoryLabels.Length; i++) {
			x += victoryLabels[i].width * 0.5f;
			victoryLabels[i].transform.localPosition = new Vector3(x, 0f, 0f);
			x += victoryLabels[i].width * 0.5f + padding;
			victoryLabels[i].alpha = 0;

			// Each letter, staggered by 0.2 seconds, makes a 50-high jump in place while fading in
			// over 0.2 seconds.
			CCActionInterval act = CCSequence.Create(
				CCDelayTime.Create(0.2f * i),
				CCSpawn.Create(
					CCJumpTo.Create(victoryLabels[i].gameObject, 0.5f, victoryLabels[i].transform.localPosition, 50f, 1, CCCoordinate.Local),
					CCNGUIAlphaTo.Create(0.2f, victoryLabels[i], 0f, 1f)
				)
			);
			// 2 seconds after the last letter, onLevelUpEnd fades the root and recycles the
			// letters.
			if(i == victoryLabels.Length - 1) {
				act = CCSequence.Create(act, 
					CCSequence.Create(
						CCDelayTime.Create(2f), 
						CCCallFunc.Create(gameObject, "onLevelUpEnd", null)
					)
				);
			}
			CocosAction.RunAction(lvupRootWidget.gameObject, act);
		}
	}
	private void onLevelUpEnd() {
		// Fades the level-up root out over 0.2 seconds, then returns all letters to their pool.
		CocosAction.RunAction(lvupRootWidget.gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.2f, lvupRootWidget, 1, 0),
			CCCallFunc.Create(lvupPool.recycleAll)
		));
	}
	private void setResultState(int state) {
		// Called by name at the end of the result sequences to arm the exit touch.
		resultState = state;
	}
	public void playReadyEffect(CCCallFunc callback) {
		GAudio.PlaySFX("SFX/decision24");
		readyLogoObj.SetActive(true);
		// The banner starts flattened vertically. The two halves are reset to zero because the
		// previous run left them 720 units apart.
		readyLogoObj.transform.localScale = new Vector3(1f, 0f, 1f);
		readyLogoTopObj.transform.localPosition = Vector3.zero;
		readyLogoBottomObj.transform.localPosition = Vector3.zero;

		// The banner pops to full height with a back-out ease over 0.5 seconds and holds for 0.6
		// seconds. The top half then slides 720 right while the bottom half slides 720 left, the
		// banner hides, and after 0.1 seconds the callback runs.
		CocosAction.RunAction(readyLogoObj, CCSequence.Create(
			CCEaseBackOut.Create(CCScaleTo.Create(readyLogoObj, 0.5f, new Vector3(1f, 1f, 1f))),
			CCDelayTime.Create(0.6f),
			CCSpawn.Create(
			CCEaseBackIn.Create(CCMoveBy.Create(readyLogoTopObj, 0.5f, new Vector3(720f, 0, 0), CCCoordinate.Local)),
			CCEaseBackIn.Create(CCMoveBy.Create(readyLogoBottomObj, 0.5f, new Vector3(-720f, 0, 0), CCCoordinate.Local))
			),
			CCSetActive.Create(readyLogoObj, false),
			CCDelayTime.Create(0.1f),
			callback
		));
	}

	public void playTutorial(int index, CCCallFunc callback = null) {
		// Shows the overlay and the chosen tutorial object, fades the overlay in over 0.4 seconds,
		// and accepts a tap only 1 second later.
		tutorialRootWidget.gameObject.SetActive(true);
		isTutorialTouch = false;
		tutorialRootWidget.alpha = 0f;
		tutorialObjs[index].SetActive(true);
		CocosAction.RunAction(tutorialRootWidget.gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, tutorialRootWidget, 0, 1),
			CCDelayTime.Create(1f),
			CCCallFunc.Create(this.gameObject, "setTutorialTouch", true)
		));
		// Stored for Update to run on dismissal. It hides this tutorial object, then runs the
		// callback. A second call before dismissal replaces it.
		tutorialTouchAction = CCSequence.Create(CCSetActive.Create(tutorialObjs[index], false), callback);
	}
	private void setTutorialTouch(bool isDetected) {
		isTutorialTouch = isDetected;
	}
	public bool isPlayingTutorial() {
		// Stays true from playTutorial until the dismissal fade deactivates the overlay root.
		return tutorialRootWidget.gameObject.activeSelf;
	}

	// Use this for initialization
	void Start () {
		// Each pool is built from a prototype object assigned in the inspector. The spell, buff,
		// text and result methods all depend on these pools existing.
		normalPool = GGameObjectPool.CreatePrototypeUsual(normalDamageLabel.gameObject);
		weakPool = GGameObjectPool.CreatePrototypeUsual(weakDamageLabel.gameObject);
		healPool = GGameObjectPool.CreatePrototypeUsual(healDamageLabel.gameObject);
		// The border sprites stay hidden until playScreenEffect turns one on.
		borderWarningSprite.gameObject.SetActive(false);
		borderHealingSprite.gameObject.SetActive(false);

		spellEffectPool = GGameObjectPool.CreatePrototypeUsual(spellEffectItemPrototype.gameObject);
		buffEffectPool = GGameObjectPool.CreatePrototypeUsual(buffEffectItemPrototype.gameObject);
		monsterSkillItem.gameObject.SetActive(false);

		readyLogoObj.SetActive(false);
		resultObj.SetActive(false);
		victoryPool = GGameObjectPool.CreatePrototypeUsual(victoryLabel.gameObject);
		failedPool = GGameObjectPool.CreatePrototypeUsual(failedLabel.gameObject);
		lvupPool = GGameObjectPool.CreatePrototypeUsual(lvupLabel.gameObject);
		resultInfoWidget.gameObject.SetActive(false);
		resultState = RESULT_ANIMATING;

		// The static captions are localized once at startup.
		hpTextLabel.text = GameSystem.GetText("TEXT_HP");
		atkTextLabel.text = GameSystem.GetText("TEXT_ATTACK");
		defTextLabel.text = GameSystem.GetText("TEXT_DEFENCE");
		spdTextLabel.text = GameSystem.GetText("TEXT_SPEED");
		actTextLabel.text = GameSystem.GetText("TEXT_ACT");

		tutorialRootWidget.gameObject.SetActive(false);
		for(int i = 0; i < tutorialObjs.Length; i++) {
			tutorialObjs[i].SetActive(false);
		}
		tutorialUILabel.text = GameSystem.GetText("TEXT_TUTORIAL_UI");
		tutorialAttackLabel.text = GameSystem.GetText("TEXT_TUTORIAL_ATTACK");
		tutorialSpell01Label.text = GameSystem.GetText("TEXT_TUTORIAL_SPELL_01");
		tutorialSpell02Label.text = GameSystem.GetText("TEXT_TUTORIAL_SPELL_02");
		tutorialSkillLabel.text = GameSystem.GetText("TEXT_TUTORIAL_SKILL");
		tutorialMonsterLabel.text = GameSystem.GetText("TEXT_TUTORIAL_MONSTER");
	}
	
	// Update is called once per frame
	void Update () {
		// The player's stats are refreshed every frame. Integer casts truncate, so an HPRange of
		// 0.456 shows "45%".
		RoleProperty player = MonoBattle.Battle.getPlayer();
		hpValueLabel.text = (int)player.CurrentHP + "/" + (int)player.MaxHP;
		hpPercentLabel.text = (int)(player.HPRange * 100) + "%";
		hpValueSprite.fillAmount = player.HPRange;
		atkValueLabel.text = ((int)player.Attack).ToString();
		defValueLabel.text = ((int)player.Defence).ToString();
		spdValueLabel.text = ((int)player.Speed).ToString();
		actPercentLabel.text = (int)(player.getAct() * 100) + "%";
		actValueSprite.fillAmount = player.getAct();

		// A press while armed exits the battle. resultState is reset first so that exitBattle is
		// called once per arming.
		if(resultState == RESULT_TOUCH_DETECT && resultTouch.getState() == GTouch.TOUCH_PRESS) {
			resultState = RESULT_ANIMATING;
			MonoBattle.Battle.exitBattle();
		}

		// On a tap, the pending fade-in actions are stopped and further taps are blocked. The
		// overlay then fades out over 0.4 seconds and deactivates, and the stored tutorial action
		// runs last.
		if(isTutorialTouch && tutorialTouch.getState() == GTouch.TOUCH_PRESS) {
			CocosAction.StopAllActions(tutorialRootWidget.gameObject);
			isTutorialTouch = false;
			CocosAction.RunAction(tutorialRootWidget.gameObject, 
				CCSequence.Create(
					CCNGUIAlphaTo.Create(0.4f, tutorialRootWidget, 1, 0),
					CCSetActive.Create(tutorialRootWidget.gameObject, false),
					tutorialTouchAction
				)
			);
		}
	}
}
