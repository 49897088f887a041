/*
 * Holds one battle role's runtime state: stats built from GameSystem role data plus talent bonuses
 * and active buffs, health kept as a fraction, an action gauge, talents, spells, cooldowns and
 * active skills. MaxHP, Attack, Defence and Speed are recomputed from the buff table on every
 * read, so adding or removing a buff changes them at once. reset rebuilds the talent bonuses and
 * the skill list and refills HP, so talents count toward stats only after it runs. updateAct
 * advances the gauge by Time.deltaTime scaled by Speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoleProperty
{
	/// <summary>
	/// May be null; when set, removeBuff also forwards the removal to character.info.
	/// </summary>
	public MonoCharacter character;
	
	private int roleSerial;
	
	public RoleProperty(int serial)
	{
		this.roleSerial=serial;
		this.buffTable=new Dictionary<string,BuffProperty>();
		this.spellList=new List<string>();
		this.spellCDTable=new Dictionary<string,int>();
		this.talentList=new List<string>();
		
		// Talent bonuses are still zero and no buffs exist yet, so this is the role data's hp; the
		// setter stores 1, so the role starts at full health.
		this.CurrentHP=MaxHP;
	}
	
	/// <summary>
	/// Rebuilds all derived state from talentList: clears buffs, zeroes talent bonuses, re-adds
	/// skills and refills HP and empties the gauge.
	/// </summary>
	public void reset()
	{
		this.buffTable.Clear();
		this._talentHP=0;
		this._talentAtk=0;
		this._talentDef=0;
		this._talentSpd=0;
		
		if(skillList!=null)
			this.skillList.Clear();
		// "remove" is added before any talent skill, so after reset the skill list is never empty.
		addSkill(new ActiveSkill("remove"));
		
		// Unmatched keys add nothing. Example: pro_atk with value_01 5 and pro_atk_def with 3 give
		// _talentAtk 8 and _talentDef 3.
		for(int i=0;i<talentList.Count;i++)
		{
			TalentData talent=this.getTalent(talentList[i]);
			
			switch(talent.key)
			{
			case "pro_atk":_talentAtk+=talent.value_01;break;
			case "pro_def":_talentDef+=talent.value_01;break;
			case "pro_spd":_talentSpd+=talent.value_01;break;
			case "pro_hp":_talentHP+=talent.value_01;break;
			case "pro_atk_def":_talentAtk+=talent.value_01;_talentDef+=talent.value_01;break;
			case "pro_def_spd":_talentDef+=talent.value_01;_talentSpd+=talent.value_01;break;
			case "pro_spd_hp":_talentSpd+=talent.value_01;_talentHP+=talent.value_01;break;
			case "pro_hp_atk":_talentHP+=talent.value_01;_talentAtk+=talent.value_01;break;
			case "pro_atk_spd":_talentAtk+=talent.value_01;_talentSpd+=talent.value_01;break;
			case "pro_def_hp":_talentDef+=talent.value_01;_talentHP+=talent.value_01;break;
			case "summon_earth":
			case "summon_water":
			case "summon_fire":
			case "summon_wind":
			case "resonance_fire_earth":
			case "resonance_earth_wind":
			case "resonance_wind_water":
			case "resonance_water_fire":
			case "resonance_fire_wind":
			case "resonance_earth_water":
				addSkill(new ActiveSkill(talent.key));
				break;
			}
		}
		
		this.CurrentHP=MaxHP;
		
		this.resetAct();
	}
	
	public int Serial{get{return this.roleSerial;}}
	
	public RoleData Data{get{return GameSystem.GetRoleData(Serial);}}
	
	public Element elementHit //表示做为防守方的属性
	{
		get
		{
			Element elem=GameSystem.GetRoleData(roleSerial).element;
			// A Void role is replaced by the element rather than OR'd, so a Void role with an
			// earth buff becomes exactly Earth.
			if(this.hasBuff("earth"))elem=(elem==Element.Void)?Element.Earth:(elem|Element.Earth);
			if(this.hasBuff("water"))elem=(elem==Element.Void)?Element.Water:(elem|Element.Water);
			if(this.hasBuff("fire"))elem=(elem==Element.Void)?Element.Fire:(elem|Element.Fire);
			if(this.hasBuff("wind"))elem=(elem==Element.Void)?Element.Wind:(elem|Element.Wind);
			return elem;
		}
	}
	
	public Element elementAtk //表示做为攻击方的属性
	{
		get
		{
			Element elem=GameSystem.GetRoleData(roleSerial).element;
			// Unlike elementHit, the "*_buff" variants also count here, so they affect only
			// outgoing hits.
			if(this.hasBuff("earth")||this.hasBuff("earth_buff"))elem=(elem==Element.Void)?Element.Earth:(elem|Element.Earth);
			if(this.hasBuff("water")||this.hasBuff("water_buff"))elem=(elem==Element.Void)?Element.Water:(elem|Element.Water);
			if(this.hasBuff("fire")||this.hasBuff("fire_buff"))elem=(elem==Element.Void)?Element.Fire:(elem|Element.Fire);
			if(this.hasBuff("wind")||this.hasBuff("wind_buff"))elem=(elem==Element.Void)?Element.Wind:(elem|Element.Wind);
			return elem;
		}
	}
	
	
	/// <summary>
	/// Fraction of MaxHP from 0 to 1, so health scales when MaxHP changes.
	/// </summary>
	private float _currentHP;
	
	public float CurrentHP//返回的是绝对值，内部计算时hpRange除外，使用的是相对值
	{
		// Example: _currentHP 0.5 with MaxHP 200 reads 100; if a buff lifts MaxHP to 300 it reads
		// 150.
		get{return _currentHP*MaxHP;}
		set
		{
			// Setting 50 with MaxHP 200 stores 0.25; any value at or above MaxHP stores 1, and
			// negatives store 0.
			if(value<0)_currentHP=0;
			else if(value>=MaxHP)_currentHP=1;
			else _currentHP=value/MaxHP;
		}
	}
	
	public float MaxHP
	{
		get
		{
			// The flag makes the nested reads of all four stats skip this block and return their
			// plain values, so there is no endless recursion; it is cleared before returning.
			if(hasBuff("increase")&&!getBuff("increase").flag)
			{
				getBuff("increase").flag=true;
				
				float a=MaxHP;
				float b=Attack;
				float c=Defence;
				float d=Speed;
				
				getBuff("increase").flag=false;
				
				//这里有个误区，这个buff无负面效果，有正面效果
				//考虑了这个buff后，不能以数值的名义存在，
				//换言之，如果有增幅的buff，那么攻防速只有一种属性得到buff
				//如果只想是hp的话，那么atk def和speed就都能增幅
				
				if(hasTalent("increase"))return Mathf.Max (a,b,c,d);
				
				// Each stat's getter uses different strict and non-strict comparisons, so ties
				// favour one stat; with all four equal only Defence is raised. Example: HP 100,
				// Atk 150, Def 120, Spd 130 makes MaxHP read 150.
				if(a<c && a<=b && a <=d)return Mathf.Max(c,b,d);
				
				return a;
			}
			
			
			float baseHP=this.baseHPValue;
			float result=baseHP;
			if(hasBuff("growing_buff")) result+=getBuff("growing_buff").value_01;
			// tough is a fraction of base HP; growing_buff and strong add flat amounts.
			if(hasBuff("tough")) result+=this.getBuff("tough").value_01*baseHP;
			if(hasBuff("strong")) result+=this.getBuff("strong").value_03;
			return result;
		}
	}
	
	private float baseHP
	{
		get{return GameSystem.GetRoleData(roleSerial).hp+_talentHP;}
	}
	
	public float baseHPValue
	{
		get
		{
			if(hasBuff("transform"))
			{
				// value_01 picks which raw base stat stands in; index 3 keeps every stat as is,
				// and values outside 0 to 3 also fall back to the own base.
				switch((int)getBuff("transform").value_01)
				{
				case 0:return this.baseDef;
				case 1:return this.baseSpd;
				case 2:return this.baseAtk;
				case 3:return this.baseHP;
				default:break;
				}
			}
			return this.baseHP;
		}
	}
	
	/// <summary>
	/// Raw 0 to 1 fraction, unlike CurrentHP.
	/// </summary>
	public float HPRange
	{get{return this._currentHP;}}
	
	
	
	public float Attack
	{
		get
		{
			if(hasBuff("increase")&&!getBuff("increase").flag)
			{
				getBuff("increase").flag=true;
				
				float a=MaxHP;
				float b=Attack;
				float c=Defence;
				float d=Speed;
				
				getBuff("increase").flag=false;
				
				//这里有个误区，这个buff无负面效果，有正面效果
				//考虑了这个buff后，不能以数值的名义存在，
				//换言之，如果有增幅的buff，那么攻防速只有一种属性得到buff
				//如果只想是hp的话，那么atk def和speed就都能增幅
				
				if(hasTalent("increase"))return Mathf.Max (a,b,c,d);
				
				if(b<a && b<c && b<=d)return Mathf.Max(a,c,d);
				
				return b;
			}
			
			// Percentage buffs scale baseAtk rather than the running total, so they don't compound
			// with each other.
			float baseAtk=this.baseAtkValue;
			float result=baseAtk;
			// Defence subtracts value_01 times base defence, so assault moves defence into attack,
			// scaled again by value_02.
			if(hasBuff("assault")) result+=this.getBuff("assault").value_01*this.baseDefValue*this.getBuff("assault").value_02;
			if(hasBuff("spread")) result-=this.getBuff("spread").value_03;
			// prepare_buff adds attack only with the prepare talent, while Defence counts it
			// without that check.
			if(hasBuff("prepare_buff")&&hasTalent("prepare")) result+=this.getBuff("prepare_buff").value_01;
			if(hasBuff("berserk")) result+=this.getBuff("berserk").value_01*baseAtk;
			if(hasBuff("growing_buff")) result+=this.getBuff("growing_buff").value_02;
			if(hasBuff("immolation")) result+=this.getBuff("immolation").value_02*this.getBuff("immolation").value_03;
			if(hasBuff("signal")) result+=getBuff("signal").value_01;
			if(hasBuff("multiple")) result+=this.getBuff("multiple").value_01*this.getBuff("multiple").value_02 * baseAtk;
			
			// Attack never goes below 0.
			return Mathf.Max(0,result);
		}
	}
	
	private float baseAtk
	{
		get{return GameSystem.GetRoleData(roleSerial).atk+_talentAtk;}
	}
	
	public float baseAtkValue
	{
		get
		{
			if(hasBuff("transform"))
			{
				switch((int)getBuff("transform").value_01)
				{
				case 0:return this.baseHP;
				case 1:return this.baseDef;
				case 2:return this.baseSpd;
				case 3:return this.baseAtk;
				default:break;
				}
			}
			return this.baseAtk;
		}
	}
	
	
	
	public float Defence
	{
		get
		{
			if(hasBuff("increase")&&!getBuff("increase").flag)
			{
				getBuff("increase").flag=true;
				
				float a=MaxHP;
				float b=Attack;
				float c=Defence;
				float d=Speed;
				
				getBuff("increase").flag=false;
				
				//这里有个误区，这个buff无负面效果，有正面效果
				//考虑了这个buff后，不能以数值的名义存在，
				//换言之，如果有增幅的buff，那么攻防速只有一种属性得到buff
				//如果只想是hp的话，那么atk def和speed就都能增幅
				
				if(hasTalent("increase"))return Mathf.Max (a,b,c,d);
				
				if(c<=a && c<=b && c<=d)return Mathf.Max(a,b,d);
				
				return c;
			}
			
			float baseDef=this.baseDefValue;
			float result=baseDef;
			if(hasBuff("armor")) result+=getBuff("armor").value_01*baseDef;
			if(hasBuff("break_buff")) result-=getBuff("break_buff").value_01;
			if(hasBuff("prepare_buff")) result+=this.getBuff("prepare_buff").value_01;
			if(hasBuff("assault")) result-=this.getBuff("assault").value_01* baseDef;
			if(hasBuff("growing_buff")) result+=this.getBuff("growing_buff").value_02;
			if(hasBuff("earth")) result+=this.getBuff("earth").value_02;
			if(hasBuff("powDef")) result+=this.getBuff("powDef").value_01*baseDef;
			if(hasBuff("corrosion_buff")) result-=this.getBuff("corrosion_buff").value_01;
			if(hasBuff("protect")) result+=this.getBuff("protect").value_01;
			// burning multiplies the running total, so it also shrinks every bonus added above it
			// but not struggle_buff below.
			if(hasBuff("burning_buff")) result*=(1-this.getBuff("burning_buff").value_02);
			// InverseLerp maps HPRange 0.1 to 1 onto 0 to 1, clamped. Example: value_01 0,
			// value_02 0.5, HPRange 0.55 gives t 0.5, adding 0.25 times base defence.
			if(hasBuff("struggle_buff")) result+=Mathf.Lerp(getBuff("struggle_buff").value_02,getBuff("struggle_buff").value_01,Mathf.InverseLerp(0.1f,1.0f,HPRange))*baseDef;
			
			return Mathf.Max(0,result);
		}
	}
	
	private float baseDef
	{
		get{return GameSystem.GetRoleData(roleSerial).def+_talentDef;}
	}
	
	public float baseDefValue
	{
		get
		{
			if(hasBuff("transform"))
			{
				switch((int)getBuff("transform").value_01)
				{
				case 0:return this.baseSpd;
				case 1:return this.baseAtk;
				case 2:return this.baseHP;
				case 3:return this.baseDef;
				default:break;
				}
			}
			return this.baseDef;
		}
	}
	
	public float Speed
	{
		get
		{
			if(hasBuff("increase")&&!getBuff("increase").flag)
			{
				getBuff("increase").flag=true;
				
				float a=MaxHP;
				float b=Attack;
				float c=Defence;
				float d=Speed;
				
				getBuff("increase").flag=false;
				
				//这里有个误区，这个buff无负面效果，有正面效果
				//考虑了这个buff后，不能以数值的名义存在，
				//换言之，如果有增幅的buff，那么攻防速只有一种属性得到buff
				//如果只想是hp的话，那么atk def和speed就都能增幅
				
				if(hasTalent("increase"))return Mathf.Max (a,b,c,d);
				
				if(d<a && d<b && d<c)return Mathf.Max(a,b,c);
				
				return d;
			}
			
			float baseSpd=this.baseSpdValue;
			float result=baseSpd;
			if(hasBuff("slow_buff")) result-=this.getBuff("slow_buff").value_01;
			if(hasBuff("prepare_buff")&&hasTalent("prepare")) result+=this.getBuff("prepare_buff").value_01;
			if(hasBuff("sneak_buff")) result-=this.getBuff("sneak_buff").value_01*baseSpd;
			if(hasBuff("growing_buff")) result+=getBuff("growing_buff").value_02;
			if(hasBuff("haste")) result+=this.getBuff("haste").value_01*baseSpd;
			if(hasBuff("struggle_buff")) result+=Mathf.Lerp(getBuff("struggle_buff").value_02,getBuff("struggle_buff").value_01,Mathf.InverseLerp(0.1f,1.0f,HPRange))*baseSpd;
			if(hasBuff("hamstring")) result-=getBuff("hamstring").value_01*baseSpd;
			if(hasBuff("shackles")) result-=getBuff("shackles").value_01;
			if(hasBuff("warcry")) result+=this.getBuff("warcry").value_01;
			
			// Speed is floored at 10, which also keeps updateAct's scaled speed at 0.1 or more.
			return Mathf.Max(10,result);
		}
	}
	
	private float baseSpd
	{
		get{return GameSystem.GetRoleData(roleSerial).spd+_talentSpd;}
	}
	
	public float baseSpdValue
	{
		get
		{
			if(hasBuff("transform"))
			{
				switch((int)getBuff("transform").value_01)
				{
				case 0:return this.baseAtk;
				case 1:return this.baseHP;
				case 2:return this.baseDef;
				case 3:return this.baseSpd;
				default:break;
				}
			}
			return this.baseSpd;
		}
	}

	
	
//~~ BUFF ~~
	Dictionary<string,BuffProperty> buffTable;
	
	/// <summary>
	/// Stores the object itself, so later changes to it, such as the freeze countdown, act on the
	/// table entry.
	/// </summary>
	public void addBuff(BuffProperty buff)
	{
		if(this.buffTable.ContainsKey(buff.key))
		{
			buffTable[buff.key]=buff;
		}
		else
		{
			this.buffTable.Add(buff.key,buff);
		}
	}
	
	
	public BuffProperty getBuff(string key)
	{
		// Dictionary indexer throws when the key is absent, so callers check hasBuff first.
		return this.buffTable[key];
	}
	
	public void removeBuff(string key)
	{
		this.buffTable.Remove(key);
		// Only this path notifies character.info; removeAllBuffs and reset clear silently.
		if(this.character!=null)
			this.character.info.removeBuff(key);
	}
	
	public void removeAllBuffs()
	{
		this.buffTable.Clear();
	}
	
	public bool hasBuff(string key)
	{
		return this.buffTable.ContainsKey(key);
	}

	
	public string[] getBuffKeys()
	{
		// Returns a copy, so callers can remove buffs while walking it.
		return new List<string>(buffTable.Keys).ToArray();
	}
	
//~~ ACT ~~
	private float _actCount;
	
	public float getAct()
	{
		// _actCount is in ACT_TIME units; this returns the 0 to 1 fill fraction.
		return this._actCount/GameSystem.GetSetting("ACT_TIME");
	}
	
	public void setAct(float act)
	{
		this._actCount=Mathf.Clamp01(act)*GameSystem.GetSetting("ACT_TIME");
	}
	
	public void updateAct()
	{
		// A role with no health keeps its gauge frozen.
		if(CurrentHP<=0)return;
		
		float deltaTime=Time.deltaTime;
		
		// An empty gauge jumps to the spell's value_01 fraction.
		if(hasSpell("preemptive") && _actCount<=0)
		{
			setAct(getSpell("preemptive").value_01);
		}
		
		// Freeze consumes frame time first. Example: freeze 0.3, delta 0.5 removes the buff and
		// leaves 0.2 for the rest.
		if(hasBuff("freeze_buff"))
		{
			BuffProperty buff=getBuff("freeze_buff");
			if(buff.value_01>=deltaTime)
			{
				buff.value_01-=deltaTime;deltaTime=0;
			}
			else
			{
				deltaTime-=buff.value_01;
				buff.value_01=0;
			}
			
			if(buff.value_01<=0)
			{
				removeBuff("freeze_buff");
			}
		}
		
		// warcry
		if(hasBuff("warcry")){
			// Counts down with the time left after freezing, so frozen time does not shorten
			// warcry.
			getBuff("warcry").value_02-=deltaTime;
			if(getBuff("warcry").value_02 <= 0){
				removeBuff("warcry");
			}
		}
		
		// Speed 100 fills one ACT_TIME unit per second.
		float speed=Mathf.Max(this.Speed*0.01f,0.1f);
		
		if(hasBuff("support"))
		{
			BuffProperty buff=getBuff("support");
			// support absorbs gauge progress instead of time; leftover progress is turned back
			// into time by dividing by speed. Example: speed 1, support 0.2, delta 0.5 leaves 0.3
			// to add.
			if(buff.value_01>=deltaTime*speed)
			{
				buff.value_01-=deltaTime*speed;deltaTime=0;
			}
			else
			{
				deltaTime-=buff.value_01/speed;
				buff.value_01=0;
			}
			
			if(buff.value_01<=0)
			{
				removeBuff("support");
			}
		}
		
		this._actCount+=deltaTime*speed;
		
		float actTime=GameSystem.GetSetting("ACT_TIME");
		
		// Gauge is capped at ACT_TIME.
		if(_actCount>=actTime)
		{
			_actCount=actTime;
		}
	}
	
	public void resetAct(){this._actCount=0;}
	
//~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~ TALENT ~~
	
	private int _talentExp;
	private float _talentHP;
	private float _talentAtk;
	private float _talentDef;
	private float _talentSpd;
	
	public int TalentExp{
		get{return this._talentExp;}
		set{this._talentExp=value;}
	}
	
	/// <summary>
	/// Level is derived from experience on every read.
	/// </summary>
	public int TalentLevel{get{return GameSystem.GetLevel(_talentExp);}}
	
	private List<string> talentList;
	
	/// <summary>
	/// Returns the live list; additions show in hasTalent at once but change stats only after
	/// reset.
	/// </summary>
	public List<string> talents{
		get{return this.talentList;}
	}
	
	public bool hasTalent(string talentKey){
		return this.talentList.Contains(talentKey);
	}
	
	public TalentData getTalent(string talentKey){
		return GameSystem.GetTalentData(talentKey);
	}
//~~ SPELL ~~
	private List<string> spellList;
	/// <summary>
	/// Maps a spell key to its remaining cooldown count; presence means cooling down.
	/// </summary>
	private Dictionary<string,int> spellCDTable;
	
	private List<ActiveSkill> skillList;
	
	public void addSpell(string spellKey){
		this.spellList.Add(spellKey);
	}
	
	public bool hasSpell(string spellKey){
		return this.spellList.Contains(spellKey);
	}
	
	public List<string> getAllSpells()
	{
		return this.spellList;
	}
	
	public SpellData getSpell(string spellKey)
	{
		return GameSystem.GetSpellData(spellKey);	
	}
	
	public bool isSkillCDing(string spellKey)
	{
		return this.spellCDTable.ContainsKey(spellKey);
	}
	
	/// <summary>
	/// An existing cooldown is not overwritten or extended.
	/// </summary>
	public void setSkillCD(string spellKey,int cooldown)
	{
		if(!this.spellCDTable.ContainsKey(spellKey))
			this.spellCDTable.Add(spellKey,cooldown);
	}
	
	public void eraseSkillsOneCD()
	{
		// Keys are copied because the loop removes entries from the dictionary.
		List<string> keys=new List<string>(this.spellCDTable.Keys);
		for(int i=0;i<keys.Count;i++)
		{
			this.spellCDTable[keys[i]]--;
			// A cooldown of 2 is removed on the second call; zero or negative entries go on the
			// first.
			if(this.spellCDTable[keys[i]]<=0)
				this.spellCDTable.Remove(keys[i]);
		}
	}
	
	public void clearSkillsCD()
	{
		this.spellCDTable.Clear();
	}
	
	public void addSkill(ActiveSkill skill)
	{
		this.getAllSkills().Add(skill);
	}
	
	public List<ActiveSkill> getAllSkills()
	{
		// Created lazily because the constructor does not build it; addSkill goes through here.
		if(this.skillList==null)
			this.skillList=new List<ActiveSkill>();
		return this.skillList;
	}
}
