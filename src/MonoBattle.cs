/*
 * Runs one turn-based battle scene. Start builds the skybox, terrain, music and monster roster
 * from the current stage and difficulty, then hands control to a state machine in updateBattle
 * that covers turn order, player input, monster skill choice, damage, buff upkeep and the win or
 * loss payout. Update restarts updateBattle after each pass finishes, so at most one pass runs at
 * a time. Damage goes through four stages: onRoleDamaged01 applies rates and defence, 02 adds flat
 * bonuses and conversions, 03 applies mitigation and lowers HP, and 04 runs the after-hit
 * reactions. Animation waits share one handshake: a callback that restores the saved battleState,
 * then STATE_ANIMATING until that callback fires.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MonoBattle : MonoBehaviour {

	/// <summary>
	/// Battle states. A round goes ACTING, TURN_START, THINKING, then PLAYER_TURN for the player,
	/// then TACTICS_START, DAMAGE_START, DAMAGE_END, TACTICS_END and back to ACTING. A role that
	/// dies at turn start jumps straight to TACTICS_END. No case in updateBattle matches
	/// STATE_ANIMATING, so passes do nothing while a callback is awaited.
	/// </summary>
	private const int STATE_ANIMATING		= 0;
	private const int STATE_ACTING			= 1;
	private const int STATE_TURN_START		= 2;
	private const int STATE_THINKING		= 3;
	private const int STATE_PLAYER_TURN		= 4;
	private const int STATE_TACTICS_START	= 5;
	private const int STATE_DAMAGE_START	= 6;
	private const int STATE_DAMAGE_END		= 7;
	private const int STATE_TACTICS_END		= 8;
	private const int STATE_TURN_END		= 9;

	//References
	public MonoBattleField battleField;
	/// <summary>
	/// UI side of the battle: character labels, tutorials, buff animations and text effects.
	/// </summary>
	public MonoBattleUI battleUI;
	public MonoPopup monoPopup;
	/// <summary>
	/// Spell cube UI that the player uses to build a tactic; it opens each player turn and reports
	/// back through onPlayerMakeTactics.
	/// </summary>
	public MonoCubeManager cubeManager;
	/// <summary>
	/// Projects world points to the screen for markers, and gives the frame for player-side effect
	/// positions.
	/// </summary>
	public Camera worldCamera;
	public Camera uiCamera;
	/// <summary>
	/// Aim marker over the chosen monster. It is hidden at start and again when the player commits
	/// a tactic.
	/// </summary>
	public CCTask aimTask;
	/// <summary>
	/// Fullscreen overlay that fades out over 0.4 s at start and fades in on exit.
	/// </summary>
	public UISprite fullscreenSprite;
	public GameObject worldObj;
	/// <summary>
	/// Rotated endlessly on stage 5 only.
	/// </summary>
	public Camera skyboxCamera;

	//Member Variables
	private int battleState;
	/// <summary>
	/// Roster in stage-data order. Dead monsters stay in the list with CurrentHP below 1, so scans
	/// that need living monsters test CurrentHP &gt;= 1.
	/// </summary>
	private List<RoleProperty> monsters;
	/// <summary>
	/// Role whose turn is being resolved. STATE_ACTING sets it, and a sneak at turn start can
	/// switch it to the player.
	/// </summary>
	private RoleProperty actingRole;
	/// <summary>
	/// Pending action, built by onPlayerMakeTactics or by the monster AI in THINKING. TACTICS_END
	/// clears it.
	/// </summary>
	private Tactics roleTactics;
	/// <summary>
	/// Targeted monster character. While it is null, the next player-turn pass picks a fresh random
	/// target. TACTICS_END clears it so every player turn starts with a new pick.
	/// </summary>
	private MonoCharacter aimSelectChara;
	/// <summary>
	/// True once the cursor sound and the "Aim" animation have played for the current target. It
	/// resets to false whenever the target changes.
	/// </summary>
	private bool aimSelectPlay;
	/// <summary>
	/// Set when updateBattle finishes a pass (and once in Start). Update clears it and starts the
	/// next pass.
	/// </summary>
	private bool isUpdateCoroutine;
	/// <summary>
	/// Editor-only shortcut that makes TACTICS_END take the victory branch even while monsters
	/// live.
	/// </summary>
	private bool devTestClear;
	/// <summary>
	/// Assigned in Start; the Battle property returns it.
	/// </summary>
	private static MonoBattle _battle = null;

	public static MonoBattle Battle {
		get {
			return _battle;
		}
	}

	/// <summary>
	/// Public access to the same GameSystem-held player as the private property.
	/// </summary>
	public RoleProperty getPlayer(){
		return player;
	}

	/// <summary>
	/// Read from GameSystem.CurrentData on each access, so the player object lives outside this
	/// component and Start only calls reset() on it.
	/// </summary>
	private RoleProperty player {
		get {
			return GameSystem.CurrentData.player;
		}
	}

	/// <summary>
	/// Writes the save file whenever the application is paused.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if(paused){
			GameSystem.SaveFile();
		}
	}

	//
	//Built-in Callbacks
	//
	void Start(){
		// From here on Battle returns this component.
		_battle = this;
		monoPopup.init();
		
		//Skybox & BGM settings
		Material skyboxMaterial = Resources.Load((GameSystem.Sys().mainStage == 5)? "SkyBox/PurpleNebula" : "SkyBox/Sunny 01A") as Material;
		// Stage 5 uses a different skybox. DynamicGI.UpdateEnvironment refreshes ambient lighting
		// to match the new skybox.
		RenderSettings.skybox = skyboxMaterial;
		DynamicGI.UpdateEnvironment();

		if(GameSystem.Sys().mainStage == 5){
			// Turns the skybox camera 360 degrees about its local Y axis every 100 seconds,
			// repeating forever.
			CCActionInterval rotate = CCRotateBy.Create(skyboxCamera.gameObject, 100.0f, new Vector3(0.0f, 360.0f, 0.0f), CCCoordinate.Local);
			CocosAction.RunAction(skyboxCamera.gameObject, CCRepeatForever.Create(rotate));
		}

		//Terrain & World
		string prefabName = string.Empty;
		// Main stages 1 to 5 each choose a terrain prefab and a BGM; any other value leaves
		// prefabName empty.
		switch(GameSystem.Sys().mainStage){
		case 1:
			prefabName = "Terrain/TerrainEarth";
			GAudio.PlayBGM("BGM/dark_Engel");
			break;
		case 2:
			prefabName = "Terrain/TerrainWater";
			GAudio.PlayBGM("BGM/剣の舞");
			break;
		case 3:
			prefabName = "Terrain/TerrainFire";
			GAudio.PlayBGM("BGM/戦闘系02");
			break;
		case 4:
			prefabName = "Terrain/TerrainWind";
			GAudio.PlayBGM("BGM/speed_battle");
			break;
		case 5:
			prefabName = "Terrain/TerrainVoid";
			GAudio.PlayBGM("BGM/攻防戦");
			break;
		}
		
		// The terrain is parented under worldObj at local position (64, 0, 64) with zero rotation.
		GameObject terrainObj = Instantiate(Resources.Load(prefabName)) as GameObject;
		terrainObj.transform.SetParent(worldObj.transform);
		terrainObj.transform.localEulerAngles = Vector3.zero;
		terrainObj.transform.localPosition = new Vector3(64, 0, 64);

		//Battle Settings
		player.reset();
		// Difficulty 0 uses the stage's normal monster serials and 1 uses the hard ones; any other
		// value leaves serials null.
		StageData stageData = GameSystem.GetStageData(GameSystem.Sys().mainStage, GameSystem.Sys().subStage);
		int[] serials = null;
		switch(GameSystem.Sys().stageDifficulty){
		case 0:
			serials = stageData.normalMonsters;
			break;
		case 1:
			serials = stageData.hardMonsters;
			break;
		}
		
		monsters = new List<RoleProperty>();
		// For each serial, a RoleProperty is built, every skill in its data is registered through
		// addSpell, and a battle character is spawned on both the field and the UI.
		for(int i = 0; i < serials.Length; ++i){
			RoleProperty monster = new RoleProperty(serials[i]);
			for(int j = 0; j < monster.Data.skills.Count; ++j){
				monster.addSpell(monster.Data.skills[j].key);
			}
			
			monsters.Add(monster);
			MonoCharacter monoChara = MonoCharacter.CreateBattle(monster, worldCamera);
			battleField.addMonster(monoChara);
			battleUI.addCharacter(monoChara);
		}
		
		//Special Setting
		if(player.hasSpell("wind")){
			// The wind spell gives the player a head start of 0.5 act; a role acts once its act
			// reaches 1.0 in STATE_ACTING.
			player.setAct(0.5f);
		}
		
		aimTask.gameObject.SetActive(false);
		battleField.battleInit();
		// The cube mask is shown only while the player owns no spells.
		cubeManager.cubeMaskObj.SetActive(player.getAllSpells().Count <= 0);
		// The machine idles in ANIMATING through the intro; onBattleActStart moves it on.
		battleState = STATE_ANIMATING;
		
		//Fullscreen Animation
		isUpdateCoroutine = true;
		// The overlay starts fully opaque so the scene fades in.
		fullscreenSprite.gameObject.SetActive(true);
		fullscreenSprite.alpha = 1.0f;
		
		// Intro sequence: fade the overlay from 1 to 0 over 0.4 s, hide it, wait 1.6 s, play the
		// ready effect, then call onBattleActStart through the nested callback.
		CocosAction.RunAction(base.gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, fullscreenSprite, 1.0f, 0.0f),
			CCSetActive.Create(fullscreenSprite.gameObject, false),
			CCDelayTime.Create(1.6f),
			CCCallFunc.Create(battleUI.gameObject, "playReadyEffect", CCCallFunc.Create(base.gameObject, "onBattleActStart"))
		));
	}

	/// <summary>
	/// The first battle on this save shows tutorial 0 and sets its flag; that tutorial's callback
	/// sets STATE_ACTING. Later battles enter ACTING at once.
	/// </summary>
	void onBattleActStart(){
		if(!GameSystem.CurrentData.tutorialFlags[0]){
			GameSystem.CurrentData.tutorialFlags[0] = true;
			battleUI.playTutorial(0,  CCCallFunc.Create(base.gameObject, "setState", STATE_ACTING));
		}
		else{
			battleState = STATE_ACTING;
		}
	}

	/// <summary>
	/// Freezes the state machine in ANIMATING, fades the BGM over 0.4 s, and fades the overlay in
	/// over the same time before onExitBattleEnd loads the Menu scene.
	/// </summary>
	public void exitBattle(){
		battleState = STATE_ANIMATING;
		GAudio.StopBGM(0.4f);
		fullscreenSprite.gameObject.SetActive(true);
		fullscreenSprite.alpha = 0.0f;
		
		CocosAction.RunAction(base.gameObject, CCSequence.Create(
			CCNGUIAlphaTo.Create(0.4f, fullscreenSprite, 0.0f, 1.0f),
			CCCallFunc.Create(base.gameObject, "onExitBattleEnd")
		));
	}

	void onExitBattleEnd(){
		GameSystem.LoadScene("Menu");
	}

	/// <summary>
	/// Target of the "setState" CCCallFunc callbacks. Each callback carries the state value
	/// captured when it was created, which ends an animation wait.
	/// </summary>
	void setState(int state){
		battleState = state;
	}
	
	/// <summary>
	/// A pass that never yields finishes inside StartCoroutine and sets the flag again at once.
	/// States such as ACTING and PLAYER_TURN are therefore polled once per frame, while states that
	/// wait on animations hold the flag until they finish.
	/// </summary>
	void Update()
	{
		//1度まで再帰させる
		if(isUpdateCoroutine){
			isUpdateCoroutine = false;
			StartCoroutine(updateBattle());
		}
	}

	//
	//Methods
	//
	IEnumerator updateBattle()
	{
		// Each pass handles the current state once and normally ends by assigning the next one.
		// isUpdateCoroutine is set only after the pass, including every nested coroutine it
		// awaits, has finished.
		switch(battleState){
		//行動順の判定
		case STATE_ACTING:
			// Every role's act advances on every pass, dead monsters included; only living
			// monsters are considered for the turn.
			player.updateAct();
			for(int i = 0; i < monsters.Count; ++i){
				monsters[i].updateAct();
			}

			actingRole = null;
			// The player is checked first and so wins ties. Among monsters, the first ready one in
			// roster order acts.
			if(player.getAct() >= 1.0f){
				actingRole = player;
			}
			else{
				for(int i = 0; i < monsters.Count; ++i){
					if(monsters[i].CurrentHP >= 1.0f && monsters[i].getAct() >= 1.0f){
						actingRole = monsters[i];
						break;
					}
				}
			}

			// If nobody is ready, the state stays ACTING and act advances again next frame.
			if(actingRole != null){
				GAudio.PlaySFX("SFX/cursor3");
				battleState = STATE_TURN_START;
			}
			break;

		//ターン開始（状態異常の効果発動等）
		case STATE_TURN_START:
			// The camera turns to the acting monster, with a 0.8 s pause before its turn effects.
			if(actingRole != player){
				battleField.faceToMonster(actingRole.character);
				yield return new WaitForSeconds(0.8f);
			}
			
			//重複行動回復
			actingRole.resetAct();
			
			//永遠
			if(actingRole.hasBuff("eternal")){
				// Eternal heals value_02 times MaxHP at every turn start and ends as soon as HP is
				// full (HPRange >= 1).
				actingRole.character.ChangeAction("Cast", 1);
				yield return StartCoroutine(onRoleHealed(actingRole, actingRole.getBuff("eternal").value_02 * actingRole.MaxHP));
				if(actingRole.HPRange >= 1.0f){
					yield return StartCoroutine(roleRemoveBuff(actingRole, "eternal"));
				}
			}
			
			//奇襲
			if(actingRole != player && player.hasBuff("sneak")){
				// Sneak lets the player take over a monster's turn as it begins. The stolen act is
				// resolved as the player's turn from this point.
				yield return StartCoroutine(roleCastBuff(player, "sneak"));
				
				// With the sneak talent the monster loses its turn (act reset). Without it, the
				// monster's act is set to 1.0, so it acts again right after the player.
				if(player.hasTalent("sneak")){
					actingRole.resetAct();
				}
				else{
					actingRole.setAct(1.0f);
				}
				player.resetAct();
				actingRole = player;
				
				if(player.hasTalent("sneak")){
					// The talent adds value_02 act on top of the player's reset act, bringing the
					// player's next turn closer.
					actingRole.setAct(actingRole.getAct() + actingRole.getBuff("sneak").value_02);
				}
				
				BuffProperty buff;
				// sneak_buff lasts 2 turns, and each sneak adds its value_01 to it, so repeated
				// sneaks stack.
				if(player.hasBuff("sneak_buff")){
					buff = player.getBuff("sneak_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "sneak_buff";
					yield return StartCoroutine(roleAddBuff(player, buff, "sneak", false));
				}
				buff.turns = 2;
				buff.value_01 += player.getBuff("sneak").value_01;
				
				// actingRole is the player at this point, so this consumes the player's sneak
				// buff.
				yield return StartCoroutine(roleRemoveBuff(actingRole, "sneak"));
				battleField.faceToCenter();
				yield return new WaitForSeconds(0.5f);
			}

			//加速
			if(actingRole != player && player.hasBuff("haste") && player.hasTalent("haste")){
				// With the haste talent, the player gains value_02 act each time a monster's turn
				// starts while haste is active.
				yield return StartCoroutine(roleCastBuff(player, "haste"));
				player.setAct(player.getAct() + player.getBuff("haste").value_02);
			}

			//療癒の光
			if(actingRole.hasBuff("cure")){
				// Cure heals value_02 times the role's Defence at every turn start.
				yield return StartCoroutine(roleCastBuff(actingRole, "cure"));
				yield return StartCoroutine(onRoleHealed(actingRole, actingRole.getBuff("cure").value_02 * actingRole.Defence));
			}
			
			//ヒールバフ
			if(actingRole.hasBuff("heal_buff")){
				// heal_buff is created by the heal talent in DAMAGE_START and heals value_01 times
				// MaxHP per turn.
				yield return StartCoroutine(roleCastBuff(actingRole, "heal_buff"));
				yield return StartCoroutine(onRoleHealed(actingRole, actingRole.getBuff("heal_buff").value_01 * actingRole.MaxHP));
			}

			//延焼
			if(actingRole.hasBuff("burning_buff")){
				// The tick uses the value from before doubling. With the flag set, each tick
				// doubles the next: 10, then 20, then 40. The damage enters at stage 02 with no
				// attacker, so the defence formula is skipped.
				BuffProperty buff = actingRole.getBuff("burning_buff");
				float burning = buff.value_01;
				if(buff.flag){
					buff.value_01 *= 2.0f;
				}
				yield return StartCoroutine(onRoleDamaged02(null, actingRole, burning, 0));
			}

			// Every buff on the acting role loses one turn. hasBuff is checked again because
			// earlier removals in this loop can drop keys. Expired keys in the first group are
			// removed; keys not listed stay even at zero turns.
			foreach(string key in actingRole.getBuffKeys()){
				if(actingRole.hasBuff(key)){
					BuffProperty buff = actingRole.getBuff(key);
					--buff.turns;

					if(buff.turns <= 0){
						switch(buff.key){
						case "armor":
						case "fortress":
						case "assault":
						case "counter":
						case "cure":
						case "slow_buff":
						case "regeneration":
						case "buffer":
						case "burning_buff":
						case "berserk":
						case "sneak":
						case "growing":
						case "tough":
						case "haste":
						case "resurrection":
						case "earth":
						case "water":
						case "fire":
						case "wind":
						case "criticle_buff":
						case "heal_buff":
						case "struggle_buff":
						case "powDef":
						case "anger":
						case "strong":
						case "recovery":
						case "bomb":
						case "corrosion_buff":
						case "revange":
						case "hamstring":
						case "protect":
							yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							break;
							
						// Without the prepare talent, prepare_buff ends here. With the talent it
						// survives until TACTICS_END, so it still applies during this action.
						case "prepare_buff":
							if(!actingRole.hasTalent("prepare")){
								yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							}
							break;

						// With the talent, an expiring immolation returns value_01 times value_03,
						// the HP recorded at cast. For example, 0.25 of 200 restores 50.
						case "immolation":
							if(actingRole.hasTalent("immolation")){
								yield return StartCoroutine(roleCastBuff(actingRole, "immolation"));
								yield return StartCoroutine(onRoleHealed(actingRole, buff.value_01 * buff.value_03));
							}
							yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							break;

						// With the increase talent, the buff ends at turn start; without it,
						// TACTICS_END removes it instead.
						case "increase":
							if(actingRole.hasTalent("increase")){
								yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							}
							break;

						// A break_buff made with the break talent has its flag set and never
						// expires here.
						case "break_buff":
							if(!buff.flag){
								yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							}
							break;
							
						// When absorb expires, the damage share stored in value_03 (collected in
						// onRoleDamaged03) becomes an absorb_buff shield, which stacks if one
						// already exists.
						case "absorb":
							if(actingRole.getBuff("absorb").value_03 > 0.0f){
								battleUI.monsterSkillCast(actingRole.character, "absorb", true, null);
								yield return StartCoroutine(roleCastAction(actingRole, true));
								BuffProperty absorbBuff;
								if(actingRole.hasBuff("absorb_buff")){
									absorbBuff = actingRole.getBuff("absorb_buff");
								}
								else{
									absorbBuff = new BuffProperty();
									absorbBuff.key = "absorb_buff";
									yield return StartCoroutine(roleAddBuff(actingRole, absorbBuff, "absorb", true));
								}
								absorbBuff.value_01 += actingRole.getBuff("absorb").value_03;
							}
							yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							break;
						}
					}
				}
			}

			//死亡処理（継続ダメージ系）
			if(actingRole.CurrentHP < 1.0f){
				// A role killed by damage-over-time at turn start skips its action and goes to
				// death handling.
				battleState = STATE_TACTICS_END;
			}
			else{
				battleState = STATE_THINKING;
			}
			break;

		case STATE_THINKING:
			// Cleared so that only the branch below decides this turn's tactic.
			roleTactics = null;
			if(actingRole == player){
				// Echo first replays a label effect for each stored spell and waits for each one.
				// The spells themselves are appended to the tactic in TACTICS_START.
				if(actingRole.hasBuff("echo")){
					yield return StartCoroutine(roleCastBuff(actingRole, "echo"));
					BuffProperty buff = actingRole.getBuff("echo");
					for(int i = 0; i < buff.strValues.Length; ++i){
						// The callback captures THINKING before the state becomes ANIMATING, so
						// each wait loop ends when its label effect finishes.
						battleUI.addSpellLabelEffect(buff.strValues[i], CCCallFunc.Create(base.gameObject, "setState", battleState));
						battleState = STATE_ANIMATING;
						while(battleState == STATE_ANIMATING){ yield return null; }
					}
					
					battleUI.buffRemove("echo", CCCallFunc.Create(base.gameObject, "setState", battleState));
					battleState = STATE_ANIMATING;
					while(battleState == STATE_ANIMATING){ yield return null; }
				}
				
				// The cube UI opens with onPlayerMakeTactics as its submit callback, and the
				// machine polls PLAYER_TURN until a tactic arrives.
				battleState = STATE_PLAYER_TURN;
				battleField.playerTurnStart();
				cubeManager.open(onPlayerMakeTactics);
				yield return new WaitForSeconds(0.5f);

				// Tutorial 1 is shown once, on the first turn the player has no spells.
				if(player.getAllSpells().Count <= 0 && !GameSystem.CurrentData.tutorialFlags[1]){
					GameSystem.CurrentData.tutorialFlags[1] = true;
					battleUI.playTutorial(1);
				}
			}
			else{
				// Monster AI. A copy of the skill list is filtered in place; RemoveAt followed by
				// --i keeps the index on the next unchecked skill.
				List<RoleData.Skill> allSkills = new List<RoleData.Skill>(actingRole.Data.skills);
				for(int i = 0; i < allSkills.Count; ++i){
					bool isExclude = false;
					switch(allSkills[i].key){
					case "eternal":
					case "shackles":
					case "invincible":
						isExclude = true;
						break;
					}
					
					// A skill is dropped if it is on cooldown, if it has priority 0 or less, or if
					// it is eternal, shackles or invincible and that buff is already active on the
					// monster.
					if(actingRole.isSkillCDing(allSkills[i].key) || (isExclude && actingRole.hasBuff(allSkills[i].key) || allSkills[i].priority <= 0)){
						allSkills.RemoveAt(i);
						--i;
						continue;
					}
					
					RoleProperty[] targets = null;
					// conditionTarget chooses whose HP fraction is tested. "another" means every
					// other monster, dead ones included. Any other value leaves targets null.
					switch(allSkills[i].conditionTarget){
					case "self":
						targets = new RoleProperty[]{ actingRole };
						break;

					case "another":
						List<RoleProperty> targetList = new List<RoleProperty>();
						for(int j = 0; j < monsters.Count; ++j){
							if(monsters[j] != actingRole){
								targetList.Add(monsters[j]);
							}
						}
						targets = targetList.ToArray();
						break;

					case "player":
						targets = new RoleProperty[]{ player };
						break;
					}
				
					bool isUsable = false;
					// A skill stays in the list if at least one target's HPRange lies within the
					// inclusive range from conditionHPGrater to conditionHPLess.
					for(int j = 0; j < targets.Length; ++j){
						if(targets[j].HPRange >= allSkills[i].conditionHPGrater && targets[j].HPRange <= allSkills[i].conditionHPLess){
							isUsable = true;
							break;
						}
					}
					
					if(!isUsable){
						allSkills.RemoveAt(i);
						--i;
					}
				}
				
				//魔物の行動決定
				int maxPriority = 0;
				// Only top-priority skills are kept. For example, priorities 2, 5 and 5 give
				// maxPriority 5 and a random pick between the two 5s.
				for(int i = 0; i < allSkills.Count; ++i){
					maxPriority = Mathf.Max(maxPriority, allSkills[i].priority);
				}
				List<RoleData.Skill> maxPrioritySkills = new List<RoleData.Skill>();
				for(int i = 0; i < allSkills.Count; ++i){
					if(allSkills[i].priority == maxPriority){
						maxPrioritySkills.Add(allSkills[i]);
					}
				}

				RoleData.Skill usingSkill = maxPrioritySkills[UnityEngine.Random.Range(0, maxPrioritySkills.Count)];
				// The cooldown starts when the skill is chosen; TACTICS_END ticks cooldowns
				// through eraseSkillsOneCD.
				if(usingSkill.cooldown > 0){
					actingRole.setSkillCD(usingSkill.key, usingSkill.cooldown);
				}

				// Monster tactics target the player with exactly one spell, which DAMAGE_START
				// reads as spells[0].
				roleTactics = new Tactics();
				roleTactics.attack = actingRole;
				roleTactics.target = player;
				roleTactics.spells = new string[]{usingSkill.key};
				battleState = STATE_TACTICS_START;
			}
			break;

		case STATE_PLAYER_TURN:
			
			// Taps are ignored while a cube window or a tutorial is open.
			if(!cubeManager.isAnyWindowOpening() && !battleUI.isPlayingTutorial()){
				//攻撃対象の決定
				if(aimSelectChara == null){
					// A fresh target is picked once per player turn: a random living monster with
					// invincible if any exist, otherwise any living monster.
					aimSelectPlay = false;
					List<RoleProperty> selectables = new List<RoleProperty>();
					for(int i = 0; i < monsters.Count; ++i){
						if(monsters[i].CurrentHP >= 1.0f && monsters[i].hasBuff("invincible")){
							selectables.Add(monsters[i]);
						}
					}
					
					if(selectables.Count <= 0){
						for(int j = 0; j < monsters.Count; ++j){
							if(monsters[j].CurrentHP >= 1.0f){
								selectables.Add(monsters[j]);
							}
						}
					}
					
					aimSelectChara = selectables[UnityEngine.Random.Range(0, selectables.Count)].character;

					//攻撃対象が決まった際
					if(player.getAllSpells().Count > 0){
						// Tutorials 2, 3 and 4 are shown on successive player turns, at most one
						// per turn, and only once the player has spells.
						if(!GameSystem.CurrentData.tutorialFlags[2]){
							GameSystem.CurrentData.tutorialFlags[2] = true;
							battleUI.playTutorial(2);
						}
						else if(!GameSystem.CurrentData.tutorialFlags[3]){
							GameSystem.CurrentData.tutorialFlags[3] = true;
							battleUI.playTutorial(3);
						}
						else if(!GameSystem.CurrentData.tutorialFlags[4]){
							GameSystem.CurrentData.tutorialFlags[4] = true;
							// The tutorial marker is placed over the target with the same
							// world-to-UI projection the aim marker uses below.
							GTouch touch = aimSelectChara.charaTouch;
							Vector3 position = aimSelectChara.transform.position + new Vector3(0, 0.5f, 0);
							if(touch != null && touch.touchCollider != null){ position = touch.touchCollider.bounds.center; }
							position = worldCamera.WorldToScreenPoint(position);
							battleUI.tutorialMonsterRangeObj.transform.position = uiCamera.ScreenToWorldPoint(position);
							position = battleUI.tutorialMonsterRangeObj.transform.localPosition;
							position.z = 0;
							battleUI.tutorialMonsterRangeObj.transform.localPosition = position;
							battleUI.playTutorial(4);
						}
					}
				}
				
				//攻撃対象を選択（カーソル移動）
				bool isSelectLimit = false;
				// While a living monster holds invincible, only invincible monsters can be chosen
				// by tapping.
				for(int i = 0; i < monsters.Count; ++i){
					if(monsters[i].CurrentHP >= 1.0f && monsters[i].hasBuff("invincible")){
						isSelectLimit = true;
						break;
					}
				}
				for(int i = 0; i < monsters.Count; ++i){
					GTouch touch = monsters[i].character.charaTouch;
					if(touch != null && monsters[i].CurrentHP >= 1.0f){
						// A press on an allowed living monster makes it the target, and a new
						// target clears aimSelectPlay.
						if(touch.getState() == GTouch.TOUCH_PRESS){
							if(!isSelectLimit || monsters[i].hasBuff("invincible")){
								if(aimSelectChara != monsters[i].character){
									aimSelectPlay = false;
								}
								aimSelectChara = monsters[i].character;
								break;
							}
						}
						// Holding any living monster for 0.5 s opens its info panel, whether or
						// not it can be targeted.
						if(touch.getTimeSincePressed() >= 0.5f){
							GAudio.PlaySFX("SFX/decision9");
							cubeManager.openMonsterInfo(monsters[i]);
							break;
						}
					}
				}
			}
			
			//攻撃対象マークの表示
			if(aimSelectChara != null){
				// Marker position: the collider centre, or 0.5 above the character, is projected
				// to the screen by the world camera and back into UI space by the UI camera. Local
				// z is then zeroed so the marker lies on the UI plane.
				GTouch touch = aimSelectChara.charaTouch;
				Vector3 position = aimSelectChara.transform.position + new Vector3(0, 0.5f, 0);
				if(touch != null && touch.touchCollider != null){ position = touch.touchCollider.bounds.center; }
				position = worldCamera.WorldToScreenPoint(position);
				aimTask.transform.position = uiCamera.ScreenToWorldPoint(position);
				position = aimTask.transform.localPosition;
				position.z = 0;
				aimTask.transform.localPosition = position;
				
				// The cursor sound and the "Aim" animation play once per new target.
				if(!aimSelectPlay){
					GAudio.PlaySFX("SFX/cursor7");
					aimSelectPlay = true;
					aimTask.StopAll();
					aimTask.GetComponent<UIWidget>().alpha = 1.0f;
					aimTask.Run("Aim");
				}
			}

			//開発用：戦闘を勝利して終了する
			if(Application.isEditor){
				// A right click ends the player turn and hides the aim marker and cube UI before
				// going straight to TACTICS_END.
				if(Input.GetMouseButtonDown(1)){
					devTestClear = true;
					battleField.playerTurnEnd();
					aimTask.gameObject.SetActive(false);
					cubeManager.gameObject.SetActive(false);
					battleState = STATE_TACTICS_END;
				}
			}
			break;

		//戦技の生成（戦技の演出より前）
		case STATE_TACTICS_START:
			// atk and hit are declared here and reused by the DAMAGE_START and DAMAGE_END cases.
			RoleProperty atk = roleTactics.attack;
			RoleProperty hit = roleTactics.target;

			// On a player attack the camera turns to the target. On a monster attack the skill
			// banner shows. A self-target does neither.
			if(atk == player && atk != hit){
				battleField.faceToMonster(hit.character);
				yield return new WaitForSeconds(0.8f);
			}
			else if(atk != player && atk != hit){
				battleUI.monsterSkillCast(atk.character, roleTactics.spells[0], false, null);
			}

			//木霊
			if(atk.hasBuff("echo")){
				// Stored echo spells are appended after this tactic's own. For example, [fire]
				// plus stored [armor, slow] gives [fire, armor, slow]; the echo buff is consumed.
				BuffProperty buff = atk.getBuff("echo");
				string[] newSpells = new string[roleTactics.spells.Length + buff.strValues.Length];
				for(int i = 0; i < roleTactics.spells.Length; ++i){
					newSpells[i] = roleTactics.spells[i];
				}
				for(int i = 0; i < buff.strValues.Length; ++i){
					newSpells[roleTactics.spells.Length + i] = buff.strValues[i];
				}

				yield return StartCoroutine(roleRemoveBuff(atk, "echo"));
				roleTactics.spells = newSpells;
			}

			for(int i = 0; i < roleTactics.spells.Length; ++i){
				BuffProperty buff = null;
				// Spells in the first group become self buffs whose turns come from the
				// BuffProperty constructor. Those in the second group get 0 turns and act as
				// one-action modifiers, which TACTICS_END removes at the end of this same turn.
				switch(roleTactics.spells[i]){
				case "armor":
				case "fortress":
				case "aegis":
				case "assault":
				case "growing":
				case "tough":
				case "heal":
				case "berserk":
				case "immolation":
				case "earth":
				case "water":
				case "fire":
				case "wind":
					buff = new BuffProperty(atk, roleTactics.spells[i]);
					break;

				case "slow":
				case "penetrate":
				case "freeze":
				case "break":
				case "prepare":
				case "criticle":
				case "extend":
				case "struggle":
				case "burning":
				case "kill":
				case "increase":
					buff = new BuffProperty(atk, roleTactics.spells[i]);
					buff.turns = 0;
					break;
				}
				
				if(buff != null){
					yield return StartCoroutine(roleAddBuff(atk, buff, string.Empty, true));
				}

				//変身
				if(roleTactics.spells[i] == "transform"){
					// Transform cycles value_01 through 0 to 3: the first cast adds the buff at 0,
					// and each later cast steps it, so 3 wraps to 0.
					battleUI.spellFadeOut("transform", CCCallFunc.Create(base.gameObject, "setState", battleState));
					battleState = STATE_ANIMATING;
					while(battleState == STATE_ANIMATING){ yield return null; }

					if(atk.hasBuff("transform")){
						buff = atk.getBuff("transform");
						buff.value_01 = ((int)buff.value_01 + 1) % 4;
					}
					else{
						buff = new BuffProperty(atk, "transform");
						yield return StartCoroutine(roleAddBuff(atk, buff, string.Empty, true));
						buff.value_01 = 0;
					}
				}
				
				//技巧
				if(atk.hasTalent("earth") && GameSystem.GetSpellData(roleTactics.spells[i]).earthCost >= atk.getTalent("earth").value_03 && !atk.hasBuff("earth_buff")){
					// Element talents: a spell whose cost in that element reaches the talent's
					// value_03 threshold grants that element's buff once. It is not added again
					// while present, and TACTICS_END removes it when its turns are 0 or less.
					buff = new BuffProperty();
					buff.key = "earth_buff";
					yield return StartCoroutine(roleAddBuff(atk, buff, "earth", true));
				}
				if(atk.hasTalent("water") && GameSystem.GetSpellData(roleTactics.spells[i]).waterCost >= atk.getTalent("water").value_03 && !atk.hasBuff("water_buff")){
					buff = new BuffProperty();
					buff.key = "water_buff";
					yield return StartCoroutine(roleAddBuff(atk, buff, "water", true));
				}
				if(atk.hasTalent("fire") && GameSystem.GetSpellData(roleTactics.spells[i]).fireCost >= atk.getTalent("fire").value_03 && !atk.hasBuff("fire_buff")){
					buff = new BuffProperty();
					buff.key = "fire_buff";
					yield return StartCoroutine(roleAddBuff(atk, buff, "fire", true));
				}
				if(atk.hasTalent("wind") && GameSystem.GetSpellData(roleTactics.spells[i]).windCost >= atk.getTalent("wind").value_03 && !atk.hasBuff("wind_buff")){
					buff = new BuffProperty();
					buff.key = "wind_buff";
					yield return StartCoroutine(roleAddBuff(atk, buff, "wind", true));
				}
			}
			// Buffs are all in place before damage is computed, so this action's modifiers apply
			// to its own hits.
			battleState = STATE_DAMAGE_START;
			break;

		//戦技実行
		case STATE_DAMAGE_START:
			// atk and hit are re-read from the stored tactic because this is a new pass of the
			// coroutine.
			atk = roleTactics.attack;
			hit = roleTactics.target;

			//不屈の魂
			if(atk.hasBuff("tough") && atk.hasTalent("tough") && atk.HPRange <= atk.getBuff("tough").value_02){
				// Tough with its talent heals value_03 times MaxHP when the HP fraction is at or
				// below value_02.
				yield return StartCoroutine(roleCastBuff(atk, "tough"));
				yield return StartCoroutine(onRoleHealed(atk, atk.getBuff("tough").value_03 * atk.MaxHP));
			}

			//自己回復
			if(atk.hasBuff("heal")){
				// Heal is a one-shot: it heals value_01 times MaxHP and then removes itself. With
				// the talent, it also leaves a heal_buff that lasts value_03 turns and heals
				// value_02 times MaxHP at each turn start.
				yield return StartCoroutine(roleCastBuff(atk, "heal"));
				yield return StartCoroutine(onRoleHealed(atk, atk.getBuff("heal").value_01 * atk.MaxHP));
				if(atk.hasTalent("heal")){
					BuffProperty buff;
					if(atk.hasBuff("heal_buff")){
						buff = atk.getBuff("heal_buff");
					}
					else{
						buff = new BuffProperty();
						buff.key = "heal_buff";
						yield return StartCoroutine(roleAddBuff(atk, buff, "heal", true));
					}
					buff.turns = (int)atk.getBuff("heal").value_03;
					buff.value_01 = atk.getBuff("heal").value_02;
				}
				yield return StartCoroutine(roleRemoveBuff(atk, "heal"));
			}

			//犠牲
			if(atk.hasBuff("immolation")){
				// Immolation records current HP in value_03 and costs value_01 of it. For example,
				// HP 200 at 0.25 loses 50, and the talent returns 50 when the buff expires.
				yield return StartCoroutine(roleCastBuff(atk, "immolation"));
				atk.getBuff("immolation").value_03 = atk.CurrentHP;
				float immolation = atk.getBuff("immolation").value_01 * atk.getBuff("immolation").value_03;
				atk.CurrentHP -= immolation;
			}

			//敵のみ
			float damage = atk.Attack;
			// Base damage is Attack. Monster skills are keyed on spells[0]. Most set damage to 0
			// because they only apply effects or deal their damage themselves; powDef, vampire,
			// tear, corrosion and unlisted keys keep the base attack.
			if(atk != player){
				SpellData spellData = GameSystem.GetSpellData(roleTactics.spells[0]);
				switch(roleTactics.spells[0]){
				case "powDef":
					BuffProperty attackBuff = new BuffProperty(roleTactics.spells[0]);
					attackBuff.turns = (int)spellData.value_02;
					yield return StartCoroutine(roleAddBuff(atk, attackBuff, string.Empty, true));
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "absorb":
					BuffProperty absorbBuff = new BuffProperty(roleTactics.spells[0]);
					absorbBuff.turns = (int)spellData.value_02;
					yield return StartCoroutine(roleAddBuff(atk, absorbBuff, string.Empty, true));
					damage = 0.0f;
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "anger":
					BuffProperty angerBuff = new BuffProperty(roleTactics.spells[0]);
					angerBuff.turns = (int)spellData.value_03;
					yield return StartCoroutine(roleAddBuff(atk, angerBuff, string.Empty, true));
					damage = 0.0f;
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "invincible":
					BuffProperty protectBuff = new BuffProperty(roleTactics.spells[0]);
					yield return StartCoroutine(roleAddBuff(atk, protectBuff, string.Empty, true));
					damage = 0.0f;
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "strong":
					BuffProperty strongBuff = new BuffProperty(roleTactics.spells[0]);
					strongBuff.turns = (int)spellData.value_02;
					// Strong stores value_01 times the caster's current HP in value_03.
					strongBuff.value_03 = spellData.value_01 * atk.CurrentHP;
					yield return StartCoroutine(roleAddBuff(atk, strongBuff, string.Empty, true));
					damage = 0.0f;
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "vampire":
					BuffProperty vampBuff = new BuffProperty(roleTactics.spells[0]);
					vampBuff.turns = 0;
					yield return StartCoroutine(roleAddBuff(atk, vampBuff, string.Empty, true));
					break;
					
				case "revival":
					yield return new WaitForSeconds(1.0f);
					battleField.faceToCenter();
					yield return new WaitForSeconds(0.5f);
					atk.character.ChangeAction("Cast", 1);
					// Revival heals one random dead monster other than the caster by value_01
					// times its MaxHP. onRoleHealed plays the revive effect because that monster's
					// HP is below 1, and the monster is shown again.
					List<RoleProperty> revivables = new List<RoleProperty>();
					for(int j = 0; j < monsters.Count; ++j){
						if(monsters[j] != atk && monsters[j].CurrentHP < 1.0f){
							revivables.Add(monsters[j]);
						}
					}
					if(revivables.Count > 0){
						RoleProperty target = revivables[UnityEngine.Random.Range(0, revivables.Count)];
						yield return StartCoroutine(onRoleHealed(target, spellData.value_01 * target.MaxHP));
						battleUI.hideCharacter(target.character, false);
						target.character.ChangeAction("Revive", 1);
					}
					damage = 0.0f;
					break;
					
				case "suicide":
					yield return StartCoroutine(roleCastAction(atk, true));
					// Suicide deals value_01 times the caster's current HP and sets the caster's
					// HP to 0. It enters at stage 02, so defence is not applied, and the caster
					// dies in TACTICS_END.
					damage = spellData.value_01 * atk.CurrentHP;
					atk.CurrentHP = 0;
					yield return StartCoroutine(onRoleDamaged02(atk, hit, damage, 0));
					damage = 0.0f;
					break;
					
				case "eternal":
					BuffProperty eternalBuff = new BuffProperty(roleTactics.spells[0]);
					yield return StartCoroutine(roleAddBuff(atk, eternalBuff, string.Empty, true));
					damage = 0.0f;
					atk.character.ChangeAction("Cast", 1);
					yield return StartCoroutine(onRoleHealed(atk, eternalBuff.value_01 * atk.MaxHP));
					if(atk.HPRange >= 1.0f){
						yield return StartCoroutine(roleRemoveBuff(atk, "eternal"));
					}
					break;
					
				case "recovery":
					BuffProperty recoveryBuff = new BuffProperty(roleTactics.spells[0]);
					recoveryBuff.turns = (int)spellData.value_03;
					yield return StartCoroutine(roleAddBuff(atk, recoveryBuff, string.Empty, true));
					damage = 0.0f;
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "moribund":
					// Moribund also enters at stage 02 and skips the defence formula.
					yield return StartCoroutine(onRoleDamaged02(atk, hit, spellData.value_01 * atk.Attack, 0));
					damage = 0.0f;
					break;
					
				case "tear":
					BuffProperty tearBuff = new BuffProperty(roleTactics.spells[0]);
					tearBuff.turns = 0;
					yield return StartCoroutine(roleAddBuff(atk, tearBuff, string.Empty, true));
					break;
					
				case "bomb":
					yield return StartCoroutine(roleCastAction(atk, false));
					BuffProperty bombBuff = new BuffProperty(roleTactics.spells[0]);
					bombBuff.turns = (int)spellData.value_02;
					bombBuff.value_03 = spellData.value_01 * atk.Attack;
					yield return StartCoroutine(roleAddBuff(hit, bombBuff, "bomb", false));
					damage = 0.0f;
					break;
					
				case "corrosion":
					BuffProperty corBuff = new BuffProperty(roleTactics.spells[0]);
					corBuff.turns = 0;
					yield return StartCoroutine(roleAddBuff(atk, corBuff, string.Empty, true));
					break;
					
				case "revange":
					BuffProperty revangeBuff = new BuffProperty(roleTactics.spells[0]);
					revangeBuff.turns = (int)spellData.value_02;
					yield return StartCoroutine(roleAddBuff(atk, revangeBuff, string.Empty, true));
					damage = 0.0f;
					yield return StartCoroutine(roleCastAction(atk, true));
					break;
					
				case "multiple":
					BuffProperty multipleBuff;
					// Hit count: on the first cast, value_01 is 1 while roleAddBuff runs, then set
					// to 0 and incremented, giving 1 hit. Each later cast adds one more, so the
					// second cast hits twice.
					if(atk.hasBuff("multiple")){
						multipleBuff = atk.getBuff("multiple");
					}
					else {
						multipleBuff = new BuffProperty();
						multipleBuff.key = "multiple";
						multipleBuff.value_01 = 1.0f;
						yield return StartCoroutine(roleAddBuff(atk, multipleBuff, string.Empty, true));
						multipleBuff.value_01 = 0.0f;
						multipleBuff.value_02 = spellData.value_02;
					}
					multipleBuff.value_01 += 1.0f;
					for(int j = 0; j < multipleBuff.value_01; ++j){
						yield return StartCoroutine(onRoleDamaged01(atk, hit, spellData.value_01 * atk.Attack, 0));
					}
					damage = 0.0f;
					break;
					
				case "combo":
					// Combo: after the first hit, another living monster strikes with value_02
					// times its own Attack, and that monster counts as the attacker.
					yield return StartCoroutine(onRoleDamaged01(atk, hit, spellData.value_01 * atk.Attack, 0));
					List<RoleProperty> comboChoices = new List<RoleProperty>();
					for(int j = 0; j < monsters.Count; ++j){
						if(monsters[j] != atk && monsters[j].CurrentHP >= 1.0f){
							comboChoices.Add(monsters[j]);
						}
					}
					if(comboChoices.Count > 0){
						RoleProperty target = comboChoices[UnityEngine.Random.Range(0, comboChoices.Count)];
						battleField.faceToMonster(target.character);
						yield return new WaitForSeconds(0.8f);
						yield return StartCoroutine(onRoleDamaged01(target, hit, spellData.value_02 * target.Attack, 0));
					}
					damage = 0.0f;
					break;
					
				case "support":
					// Support gives another living monster value_01 act. The caster's support buff
					// accumulates value_01 times the ACT_TIME setting.
					List<RoleProperty> supportTargets = new List<RoleProperty>();
					for(int j = 0; j < monsters.Count; ++j){
						if(monsters[j] != atk && monsters[j].CurrentHP >= 1.0f){
							supportTargets.Add(monsters[j]);
						}
					}
					if(supportTargets.Count > 0){
						RoleProperty target = supportTargets[UnityEngine.Random.Range(0, supportTargets.Count)];
						yield return new WaitForSeconds(0.5f);
						battleField.faceToCenter();
						yield return new WaitForSeconds(0.5f);
						atk.character.ChangeAction("Cast", 1);
						BuffProperty supportBuff;
						if(atk.hasBuff("support")){
							supportBuff = atk.getBuff("support");
						}
						else{
							supportBuff = new BuffProperty();
							supportBuff.key = "support";
							yield return StartCoroutine(roleAddBuff(atk, supportBuff, string.Empty, true));
						}
						supportBuff.value_01 += spellData.value_01 * GameSystem.GetSetting("ACT_TIME");
						battleField.playEffect(MonoBattleField.EFFECT_POWER, target.character.getEffectWorld(), CCCallFunc.Create(base.gameObject, "setState", battleState));
						battleState = STATE_ANIMATING;
						while(battleState == STATE_ANIMATING){ yield return null; }
						target.setAct(target.getAct() + spellData.value_01);
					}
					damage = 0.0f;
					break;
					
				case "indomitable":
					// The target is any living monster, the caster included. value_01 (act gained
					// per hit) and value_02 (charges) are read by onRoleDamaged04.
					List<RoleProperty> indomitableTargets = new List<RoleProperty>();
					for(int j = 0; j < monsters.Count; ++j){
						if(monsters[j].CurrentHP >= 1.0f){
							indomitableTargets.Add(monsters[j]);
						}
					}
					if(indomitableTargets.Count > 0){
						RoleProperty target = indomitableTargets[UnityEngine.Random.Range(0, indomitableTargets.Count)];
						if(target != atk){
							yield return new WaitForSeconds(0.5f);
							battleField.faceToCenter();
							yield return new WaitForSeconds(0.5f);
						}
						atk.character.ChangeAction("Cast", 1);
						BuffProperty buff;
						if(target.hasBuff("indomitable")){
							buff = target.getBuff("indomitable");
						}
						else{
							buff = new BuffProperty();
							buff.key = "indomitable";
							yield return StartCoroutine(roleAddBuff(target, buff, "indomitable", true));
						}
						buff.value_01 = spellData.value_01;
						buff.value_02 = spellData.value_02;
						battleField.playEffect(MonoBattleField.EFFECT_POWER, target.character.getEffectWorld(), CCCallFunc.Create(base.gameObject, "setState", battleState));
						battleState = STATE_ANIMATING;
						while(battleState == STATE_ANIMATING){ yield return null; }
					}
					damage = 0.0f;
					break;
					
				case "shackles":
					// The monster's shackles buff is set to value_01 times its Speed, and the
					// player's buff adds the same amount each cast. When a shackled monster dies,
					// onRoleDamaged04 subtracts that monster's share. For example, shares of 6 and
					// 4 give 10, and the first death leaves 4.
					BuffProperty atkShacklesBuff;
					if(atk.hasBuff("shackles")){
						atkShacklesBuff = atk.getBuff("shackles");
					}
					else{
						atkShacklesBuff = new BuffProperty();
						atkShacklesBuff.key = "shackles";
						atkShacklesBuff.caster = atk;
						yield return StartCoroutine(roleAddBuff(atk, atkShacklesBuff, "shackles", true));
					}
					atkShacklesBuff.value_01 = spellData.value_01 * atk.Speed;
					yield return StartCoroutine(roleCastAction(atk, false));

					BuffProperty hitShacklesBuff;
					if(hit.hasBuff("shackles")){
						hitShacklesBuff = hit.getBuff("shackles");
					}
					else{
						hitShacklesBuff = new BuffProperty();
						hitShacklesBuff.key = "shackles";
						hitShacklesBuff.caster = atk;
						yield return StartCoroutine(roleAddBuff(hit, hitShacklesBuff, "shackles", false));
					}
					hitShacklesBuff.value_01 += spellData.value_01 * atk.Speed;
					damage = 0.0f;
					break;
					
				case "share":
					// Share puts a buff on a random other living monster that points back to the
					// caster. value_01 is the fraction of damage redirected and value_02 is the
					// number of charges.
					List<RoleProperty> shareTargets = new List<RoleProperty>();
					for(int j = 0; j < monsters.Count; ++j){
						if(monsters[j] != atk && monsters[j].CurrentHP >= 1.0f){
							shareTargets.Add(monsters[j]);
						}
					}
					if(shareTargets.Count > 0){
						RoleProperty target = shareTargets[UnityEngine.Random.Range(0, shareTargets.Count)];
						yield return new WaitForSeconds(0.5f);
						battleField.faceToCenter();
						yield return new WaitForSeconds(0.5f);
						atk.character.ChangeAction("Cast", 1);
						BuffProperty buff;
						if(target.hasBuff("share")){
							buff = target.getBuff("share");
						}
						else{
							buff = new BuffProperty();
							buff.key = "share";
							yield return StartCoroutine(roleAddBuff(target, buff, "share", true));
						}
						buff.caster = atk;
						buff.value_01 = spellData.value_01;
						buff.value_02 = spellData.value_02;
						battleField.playEffect(MonoBattleField.EFFECT_POWER, target.character.getEffectWorld(), CCCallFunc.Create(base.gameObject, "setState", battleState));
						battleState = STATE_ANIMATING;
						while(battleState == STATE_ANIMATING){ yield return null; }
					}
					damage = 0.0f;
					break;
				}
			}

			// Kill adds Speed times a value blended by the target's HP fraction: value_02 at 0.3
			// or below, value_01 at full HP, and their midpoint at 0.65.
			if(atk.hasBuff("kill")){
				yield return StartCoroutine(roleCastBuff(atk, "kill"));
				BuffProperty killBuff = atk.getBuff("kill");
				damage += Mathf.Lerp(killBuff.value_02, killBuff.value_01, Mathf.InverseLerp(0.3f, 1.0f, hit.HPRange)) * atk.Speed;
			}

			//実ダメージ処理
			if(damage > 0.0f){
				// Only positive damage enters the pipeline, so zero-damage skills trigger none of
				// the on-hit effects in onRoleDamaged04.
				yield return StartCoroutine(onRoleDamaged01(atk, hit, damage, 0));
			}

			//絶対防御
			if(hit.hasBuff("invincible")){
				// Each action against an invincible holder uses one charge, even an action that
				// dealt no damage.
				hit.getBuff("invincible").value_01 -= 1.0f;
				if(hit.getBuff("invincible").value_01 <= 0){
					yield return StartCoroutine(roleRemoveBuff(hit, "invincible"));
				}
			}
			battleState = STATE_DAMAGE_END;
			break;

		//戦技終了
		case STATE_DAMAGE_END:
			// These buffs are added after damage, so they only affect hits that come after this
			// action.
			atk = roleTactics.attack;
			for(int i = 0; i < roleTactics.spells.Length; ++i){
				BuffProperty buff = null;
				switch(roleTactics.spells[i]){
				case "reflection":
				case "counter":
				case "cure":
				case "spread":
				case "regeneration":
				case "sneak":
				case "haste":
					buff = new BuffProperty(atk, roleTactics.spells[i]);
					break;
					
				case "resurrection":
					// Recasting resurrection refreshes its turns to value_03. buff is then cleared
					// so the shared add below does not add it a second time.
					if(atk.hasBuff("resurrection")){
						buff = atk.getBuff("resurrection");
					}
					else{
						buff = new BuffProperty(atk, roleTactics.spells[i]);
						yield return StartCoroutine(roleAddBuff(atk, buff, string.Empty, true));
					}
					buff.turns = (int)buff.value_03;
					buff = null;
					break;
					
				case "buffer":
					// With the buffer talent, a pending buffer_buff and its stored damage are
					// dropped before the new buffer is applied.
					if(atk.hasTalent("buffer")){
						yield return StartCoroutine(roleRemoveBuff(atk, "buffer_buff"));
					}
					buff = new BuffProperty(atk, "buffer");
					break;
					
				case "struggle":
					if(atk.hasTalent("struggle")){
						buff = new BuffProperty();
						buff.key = "struggle_buff";
						buff.turns = 1;
						// value_03 packs two percentages into one number. For example, 2510 gives
						// value_01 = 25 × 0.01 = 0.25 and value_02 = 10 × 0.01 = 0.10.
						buff.value_01 = ((int)atk.getBuff("struggle").value_03 / 100) * 0.01f;
						buff.value_02 = ((int)atk.getBuff("struggle").value_03 % 100) * 0.01f;
						yield return StartCoroutine(roleAddBuff(atk, buff, "struggle", true));
						buff = null;
					}
					break;
					
				case "echo":
					// Echo keeps up to value_01 spells from this tactic, chosen at random without
					// replacement and excluding echo itself. With value_01 = 2 and spells [echo,
					// fire, slow, armor], two of the last three are kept.
					buff = new BuffProperty(atk, "echo");
					int count = (int)buff.value_01;
					List<string> spellKeep = new List<string>();
					List<string> spellList = new List<string>();
					for(int j = 0; j < roleTactics.spells.Length; ++j){
						if(roleTactics.spells[j] != "echo"){
							spellList.Add(roleTactics.spells[j]);
						}
					}
					for(int j = 0; j < count; ++j){
						if(spellList.Count > 0){
							int random = UnityEngine.Random.Range(0, spellList.Count);
							spellKeep.Add(spellList[random]);
							spellList.RemoveAt(random);
						}				
					}
					buff.strValues = spellKeep.ToArray();
					break;
				}
				
				if(buff != null){
					yield return StartCoroutine(roleAddBuff(atk, buff, string.Empty, true));
				}
			}
			battleState = STATE_TACTICS_END;
			break;

		//ターン終了
		case STATE_TACTICS_END:
		
			//死亡処理（単体対象系）
			foreach(RoleProperty monster in monsters){
				// The first pass runs death skills while dead monsters still hold their buffs and
				// spells. CurrentAction "Death" marks monsters already handled in an earlier turn.
				if(monster.CurrentHP < 1.0f && monster.character.CurrentAction != "Death"){
					yield return StartCoroutine(onMonsterDeath(monster));
				}
			}
			
			bool isAnyDeath = false;
			foreach(RoleProperty monster in monsters){
				// The second pass strips each dead monster's buffs, cooldowns and act, plays its
				// Death animation and hides its UI.
				if(monster.CurrentHP < 1.0f && monster.character.CurrentAction != "Death"){
					monster.removeAllBuffs();
					monster.character.info.removeAllBuffs();
					monster.clearSkillsCD();
					monster.resetAct();
					monster.character.ChangeAction("Death", 1);
					battleUI.hideCharacter(monster.character, true);
					isAnyDeath = true;
				}
			}
			if(isAnyDeath){
				// The 2 s pause for death animations happens only if someone died this turn.
				yield return new WaitForSeconds(2.0f);
			}
			
			battleField.faceToCenter();
			yield return new WaitForSeconds(0.5f);
			
			//自己強化解除
			foreach(string key in actingRole.getBuffKeys()){
				// End-of-action cleanup for the acting role: one-action modifiers with 0 or fewer
				// turns are removed. buffer_buff delivers its stored damage through stage 01, with
				// defence applied and no attacker, and is then removed.
				if(actingRole.hasBuff(key)){
					BuffProperty buff = actingRole.getBuff(key);
					if(buff.turns <= 0){
						switch(buff.key){
						case "spread":
						case "slow":
						case "penetrate":
						case "freeze":
						case "break":
						case "prepare":
						case "criticle":
						case "extend":
						case "struggle":
						case "burning":
						case "kill":
						case "sneak_buff":
						case "growing_buff":
						case "earth_buff":
						case "water_buff":
						case "fire_buff":
						case "wind_buff":
						case "vampire":
						case "moribund":
						case "tear":
						case "corrosion":
							yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							break;
							
						case "prepare_buff":
							if(actingRole.hasTalent("prepare")){
								yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							}
							break;
							
						case "increase":
							if(!actingRole.hasTalent("increase")){
								yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							}
							break;
							
						case "buffer_buff":
							yield return StartCoroutine(roleCastBuff(actingRole, "buffer_buff"));
							yield return StartCoroutine(onRoleDamaged01(null, actingRole, actingRole.getBuff("buffer_buff").value_01, 0));
							yield return StartCoroutine(roleRemoveBuff(actingRole, buff.key));
							break;
						}
					}
				}
			}
			
			//現スキルクールタイム消化
			actingRole.eraseSkillsOneCD();

			// Clearing aimSelectChara makes the next player turn pick a new target.
			roleTactics = null;
			aimSelectChara = null;
			
			int monsterAlive = 0;
			for(int i = 0; i < monsters.Count; ++i){
				if(monsters[i].CurrentHP >= 1.0f){
					monsterAlive++;
				}
			}

			// Player death is checked before victory, so a turn where both sides fall counts as a
			// loss.
			if(player.CurrentHP < 1.0f){
				battleState = STATE_ANIMATING;
				GAudio.StopBGM(0.4f);
				yield return new WaitForSeconds(0.4f);
				GAudio.PlayBGM("BGM/戦闘終了", 1, null, null);
				battleUI.playFailed();
			}
			else if(monsterAlive <= 0 || devTestClear){
				// Victory freezes the machine, fades the BGM over 0.4 s and then plays the victory
				// music.
				battleState = STATE_ANIMATING;
				GAudio.StopBGM(0.4f);
				yield return new WaitForSeconds(0.4f);
				GAudio.PlayBGM("BGM/勝利", 1, null, null);

				// A first kill on normal needs newFlag set and this stage to be the furthest
				// unlocked one (mainStage equals progress.Count and subStage equals that stage's
				// progress). On hard it needs the per-stage newFlags entry to still be true.
				bool isFirstKill = false;
				if(GameSystem.Sys().stageDifficulty == 0){
					if(GameSystem.CurrentData.newFlag){
						isFirstKill = GameSystem.Sys().mainStage == GameSystem.CurrentData.progress.Count && GameSystem.Sys().subStage == GameSystem.CurrentData.progress[GameSystem.Sys().mainStage - 1];
					}
				}
				else{
					isFirstKill = GameSystem.CurrentData.newFlags[GameSystem.Sys().mainStage -  1][GameSystem.Sys().subStage - 1];
				}

				// The experience before the reward is kept for the victory screen.
				int expTemp = GameSystem.CurrentData.player.TalentExp;
				StageData stageData = GameSystem.GetStageData(GameSystem.Sys().mainStage, GameSystem.Sys().subStage);
				int[] serials = null;
				int obtainExp = 0;
				switch(GameSystem.Sys().stageDifficulty){
				case 0:
					serials = stageData.normalMonsters;
					break;
				case 1:
					serials = stageData.hardMonsters;
					break;
				}
				// Experience is the sum of the roster's data exp, tripled on a first kill. For
				// example, 40 + 60 = 100 becomes 300.
				for(int i = 0; i < serials.Length; ++i){
					obtainExp += GameSystem.GetRoleData(serials[i]).exp;
				}
				if(isFirstKill){
					GameSystem.CurrentData.player.TalentExp += obtainExp * 3;
				}
				else{
					GameSystem.CurrentData.player.TalentExp += obtainExp;
				}

				// Experience is capped at the total needed for the maximum level.
				int maxExp = GameSystem.GetCurrentAllExp(GameSystem.GetMaxLevel());
				if(GameSystem.CurrentData.player.TalentExp > maxExp){ GameSystem.CurrentData.player.TalentExp = maxExp; }

				// rewardSpell is set to null when the player already owns it, so the victory
				// screen has no new spell to show.
				string rewardSpell = stageData.rewardSpell;
				if(GameSystem.CurrentData.player.hasSpell(rewardSpell)){
					rewardSpell = null;
				}
				else{
					GameSystem.CurrentData.player.addSpell(rewardSpell);
				}

				// Normal progress: clearing the furthest sub-stage below 7 unlocks the next one.
				// Clearing sub-stage 7 of the last unlocked main stage, while fewer than 5 exist,
				// adds the next main stage at 1. Clearing 5-7 unlocks hard mode.
				if(GameSystem.Sys().stageDifficulty == 0){
					int currentProgress = GameSystem.CurrentData.progress[GameSystem.Sys().mainStage - 1];
					if(GameSystem.Sys().subStage == currentProgress && currentProgress < 7){
						GameSystem.CurrentData.progress[GameSystem.Sys().mainStage - 1]++;
						GameSystem.CurrentData.newFlag = true;
					}
					else if(GameSystem.CurrentData.progress.Count == GameSystem.Sys().mainStage && GameSystem.CurrentData.progress.Count < 5 && GameSystem.Sys().subStage == 7){
						GameSystem.CurrentData.progress.Add(1);
						GameSystem.CurrentData.newFlag = true;
					}
					else if(GameSystem.Sys().mainStage == 5 && GameSystem.Sys().subStage == 7){
						GameSystem.CurrentData.difficultyHardFlag = true;
						GameSystem.CurrentData.newFlag = false;
					}
				}
				else{
					// Clearing a stage on hard clears its flag, so repeat clears give normal
					// experience.
					GameSystem.CurrentData.newFlags[GameSystem.Sys().mainStage -  1][GameSystem.Sys().subStage - 1] = false;
				}

				// The save happens before the victory screen plays.
				GameSystem.SaveFile();
				battleUI.playVictory(expTemp, obtainExp, rewardSpell, isFirstKill);
			}
			else{
				// The battle continues with the next act race.
				battleState = STATE_ACTING;
			}
			break;
		}

		// Lets Update start the next pass once this one, including all awaited coroutines, has
		// finished.
		isUpdateCoroutine = true;
	}
	
	/// <summary>
	/// First damage stage. atk may be null (buffer or bomb damage), in which case the attacker
	/// modifiers and the element check are skipped. Rate bonuses add up, defence is reduced by
	/// penetrate and assault, and the result goes on to stage 02.
	/// </summary>
	IEnumerator onRoleDamaged01(RoleProperty atk, RoleProperty hit, float damage, int callCount)
	{
		float defence = hit.Defence;
		float damageRate = 1.0f;

		if(atk != null && atk.hasBuff("penetrate")){
			yield return StartCoroutine(roleCastBuff(atk, "penetrate"));
			float penetrate = atk.getBuff("penetrate").value_01 * atk.Attack;
			// With the penetrate talent, bonus rate value_03 applies when the penetration reaches
			// value_02 times the target's defence. Defence is then lowered but never below 0.
			if(atk.hasTalent("penetrate") && penetrate >= atk.getBuff("penetrate").value_02 * defence){
				damageRate += atk.getBuff("penetrate").value_03;
			}
			defence = Mathf.Max(0, defence - penetrate);
		}
		
		if(atk != null && atk.hasBuff("assault") && atk.hasTalent("assault")){
			yield return StartCoroutine(roleCastBuff(atk, "assault"));
			// Assault removes value_01 times baseDefValue times value_03 from the target's
			// defence, never going below 0.
			float assault = atk.getBuff("assault").value_01 * atk.baseDefValue * atk.getBuff("assault").value_03;
			defence = Mathf.Max(0, defence - assault);
		}
		
		// freeze_buff, criticle_buff and berserk on the target each make it take a larger rate of
		// damage.
		if(hit.hasBuff("freeze_buff")){
			damageRate += hit.getBuff("freeze_buff").value_02;
		}
		
		if(hit.hasBuff("criticle_buff")){
			damageRate += hit.getBuff("criticle_buff").value_01;
		}
		
		if(hit.hasBuff("berserk")){
			damageRate += hit.getBuff("berserk").value_02;
		}

		if(atk != null && atk.hasBuff("criticle")){
			yield return StartCoroutine(roleCastBuff(atk, "criticle"));
			damageRate += atk.getBuff("criticle").value_01;
		}
		
		if(atk != null && atk.hasBuff("struggle")){
			yield return StartCoroutine(roleCastBuff(atk, "struggle"));
			// Struggle is strongest at full HP and weakest at low HP: value_02 at a fraction of
			// 0.1 or below, value_01 at 1.0.
			damageRate += Mathf.Lerp(atk.getBuff("struggle").value_02, atk.getBuff("struggle").value_01, Mathf.InverseLerp(0.1f, 1.0f, atk.HPRange));
		}
		
		// The is-check is false for a null attacker, so sourceless damage is never a weak-element
		// hit.
		bool isWeakElement = atk is RoleProperty && GameSystem.IsWeakElement(atk.elementAtk, hit.elementHit);
		
		float elementRate = 0.0f;
		if(isWeakElement){
			// The stronger weak-element rate needs the element talent, that element's buff and a
			// target holding the element it beats: earth over water, water over fire, fire over
			// wind, wind over earth.
			if(atk.hasTalent("earth") && atk.hasBuff("earth") && GameSystem.ContainsElement(hit.elementHit, Element.Water) ||
			   atk.hasTalent("water") && atk.hasBuff("water") && GameSystem.ContainsElement(hit.elementHit, Element.Fire) ||
			   atk.hasTalent("fire") && atk.hasBuff("fire") && GameSystem.ContainsElement(hit.elementHit, Element.Wind) ||
			   atk.hasTalent("wind") && atk.hasBuff("wind") && GameSystem.ContainsElement(hit.elementHit, Element.Earth)){
				elementRate = GameSystem.GetSetting("POWER_WEAK_ELEMENT");
			}
			else{
				elementRate = GameSystem.GetSetting("WEAK_ELEMENT");
			}
		}
		
		// Rates add rather than multiply. For instance, base 1 plus criticle 0.2 plus an element
		// rate of 0.5 multiplies damage by 1.7.
		damage *= damageRate + elementRate;

		if(damage > 0){
			// Defence reduction: with damage 100 and defence 40, the ratio 0.4 lerps to 0.43,
			// leaving 57. When defence is at least the damage, only a random 0 to 5 percent gets
			// through. Any positive result is raised to at least 1.
			if(damage > defence && defence > 0){
				damage *= 1.0f - Mathf.Lerp(0.05f, 1.0f, defence / damage);
			}
			else if(defence > 0){
				damage *= UnityEngine.Random.Range(0.0f, 0.05f);
			}
			damage = Mathf.Max(1.0f, damage);
			yield return StartCoroutine(onRoleDamaged02(atk, hit, damage, callCount));
		}
	}
	
	/// <summary>
	/// Second stage. This is also the entry point for damage that skips defence: suicide, moribund,
	/// burning, reflection, anger and talent counters.
	/// </summary>
	IEnumerator onRoleDamaged02(RoleProperty atk, RoleProperty hit, float damage, int callCount)
	{
		// tear_buff adds a flat value_01 to each hit for value_02 hits, then removes itself.
		if(hit.hasBuff("tear_buff") && damage > 0){
			yield return StartCoroutine(roleCastBuff(hit, "tear_buff"));
			damage += hit.getBuff("tear_buff").value_01;
			hit.getBuff("tear_buff").value_02 -= 1.0f;
			if(hit.getBuff("tear_buff").value_02 <= 0){
				yield return StartCoroutine(roleRemoveBuff(hit, "tear_buff"));
			}
		}

		// Prepare turns the whole hit into healing for the attacker. For example, 80 damage with
		// value_01 0.5 heals 40, and prepare_buff stores value_02 times 80 for one turn; the
		// target takes nothing.
		if(atk != null && atk.hasBuff("prepare")){
			yield return StartCoroutine(roleCastBuff(atk, "prepare"));
			float prepare = damage;
			damage = 0.0f;
			yield return StartCoroutine(onRoleHealed(atk, atk.getBuff("prepare").value_01 * prepare));
			BuffProperty buff;
			if(atk.hasBuff("prepare_buff")){
				buff = atk.getBuff("prepare_buff");
			}
			else{
				buff = new BuffProperty();
				buff.key = "prepare_buff";
				yield return StartCoroutine(roleAddBuff(atk, buff, "prepare", true));
			}
			buff.turns = 1;
			buff.value_01 = atk.getBuff("prepare").value_02 * prepare;
		}

		if(damage > 0){
			yield return StartCoroutine(onRoleDamaged03(atk, hit, damage, callCount));
		}
	}
	
	/// <summary>
	/// Third stage: mitigation in a fixed order, then the HP loss with its effects, then stage 04.
	/// callCount above 0 marks a reaction hit, which cannot be reflected.
	/// </summary>
	IEnumerator onRoleDamaged03(RoleProperty atk, RoleProperty hit, float damage, int callCount)
	{
		// Reflection keeps up to value_01 times Defence of the hit, stores it in value_03, and
		// onRoleDamaged04 sends it back.
		if(atk != null && hit.hasBuff("reflection") && damage > 0 && callCount <= 0){
			float reflect = hit.getBuff("reflection").value_01 * hit.Defence;
			reflect = Mathf.Min(damage, reflect);
			damage = Mathf.Max(0, damage - reflect);
			hit.getBuff("reflection").value_03 = reflect;
		}
		
		if(hit.hasBuff("fortress")){
			yield return StartCoroutine(roleCastBuff(hit, "fortress"));
			float fortress = hit.getBuff("fortress").value_01 * hit.Defence;
			// Fortress subtracts a flat value_01 times Defence with a floor of 1. With the talent,
			// a hit that would be lethal is reduced to 0.
			damage = Mathf.Max(damage - fortress, 1);
			if(hit.hasTalent("fortress") && damage >= hit.CurrentHP){
				damage = 0;
			}
		}
		if(hit.hasBuff("aegis") && damage > 0){
			yield return StartCoroutine(roleCastBuff(hit, "aegis"));
			// Aegis removes the fraction value_01 of the hit and uses one of its value_02 charges.
			damage -= damage * hit.getBuff("aegis").value_01;
			hit.getBuff("aegis").value_02 -= 1.0f;
			if(hit.getBuff("aegis").value_02 <= 0){
				yield return StartCoroutine(roleRemoveBuff(hit, "aegis"));
			}
		}

		if(hit.hasBuff("buffer") && damage > 0){
			yield return StartCoroutine(roleCastBuff(hit, "buffer"));
			float total = damage;
			// Buffer splits the hit. With 100 damage, value_01 0.4 and value_02 0.6, the target
			// takes 40 now, and 60 is added to buffer_buff, which deals it at the holder's next
			// TACTICS_END.
			damage = hit.getBuff("buffer").value_01 * total;
			
			BuffProperty buff;
			if(hit.hasBuff("buffer_buff")){
				buff = hit.getBuff("buffer_buff");
			}
			else{
				buff = new BuffProperty();
				buff.key = "buffer_buff";
				yield return StartCoroutine(roleAddBuff(hit, buff, "buffer", false));
			}
			buff.turns = 1;
			buff.value_01 += hit.getBuff("buffer").value_02 * total;
		}
		if(hit.hasBuff("spread") && damage > 0){
			yield return StartCoroutine(roleCastBuff(hit, "spread"));
			// Spread diverts the fraction value_01 into value_03. With the talent the whole hit is
			// diverted; without it the diverted part is capped at the holder's Attack.
			float spread = damage * hit.getBuff("spread").value_01;
			if(hit.hasTalent("spread")){
				damage = 0.0f;
			}
			else{
				spread = Mathf.Min(spread, hit.Attack);
				damage -= spread;
			}
			hit.getBuff("spread").value_03 += spread;
		}
		
		if(hit.hasBuff("invincible") && damage > 0){
			// Invincible removes the fraction value_02 of the hit, keeping at least 1.
			damage = Mathf.Max(damage - hit.getBuff("invincible").value_02 * damage, 1);
		}

		if(hit.hasBuff("absorb") && damage > 0){
			// Absorb banks value_01 of the damage taken; when absorb expires at turn start, the
			// bank becomes an absorb_buff shield.
			hit.getBuff("absorb").value_03 += hit.getBuff("absorb").value_01 * damage;
		}
		if(hit.hasBuff("absorb_buff")){
			BuffProperty buff = hit.getBuff("absorb_buff");
			// The shield soaks damage. Shield 30 against 20 damage leaves a shield of 10 and no
			// damage; against 50 it lets 20 through and is removed.
			if(damage < buff.value_01){
				buff.value_01 -= damage;
				damage = 0.0f;
			}
			else{
				damage -= buff.value_01;
				yield return StartCoroutine(roleRemoveBuff(hit, "absorb_buff"));
			}
		}
		
		if(hit.hasBuff("share") && damage > 0){
			BuffProperty buff = hit.getBuff("share");
			
			// Share sends part of the hit to the caster, capped at the caster's HP, through stage
			// 03 with no attacker. The caster's own share flag is set during that call so the
			// damage is not passed on again.
			if(!buff.flag && buff.caster != null && buff.caster.CurrentHP >= 1.0f){
				battleUI.monsterSkillCast(hit.character, "share", true, null);
				yield return new WaitForSeconds(0.5f);
				battleField.faceToMonster(buff.caster.character);
				yield return new WaitForSeconds(0.5f);
				float share = Mathf.Min(buff.value_01 * damage, buff.caster.CurrentHP);
				if(buff.caster.hasBuff("share")){
					buff.caster.getBuff("share").flag = true;
				}
				yield return StartCoroutine(onRoleDamaged03(null, buff.caster, share, callCount)); 
				if(buff.caster.hasBuff("share")){
					buff.caster.getBuff("share").flag = false;
				}
				battleField.faceToMonster(hit.character);
				yield return new WaitForSeconds(0.5f);
				damage -= share;
				
				buff.value_02 -= 1.0f;
				if(buff.value_02 <= 0.0f){
					yield return StartCoroutine(roleRemoveBuff(hit, "share"));
				}
			}
		}

		// Damage is truncated to a whole number, with any positive hit at least 1. For example,
		// 12.7 becomes 12.
		damage = (damage > 0)? (int)Mathf.Max(1.0f, damage) : 0;
		bool isWeakElement = atk is RoleProperty && GameSystem.IsWeakElement(atk.elementAtk, hit.elementHit);
		// When the player is hit, a monster attacker first plays its Attack animation, and HP
		// drops after its attackTiming delay.
		if(hit == player){
			if(atk is RoleProperty && atk != player){
				atk.character.ChangeAction("Attack", 1);
				yield return new WaitForSeconds(atk.character.attackTiming);
			}
			hit.CurrentHP -= damage;
			battleField.follower.Shake(0.1f, 0.1f);
			Vector3 position = worldCamera.transform.TransformPoint(new Vector3(0, 0, 0.5f));
			battleUI.playTextEffect(0.1f, damage.ToString(), isWeakElement? MonoBattleUI.EFFECT_TEXT_WEAK : MonoBattleUI.EFFECT_TEXT_NORMAL, position);
			battleUI.playScreenEffect(MonoBattleUI.EFFECT_WARNING, 0.2f, 2);
			// The callback captures the state before ANIMATING, so the wait below ends when the
			// hit effect finishes.
			battleField.playEffect(MonoBattleField.EFFECT_HIT, position, CCCallFunc.Create(base.gameObject, "setState", battleState));
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
			yield return StartCoroutine(onRoleDamaged04(atk, hit, damage, callCount));
		}
		else{
			RoleProperty[] targets = null;
			float[] damages = null;
			// Extend makes a player attack hit every living monster: the chosen target takes full
			// damage and the others take value_01 of it.
			if(atk == player && player != hit && atk.hasBuff("extend")){
				yield return StartCoroutine(roleCastBuff(atk, "extend"));
				List<RoleProperty> targetList = new List<RoleProperty>();
				List<float> damageList = new List<float>();
				for(int i = 0; i < monsters.Count; ++i){
					if(monsters[i].CurrentHP < 1.0f){
						continue;
					}
					targetList.Add(monsters[i]);
					if(monsters[i] == hit){
						damageList.Add(damage);
					}
					else{
						damageList.Add(atk.getBuff("extend").value_01 * damage);
					}
				}
				targets = targetList.ToArray();
				damages = damageList.ToArray();
			}
			if(targets == null){
				targets = new RoleProperty[]{hit};
				damages = new float[]{damage};
			}
			// The attacker's element drives the hit effects; a null attacker uses Void.
			yield return StartCoroutine(onMonstersHit(targets, damages, (atk != null)? atk.elementAtk : Element.Void, 0));
			// After-hit reactions run for all targets only with the extend talent; otherwise only
			// the primary target gets them.
			if(atk == player && player != hit && atk.hasBuff("extend") && atk.hasTalent("extend")){
				yield return StartCoroutine(onRoleDamaged04(atk, targets, damages, callCount));
			}
			else{
				yield return StartCoroutine(onRoleDamaged04(atk, hit, damage, callCount));
			}
		}
	}
	
	/// <summary>
	/// Wraps a single target into the array overload.
	/// </summary>
	IEnumerator onRoleDamaged04(RoleProperty atk, RoleProperty hit, float damage, int callCount)
	{
		yield return StartCoroutine(onRoleDamaged04(atk, new RoleProperty[]{hit}, new float[]{damage}, callCount));
	}
	
	/// <summary>
	/// Fourth stage: after-hit reactions. hits[0] and damages[0] are the primary target; several
	/// reactions look only at them.
	/// </summary>
	IEnumerator onRoleDamaged04(RoleProperty atk, RoleProperty[] hits, float[] damages, int callCount)
	{
		// A lethal hit on a resurrection holder revives it. With the talent, its act is scaled by
		// value_02 and only this buff is removed. Without it, every buff, act and cooldown is
		// wiped. Either way it heals value_01 times MaxHP, read from the buff fetched before
		// removal.
		if(hits[0].hasBuff("resurrection") && hits[0].CurrentHP < 1.0f){
			yield return StartCoroutine(roleCastBuff(hits[0], "resurrection"));
			BuffProperty buff = hits[0].getBuff("resurrection");
			if(hits[0].hasTalent("resurrection")){
				hits[0].setAct(hits[0].getAct() * hits[0].getBuff("resurrection").value_02);
				yield return StartCoroutine(roleRemoveBuff(hits[0], "resurrection"));
			}
			else{
				if(hits[0] == player){
					battleUI.buffRemoveAll(CCCallFunc.Create(base.gameObject, "setState", battleState));
					battleState = STATE_ANIMATING;
					while(battleState == STATE_ANIMATING){ yield return null; }
				}
				hits[0].removeAllBuffs();
				hits[0].resetAct();
				hits[0].clearSkillsCD();
			}
			yield return StartCoroutine(onRoleHealed(hits[0], buff.value_01 * hits[0].MaxHP));
		}
		
		for(int i = 0; i < hits.Length; ++i){
			// Anger strikes back only at the player and only for small hits, below value_01 times
			// Defence, returning value_02 times the damage through stage 02 as a reaction hit.
			if(atk == player && hits[i].hasBuff("anger") && hits[i].CurrentHP >= 1.0f && damages[i] > 0 && callCount <= 0){
				if(damages[i] < hits[i].getBuff("anger").value_01 * hits[i].Defence){
					battleUI.monsterSkillCast(hits[i].character, "anger", true, null);
					yield return StartCoroutine(onRoleDamaged02(hits[i], atk, hits[i].getBuff("anger").value_02 * damages[i], callCount + 1));
				}
			}
		}
		
		// Vampire heals the attacker by value_01 of the primary damage.
		if(atk != null && atk.hasBuff("vampire") && damages[0] > 0){
			yield return StartCoroutine(onRoleHealed(atk, atk.getBuff("vampire").value_01 * damages[0]));
		}
		
		for(int i = 0; i < hits.Length; ++i){
			if(hits[i].hasBuff("recovery") && hits[i].CurrentHP >= 1.0f){
				// Recovery heals value_02 of a hit when that hit was at most value_01 of MaxHP.
				if(damages[i] <= hits[i].getBuff("recovery").value_01 * hits[i].MaxHP){
					yield return StartCoroutine(onRoleHealed(hits[i], hits[i].getBuff("recovery").value_02 * damages[i]));
				}
			}
		}

		// Tear gives the primary target a tear_buff that overwrites any existing one: value_01 of
		// this hit as a flat bonus for value_02 later hits.
		if(atk != null && atk.hasBuff("tear") && damages[0] > 0){
			BuffProperty buff;
			if(hits[0].hasBuff("tear_buff")){
				buff = hits[0].getBuff("tear_buff");
			}
			else{
				buff = new BuffProperty();
				buff.key = "tear_buff";
				yield return StartCoroutine(roleAddBuff(hits[0], buff, "tear", false));
			}
			buff.value_01 = atk.getBuff("tear").value_01 * damages[0];
			buff.value_02 = atk.getBuff("tear").value_02;
		}

		// Corrosion stacks value_01 of the damage onto corrosion_buff and resets its turns to
		// value_02.
		if(atk != null && atk.hasBuff("corrosion") && damages[0] > 0){
			BuffProperty buff;
			if(hits[0].hasBuff("corrosion_buff")){
				buff = hits[0].getBuff("corrosion_buff");
			}
			else{
				buff = new BuffProperty();
				buff.key = "corrosion_buff";
				yield return StartCoroutine(roleAddBuff(hits[0], buff, "corrosion", false));
			}
			buff.turns = (int)atk.getBuff("corrosion").value_02;
			buff.value_01 += atk.getBuff("corrosion").value_01 * damages[0];
		}
		
		// The hamstring chance is value_01 scaled to a percentage (0.3 gives 30). The stack count
		// in value_02 ends at 1 on the first proc, and each proc removes the spell's value_02 from
		// the target's act.
		if(atk != null && atk.hasSpell("hamstring") && damages[0] > 0
		   && GUtil.Dice100(atk.getSpell("hamstring").value_01 * 100)){
			BuffProperty buff;
			if(hits[0].hasBuff("hamstring")){
				buff = hits[0].getBuff("hamstring");
			}
			else{
				buff = new BuffProperty();
				buff.key = "hamstring";
				buff.value_02 = 1.0f;
				yield return StartCoroutine(roleAddBuff(hits[0], buff, "hamstring", false));
				buff.value_02 = 0.0f;
			}
			buff.turns = 0;
			buff.value_01 += atk.getSpell("hamstring").value_03;
			buff.value_02 += 1.0f;
			hits[0].setAct(hits[0].getAct() - atk.getSpell("hamstring").value_02);
		}

		for(int i = 0; i < hits.Length; ++i){
			if(hits[i].hasBuff("indomitable") && hits[i].CurrentHP >= 1.0f && damages[i] > 0){
				battleUI.monsterSkillCast(hits[i].character, "indomitable", true, null);
				yield return StartCoroutine(roleCastAction(hits[i], true));
				hits[i].setAct(hits[i].getAct() + hits[i].getBuff("indomitable").value_01);
				hits[i].getBuff("indomitable").value_02 -= 1.0f;
				if(hits[i].getBuff("indomitable").value_02 <= 0.0f){
					yield return StartCoroutine(roleRemoveBuff(hits[i], "indomitable"));
				}
			}
		}
		
		// When a shackled monster dies, its share comes off the player's shackles total, and the
		// player's buff is removed once the total reaches 0.
		if(player.hasBuff("shackles")){
			for(int i = 0; i < hits.Length; ++i){
				if(hits[i].CurrentHP < 1.0f && hits[i].hasBuff("shackles")){
					player.getBuff("shackles").value_01 -= hits[i].getBuff("shackles").value_01;
					if(player.getBuff("shackles").value_01 <= 0){
						yield return StartCoroutine(roleRemoveBuff(player, "shackles"));
					}
				}
			}
		}
		
		//単体しか反射しない
		if(atk != null && hits[0].hasBuff("reflection") && hits[0].CurrentHP >= 1.0f && callCount <= 0){
			// The stored reflection amount is returned through stage 02 as a reaction hit, using
			// one of value_02 charges.
			yield return StartCoroutine(roleCastBuff(hits[0], "reflection"));
			float reflect = hits[0].getBuff("reflection").value_03;
			hits[0].getBuff("reflection").value_03 = 0.0f;
			hits[0].getBuff("reflection").value_02 -= 1.0f;
			yield return StartCoroutine(onRoleDamaged02(hits[0], atk, reflect, callCount + 1));
			if(hits[0].getBuff("reflection").value_02 <= 0){
				yield return StartCoroutine(roleRemoveBuff(hits[0], "reflection"));
			}
		}

		// The kill talent grants value_03 act for each target killed, but plays the cast animation
		// only once.
		if(atk != null && atk.hasBuff("kill") && atk.hasTalent("kill")){
			bool isCastOnce = false;
			for(int i = 0; i < hits.Length; ++i){
				if(hits[i].CurrentHP < 1.0f){
					if(!isCastOnce){
						yield return StartCoroutine(roleCastBuff(atk, "kill"));
						isCastOnce = true;
					}
					atk.setAct(atk.getAct() + atk.getBuff("kill").value_03);
				}
			}
		}

		// With the armor talent, value_01 grows by value_02 on each hit survived.
		if(hits[0].hasBuff("armor") && hits[0].CurrentHP >= 1 && hits[0].hasTalent("armor")){
			yield return StartCoroutine(roleCastBuff(hits[0], "armor"));
			hits[0].getBuff("armor").value_01 += hits[0].getBuff("armor").value_02;
		}
		
		//達人の迎撃
		if(atk != null && atk != hits[0] && hits[0].hasBuff("counter") && hits[0].CurrentHP >= 1.0f && callCount <= 0){
			// Counter answers only original hits. With the talent it deals the counter plus the
			// damage taken, skipping defence through stage 02. Without it, the counter alone goes
			// through stage 01 against the attacker's defence.
			yield return StartCoroutine(roleCastBuff(hits[0], "counter"));
			float counter = hits[0].getBuff("counter").value_01 * hits[0].Attack;
			if(hits[0].hasTalent("counter")){
				yield return StartCoroutine(onRoleDamaged02(hits[0], atk, counter + damages[0], callCount + 1));
			}
			else{
				yield return StartCoroutine(onRoleDamaged01(hits[0], atk, counter, callCount + 1));
			}
		}
		
		//療癒の光
		if(hits[0].hasBuff("cure") && hits[0].CurrentHP >= 1.0f){
			// The buff is removed once value_01 drops below 0, so value_01 = 2 lasts through three
			// hits.
			hits[0].getBuff("cure").value_01 -= 1;
			if(hits[0].getBuff("cure").value_01 < 0){
				yield return StartCoroutine(roleRemoveBuff(hits[0], "cure"));
			}
		}
		
		// Each debuff block plays one effect per target and puts the callback only on the last
		// effect, then waits once.
		if(atk != null && atk.hasBuff("slow")){
			yield return StartCoroutine(roleCastBuff(atk, "slow"));
			for(int i = 0; i < hits.Length; ++i){
				battleField.playEffect(MonoBattleField.EFFECT_SPELL, hits[i].character.getEffectWorld(), (i == hits.Length - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
			}
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
			for(int i = 0; i < hits.Length; ++i){
				BuffProperty buff;
				if(hits[i].hasBuff("slow_buff")){
					buff = hits[i].getBuff("slow_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "slow_buff";
					yield return StartCoroutine(roleAddBuff(hits[i], buff, "slow", false));
				}
				// The slow amount is value_01 times the attacker's Speed. With the talent, the
				// target's act is also reset.
				buff.value_01 = atk.getBuff("slow").value_01 * atk.Speed;
				if(atk.hasTalent("slow")){
					hits[i].resetAct();
				}
			}
		}
		
		// Regeneration heals value_01 times MaxHP per hit. With the talent, a hit of at least
		// value_02 times MaxHP is healed back in full.
		if(hits[0].hasBuff("regeneration") && hits[0].CurrentHP >= 1.0f){
			yield return StartCoroutine(roleCastBuff(hits[0], "regeneration"));
			float regeneration = hits[0].getBuff("regeneration").value_01 * hits[0].MaxHP;
			if(hits[0].hasTalent("regeneration") && damages[0] >= hits[0].getBuff("regeneration").value_02 * hits[0].MaxHP){
				regeneration = damages[0];
			}
			yield return StartCoroutine(onRoleHealed(hits[0], regeneration));
		}
		
		if(atk != null && atk.hasBuff("freeze")){
			yield return StartCoroutine(roleCastBuff(atk, "freeze"));
			for(int i = 0; i < hits.Length; ++i){
				battleField.playEffect(MonoBattleField.EFFECT_SPELL, hits[i].character.getEffectWorld(), (i == hits.Length - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
			}
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
			for(int i = 0; i < hits.Length; ++i){
				BuffProperty buff;
				if(hits[i].hasBuff("freeze_buff")){
					buff = hits[i].getBuff("freeze_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "freeze_buff";
					yield return StartCoroutine(roleAddBuff(hits[i], buff, "freeze", false));
				}
				// value_02 of freeze_buff is the extra damage rate that stage 01 applies to the
				// frozen target.
				buff.value_01 = atk.getBuff("freeze").value_01;
				buff.value_02 = atk.getBuff("freeze").value_02;
			}
		}
		
		if(atk != null && atk.hasBuff("break")){
			yield return StartCoroutine(roleCastBuff(atk, "break"));
			for(int i = 0; i < hits.Length; ++i){
				battleField.playEffect(MonoBattleField.EFFECT_SPELL, hits[i].character.getEffectWorld(), (i == hits.Length - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
			}
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
			for(int i = 0; i < hits.Length; ++i){
				BuffProperty buff;
				if(hits[i].hasBuff("break_buff")){
					buff = hits[i].getBuff("break_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "break_buff";
					// A break_buff made with the talent gets 0 turns and the flag, and turn start
					// does not remove it. Without the talent it lasts 1 turn. Later applications
					// stack value_01 based on Attack.
					buff.flag = atk.hasTalent("break");
					buff.turns = buff.flag? 0 : 1;
					yield return StartCoroutine(roleAddBuff(hits[i], buff, "break", false));
				}
				buff.value_01 += atk.getBuff("break").value_01 * atk.Attack;
			}
		}
		
		if(atk != null && atk.hasBuff("burning")){
			yield return StartCoroutine(roleCastBuff(atk, "burning"));
			for(int i = 0; i < hits.Length; ++i){
				battleField.playEffect(MonoBattleField.EFFECT_SPELL, hits[i].character.getEffectWorld(), (i == hits.Length - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
			}
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
			for(int i = 0; i < hits.Length; ++i){
				BuffProperty buff;
				if(hits[i].hasBuff("burning_buff")){
					buff = hits[i].getBuff("burning_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "burning_buff";
					yield return StartCoroutine(roleAddBuff(hits[i], buff, "burning", false));
				}
				// burning_buff gets value_01 turns, ticks of value_02 times Attack, and the
				// doubling flag when the attacker has the talent.
				buff.turns = (int)atk.getBuff("burning").value_01;
				buff.value_01 = atk.getBuff("burning").value_02 * atk.Attack;
				buff.value_02 = atk.getBuff("burning").value_03;
				buff.flag = atk.hasTalent("burning");
			}
		}

		if(atk != null && atk.hasBuff("criticle") && atk.hasTalent("criticle")){
			yield return StartCoroutine(roleCastBuff(atk, "criticle"));
			for(int i = 0; i < hits.Length; ++i){
				battleField.playEffect(MonoBattleField.EFFECT_SPELL, hits[i].character.getEffectWorld(), (i == hits.Length - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
			}
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
			for(int i = 0; i < hits.Length; ++i){
				BuffProperty buff;
				if(hits[i].hasBuff("criticle_buff")){
					buff = hits[i].getBuff("criticle_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "criticle_buff";
					buff.turns = 1;
					yield return StartCoroutine(roleAddBuff(hits[i], buff, "criticle", false));
				}
				// The criticle talent gives targets a one-turn criticle_buff, making them take
				// value_02 more damage rate.
				buff.value_01 = atk.getBuff("criticle").value_02;
			}
		}
		
		// With the berserk talent, the holder gains value_03 act when hit; berserk also raises its
		// damage taken in stage 01.
		if(hits[0].hasBuff("berserk") && hits[0].hasTalent("berserk")){
			yield return StartCoroutine(roleCastBuff(hits[0], "berserk"));
			hits[0].setAct(hits[0].getAct() + hits[0].getBuff("berserk").value_03);
		}
	}
	
	/// <summary>
	/// Wraps a single target into the array overload.
	/// </summary>
	IEnumerator onRoleHealed(RoleProperty target, float healing)
	{
		yield return StartCoroutine(onRoleHealed(new RoleProperty[]{target}, new float[]{healing}));
	}

	/// <summary>
	/// Heals several targets together. Entries of 0 or less are skipped. Only the first effect
	/// carries the callback, HP rises after 1 s, and then the callback is awaited. Healing values
	/// are scaled in the caller's array.
	/// </summary>
	IEnumerator onRoleHealed(RoleProperty[] targets, float[] healings)
	{
		float[] healingRates = new float[targets.Length];
		for(int i = 0; i < healingRates.Length; ++i){
			healingRates[i] = 1.0f;
		}

		for(int i = 0; i < targets.Length; ++i){
			if(healings[i] <= 0){
				continue;
			}
			// With the growing talent, healing received is multiplied by 1 plus value_01.
			if(targets[i].hasBuff("growing") && targets[i].hasTalent("growing")){
				yield return StartCoroutine(roleCastBuff(targets[i], "growing"));
				healingRates[i] += targets[i].getBuff("growing").value_01;
			}
		}
		
		bool isWaitEffect = false;
		Vector3[] effectPositions = new Vector3[targets.Length];
		for(int i = 0; i < targets.Length; ++i){
			if(healings[i] <= 0){
				continue;
			}

			int effect = MonoBattleField.EFFECT_HEAL;
			// The player gets a screen effect in front of the camera; a monster below 1 HP gets
			// the revive effect.
			if(targets[i] == player){
				effectPositions[i] = worldCamera.transform.TransformPoint(new Vector3(0, 0, 1));
				battleUI.playScreenEffect(MonoBattleUI.EFFECT_HEALING, 1.0f, 2);
			}
			else if(targets[i].CurrentHP < 1.0f){
				effectPositions[i] = targets[i].character.getEffectWorld();
				effect = MonoBattleField.EFFECT_REVIVE;
			}
			else{
				effectPositions[i] = targets[i].character.getEffectWorld();
			}
			battleField.playEffect(effect, effectPositions[i], (isWaitEffect)? null : CCCallFunc.Create(base.gameObject, "setState", battleState));
			battleState = STATE_ANIMATING;
			isWaitEffect = true;
		}
		
		if(isWaitEffect){
			yield return new WaitForSeconds(1.0f);
			for(int i = 0; i < targets.Length; ++i){
				if(healings[i] <= 0){
					continue;
				}
				// For example, a heal of 100 at rate 1.3 becomes 130, and the text shows the
				// truncated amount.
				healings[i] *= healingRates[i];
				battleUI.playTextEffect(0.0f, ((int)healings[i]).ToString(), MonoBattleUI.EFFECT_TEXT_HEAL, effectPositions[i]);
				targets[i].CurrentHP += healings[i];
			}
			while(battleState == STATE_ANIMATING){ yield return null; }
		}
		
		for(int i = 0; i < targets.Length; ++i){
			if(healings[i] <= 0){
				continue;
			}

			// Growing adds value_02 and value_03 of each heal to a one-turn growing_buff.
			if(targets[i].hasBuff("growing")){
				yield return StartCoroutine(roleCastBuff(targets[i], "growing"));
				BuffProperty buff;
				if(targets[i].hasBuff("growing_buff")){
					buff = targets[i].getBuff("growing_buff");
				}
				else{
					buff = new BuffProperty();
					buff.key = "growing_buff";
					yield return StartCoroutine(roleAddBuff(targets[i], buff, "growing", true));
				}
				buff.turns = 1;
				buff.value_01 += targets[i].getBuff("growing").value_02 * healings[i];
				buff.value_02 += targets[i].getBuff("growing").value_03 * healings[i];
			}
			// Healing a bomb holder sets the bomb off: it is removed first, then value_03 damage
			// goes through stage 01 with no attacker.
			if(targets[i].hasBuff("bomb")){
				yield return StartCoroutine(roleCastBuff(targets[i], "bomb"));
				float damage = targets[i].getBuff("bomb").value_03;
				yield return StartCoroutine(roleRemoveBuff(targets[i], "bomb"));
				yield return StartCoroutine(onRoleDamaged01(null, targets[i], damage, 0));
			}
		}
	}

	/// <summary>
	/// Plays the hit text and element effects on each monster, lowers their HP 0.1 s in, and waits
	/// for the last target's first effect. Several targets turn the camera to the centre first.
	/// </summary>
	IEnumerator onMonstersHit(RoleProperty[] targets, float[] damages, Element atkElement, int callCount)
	{
		if(targets.Length > 1){
			battleField.faceToCenter();
			yield return new WaitForSeconds(0.5f);
		}
		
		// Created before the state becomes ANIMATING so that it restores the caller's state.
		CCCallFunc callback = CCCallFunc.Create(base.gameObject, "setState", battleState);

		for(int i = 0; i < targets.Length; ++i){
			targets[i].character.ChangeAction("Hit", 1);
			Vector3 position = targets[i].character.getEffectWorld();
			battleUI.playTextEffect(0.1f, ((int)damages[i]).ToString(), GameSystem.IsWeakElement(atkElement, targets[i].elementHit)? MonoBattleUI.EFFECT_TEXT_WEAK : MonoBattleUI.EFFECT_TEXT_NORMAL, position);

			if(atkElement == Element.Void){
				battleField.playEffect(MonoBattleField.EFFECT_ATK_VOID, position, (i == targets.Length - 1)? callback : null);
			}
			else{
				// Compound elements play several effects; onceCall hands the callback only to the
				// first of them on the last target.
				bool onceCall = true;
				if(GameSystem.ContainsElement(atkElement, Element.Earth)){
					battleField.playEffect(MonoBattleField.EFFECT_ATK_EARTH, new Vector3(position.x, 10, position.z), (i == targets.Length - 1 && onceCall)? callback : null);
					onceCall = false;
				}
				if(GameSystem.ContainsElement(atkElement, Element.Water)){
					battleField.playEffect(MonoBattleField.EFFECT_ATK_WATER, targets[i].character.transform.position, (i == targets.Length - 1 && onceCall)? callback : null);
					onceCall = false;
				}
				if(GameSystem.ContainsElement(atkElement, Element.Fire)){
					battleField.playEffect(MonoBattleField.EFFECT_ATK_FIRE, position, (i == targets.Length - 1 && onceCall)? callback : null);
					onceCall = false;
				}
				if(GameSystem.ContainsElement(atkElement, Element.Wind)){
					battleField.playEffect(MonoBattleField.EFFECT_ATK_WIND, targets[i].character.transform.position, (i == targets.Length - 1 && onceCall)? callback : null);
					onceCall = false;
				}
			}
		}
		battleState = STATE_ANIMATING;
		
		yield return new WaitForSeconds(0.1f);

		for(int i = 0; i < targets.Length; ++i){
			// HP drops here, after the effects start and before the wait.
			targets[i].CurrentHP -= damages[i];
		}
		while(battleState == STATE_ANIMATING){ yield return null; }
	}
	
	/// <summary>
	/// Runs a dead monster's on-death skills and buff cleanup, before TACTICS_END strips its buffs.
	/// </summary>
	IEnumerator onMonsterDeath(RoleProperty hit)
	{
		if(hit.hasBuff("revange")){
			battleUI.monsterSkillCast(hit.character, "revange", true, null);
			// Revenge passes callCount 1, so the player's reflection and counter do not answer it;
			// the player's defence still applies.
			yield return StartCoroutine(onRoleDamaged01(hit, player, hit.getBuff("revange").value_01 * hit.Attack, 1));
		}
		
		if(hit.hasSpell("inherit")){
			List<RoleProperty> targets = new List<RoleProperty>();
			List<float> healings = new List<float>();
			for(int i = 0; i < monsters.Count; ++i){
				if(monsters[i].CurrentHP >= 1.0f){
					targets.Add(monsters[i]);
					// Inherit heals each living monster by value_01 of the dead monster's MaxHP.
					healings.Add(hit.getSpell("inherit").value_01 * hit.MaxHP);
				}
			}
			if(targets.Count > 0){
				battleUI.monsterSkillCast(hit.character, "inherit", false, null);
				yield return new WaitForSeconds(1.0f);
				battleField.faceToCenter();
				yield return new WaitForSeconds(0.5f);
				hit.character.ChangeAction("Cast", 1);
				yield return StartCoroutine(onRoleHealed(targets.ToArray(), healings.ToArray()));
			}
		}
		
		if(hit.hasSpell("signal")){
			List<RoleProperty> targets = new List<RoleProperty>();
			for(int i = 0; i < monsters.Count; ++i){
				if(monsters[i].CurrentHP >= 1.0f){
					targets.Add(monsters[i]);
				}
			}
			if(targets.Count > 0){
				// Signal adds value_01 times the dead monster's Attack to a random living
				// monster's signal buff.
				RoleProperty target = targets[UnityEngine.Random.Range(0, targets.Count)];
				battleUI.monsterSkillCast(hit.character, "signal", false, null);
				yield return new WaitForSeconds(1.0f);
				battleField.faceToCenter();
				yield return new WaitForSeconds(0.5f);
				hit.character.ChangeAction("Cast", 1);
				BuffProperty buff;
				if(target.hasBuff("signal")){
					buff = target.getBuff("signal");
				}
				else{
					buff = new BuffProperty();
					buff.key = "signal";
					yield return StartCoroutine(roleAddBuff(target, buff, string.Empty, true));
				}
				buff.value_01 += hit.getSpell("signal").value_01 * hit.Attack;
				battleField.playEffect(MonoBattleField.EFFECT_POWER, target.character.getEffectWorld(), CCCallFunc.Create(base.gameObject, "setState", battleState));
				battleState = STATE_ANIMATING;
				while(battleState == STATE_ANIMATING){ yield return null; }
			}
		}
		
		if(hit.hasSpell("warcry")){
			List<RoleProperty> targets = new List<RoleProperty>();
			for(int i = 0; i < monsters.Count; ++i){
				if(monsters[i].CurrentHP >= 1.0f){
					targets.Add(monsters[i]);
				}
			}
			if(targets.Count > 0){
				battleUI.monsterSkillCast(hit.character, "warcry", false, null);
				yield return new WaitForSeconds(1.0f);
				battleField.faceToCenter();
				yield return new WaitForSeconds(0.5f);
				hit.character.ChangeAction("Cast", 1);
				for(int i = 0; i < targets.Count; ++i){
					BuffProperty buff;
					if(targets[i].hasBuff("warcry")){
						buff = targets[i].getBuff("warcry");
					}
					else{
						buff = new BuffProperty();
						buff.key = "warcry";
						yield return StartCoroutine(roleAddBuff(targets[i], buff, string.Empty, true));
					}
					// Warcry sets each living monster's buff from the dead monster's Speed and
					// gives them value_01 act.
					buff.value_01 = hit.getSpell("warcry").value_02 * hit.Speed;
					buff.value_02 = hit.getSpell("warcry").value_03;
					targets[i].setAct(targets[i].getAct() + hit.getSpell("warcry").value_01);
					battleField.playEffect(MonoBattleField.EFFECT_POWER, targets[i].character.getEffectWorld(), (i == targets.Count - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
				}
				battleState = STATE_ANIMATING;
				while(battleState == STATE_ANIMATING){ yield return null; }
			}
		}
		
		if(hit.hasSpell("protect")){
			List<RoleProperty> targets = new List<RoleProperty>();
			for(int i = 0; i < monsters.Count; ++i){
				if(monsters[i].CurrentHP >= 1.0f){
					targets.Add(monsters[i]);
				}
			}
			if(targets.Count > 0){
				battleUI.monsterSkillCast(hit.character, "protect", false, null);
				yield return new WaitForSeconds(1.0f);
				battleField.faceToCenter();
				yield return new WaitForSeconds(0.5f);
				hit.character.ChangeAction("Cast", 1);
				for(int i = 0; i < targets.Count; ++i){
					BuffProperty buff;
					if(targets[i].hasBuff("protect")){
						buff = targets[i].getBuff("protect");
					}
					else{
						buff = new BuffProperty();
						buff.key = "protect";
						yield return StartCoroutine(roleAddBuff(targets[i], buff, string.Empty, true));
					}
					// Protect refreshes turns to value_02 and stacks value_01 times the dead
					// monster's Defence.
					buff.turns = (int)hit.getSpell("protect").value_02;
					buff.value_01 += hit.getSpell("protect").value_01 * hit.Defence;
					battleField.playEffect(MonoBattleField.EFFECT_POWER, targets[i].character.getEffectWorld(), (i == targets.Count - 1)? CCCallFunc.Create(base.gameObject, "setState", battleState) : null);
				}
				battleState = STATE_ANIMATING;
				while(battleState == STATE_ANIMATING){ yield return null; }
			}
		}

		// Share links that point to the dead monster are removed, along with any share buff on the
		// dead monster itself.
		if(hit.hasSpell("share")){
			for(int i = 0; i < monsters.Count; ++i){
				if(monsters[i].CurrentHP >= 1.0f && monsters[i].hasBuff("share") && monsters[i].getBuff("share").caster == hit){
					yield return StartCoroutine(roleRemoveBuff(monsters[i], "share"));
				}
			}
		}

		if(hit.hasBuff("share")){
			yield return StartCoroutine(roleRemoveBuff(hit, "share"));
		}
	}

	/// <summary>
	/// Adds the buff. For the player it plays and awaits a UI animation: a spell-to-buff animation
	/// when fromSpellKey is empty, otherwise a buff effect from that spell. Monsters only update
	/// their info display, with no wait.
	/// </summary>
	IEnumerator roleAddBuff(RoleProperty role, BuffProperty buff, string fromSpellKey = "", bool isPositive = true)
	{
		role.addBuff(buff);
		if(role == player){
			bool isSpellToBuff = string.IsNullOrEmpty(fromSpellKey);
			CCCallFunc callback = CCCallFunc.Create(base.gameObject, "setState", battleState);
			if(isSpellToBuff){
				battleUI.spellToBuff(buff.key, callback);
			}
			else{
				battleUI.addBuffEffect(fromSpellKey, buff.key, isPositive, callback);
			}
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
		}
		else{
			role.character.info.addBuff(buff, fromSpellKey);
		}
	}

	/// <summary>
	/// Removes the buff. Only the player's removal plays and awaits a UI animation.
	/// </summary>
	IEnumerator roleRemoveBuff(RoleProperty role, string key)
	{
		role.removeBuff(key);
		if(role == player){
			battleUI.buffRemove(key, CCCallFunc.Create(base.gameObject, "setState", battleState));
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
		}
	}

	/// <summary>
	/// Plays the buff-trigger animation for the player only; for monsters it returns immediately.
	/// </summary>
	IEnumerator roleCastBuff(RoleProperty role, string key)
	{
		if(role == player){
			battleUI.buffCast(key, CCCallFunc.Create(base.gameObject, "setState", battleState));
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
		}
	}

	/// <summary>
	/// Plays the cast animation and waits for its effect. Positive casts show a power effect at the
	/// role. Negative ones show a warning screen and a spell effect 1.8 units in front of the
	/// camera.
	/// </summary>
	IEnumerator roleCastAction(RoleProperty role, bool isPositive = true)
	{
		if(role.character != null){
			role.character.ChangeAction("Cast", 1);
			int effect = 0;
			Vector3 position = Vector3.zero;
			if(isPositive){
				effect = MonoBattleField.EFFECT_POWER;
				position = role.character.getEffectWorld();
			}
			else{
				battleUI.playScreenEffect(MonoBattleUI.EFFECT_WARNING, 0.2f, 2);
				effect = MonoBattleField.EFFECT_SPELL;
				position = worldCamera.transform.TransformPoint(new Vector3(0, 0, 1.8f));
			}
			
			battleField.playEffect(effect, position, CCCallFunc.Create(base.gameObject, "setState", battleState));
			
			battleState = STATE_ANIMATING;
			while(battleState == STATE_ANIMATING){ yield return null; }
		}
	}
	
	/// <summary>
	/// Called by the cube UI with the chosen spells. It builds the player tactic against the aimed
	/// monster, hides turn UI, and sets TACTICS_START after 0.5 s in ANIMATING.
	/// </summary>
	void onPlayerMakeTactics(string[] spells)
	{
		roleTactics = new Tactics();
		roleTactics.attack = player;
		roleTactics.target = aimSelectChara.master;
		roleTactics.spells = spells;
		
		battleField.playerTurnEnd();
		aimTask.gameObject.SetActive(false);
		battleState = STATE_ANIMATING;
		CocosAction.RunAction(base.gameObject, CCSequence.Create(
			CCDelayTime.Create(0.5f),
			CCCallFunc.Create(base.gameObject, "setState", STATE_TACTICS_START)
		));
	}

	/// <summary>
	/// True only when a monster's current tactic leads with the given spell key.
	/// </summary>
	bool isMonsterSkill(string spellKey, RoleProperty atk){
		if(atk == player){
			return false;
		}
		return roleTactics.spells[0] == spellKey;
	}

	/// <summary>
	/// One action: who acts, whom it targets, and the spell keys in the order they are applied.
	/// </summary>
	public class Tactics {
		public RoleProperty attack;
		public RoleProperty target;
		public string[] spells;
	}
}
