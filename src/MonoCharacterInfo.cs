/*
 * Shows a floating HP/act bar and a list of buff labels for one MonoCharacter on the NGUI layer.
 * Each frame, Update projects the character's bar point from the battle world camera into UI
 * space, updates the fill amounts and rewrites every buff label. Buff rows come from a pool built
 * in Start from buffItemPrototype. addBuff and removeBuff take rows out of that pool or put them
 * back, then restack the rows still in use.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoCharacterInfo : MonoBehaviour
{
    public UIWidget rootWidget;
    public UISprite hpValueSprite;
    public UISprite actValueSprite;
    public MonoBuffItem buffItemPrototype;

    private MonoCharacter character;
    /// <summary>
    /// Created in Start; addBuff and removeBuff use it, so they need Start to have run.
    /// </summary>
    private GGameObjectPool buffPool;

    public MonoCharacter getCharacter()
    {
        return character;
    }

    public void setCharacter(MonoCharacter character)
    {
        this.character = character;
    }

    public void hideCharacter(bool isHide)
    {
        // Stopping running actions first keeps an earlier fade from fighting the new one. The
        // object is activated so that the fade can run even when hiding.
        CocosAction.StopAllActions(gameObject);
        gameObject.SetActive(true);

        if (isHide)
        {
            rootWidget.alpha = 1;
            // Hiding fades alpha from 1 to 0 over 0.4 seconds, then deactivates the object.
            CocosAction.RunAction(gameObject, CCSequence.Create(new CCFiniteTimeAction[] {
                CCNGUIAlphaTo.Create(0.4f, rootWidget, 1f, 0f),
                CCSetActive.Create(gameObject, false),
            }));
        }
        else
        {
            rootWidget.alpha = 0;
            CocosAction.RunAction(gameObject, CCNGUIAlphaTo.Create(0.4f, rootWidget, 0f, 1f));
        }
    }

    public void addBuff(BuffProperty buff, string spellKey)
    {
        MonoBuffItem item = buffPool.getObject().GetComponent<MonoBuffItem>();
        item.buff = buff;
        item.buffKey = buff.key;
        item.fromSpellKey = spellKey;

        // The label is written first, then every row in use is restacked.
        refreshBuffInfo(item);
        refreshBuffPosition();
    }

    public void removeBuff(string key)
    {
        List<GameObject> objs = buffPool.getUsingObjs();
        for (int i = 0; i < objs.Count; i++)
        {
            // Only the first row with a matching key is recycled, so duplicate keys need one call
            // each.
            if (objs[i].GetComponent<MonoBuffItem>().buffKey == key)
            {
                buffPool.recycle(objs[i]);
                break;
            }
        }

        refreshBuffPosition();
    }

    public void removeAllBuffs()
    {
        buffPool.recycleAll();
    }

    private void refreshBuffPosition()
    {
        List<GameObject> objs = buffPool.getUsingObjs();
        for (int i = 0; i < objs.Count; i++)
        {
            // Rows stack downward 28 units apart, starting at -35: indexes 0, 1 and 2 sit at -35,
            // -63 and -91, in the pool's in-use order.
            objs[i].transform.localPosition = new Vector3(0, -35 - i * 28, 0);
        }
    }

    private void refreshBuffInfos()
    {
        List<GameObject> objs = buffPool.getUsingObjs();
        for (int i = 0; i < objs.Count; i++)
        {
            refreshBuffInfo(objs[i].GetComponent<MonoBuffItem>());
        }
    }

    private void refreshBuffInfo(MonoBuffItem item)
    {
        BuffProperty buff = item.buff;
        // A buff from a spell shows that spell's SecondName; otherwise the spell data under the
        // buff's own key supplies Name.
        bool isFromSpell = !string.IsNullOrEmpty(item.fromSpellKey);

        SpellData spell = GameSystem.GetSpellData(isFromSpell ? item.fromSpellKey : buff.key);
        string name = isFromSpell ? spell.SecondName : spell.Name;
        string value = string.Empty;
        switch (buff.key)
        {
            case "freeze_buff":
                // Shows one truncated decimal: 2.37 gives 2, and (int)23.7 % 10 gives 3, so the
                // text is 2.3.
                value = ((int)buff.value_01) + "." + ((int)(buff.value_01 * 10) % 10);
                break;
            case "absorb":
                value = ((int)buff.value_03).ToString();
                break;
            case "absorb_buff":
                value = ((int)buff.value_01).ToString();
                break;
            case "share":
                value = ((int)buff.value_02).ToString();
                break;
            case "hamstring":
                value = ((int)buff.value_02).ToString();
                break;
            case "multiple":
                value = ((int)buff.value_01).ToString();
                break;
            case "indomitable":
                value = ((int)buff.value_02).ToString();
                break;
            case "invincible":
                value = ((int)buff.value_01).ToString();
                break;
            case "warcry":
                value = ((int)buff.value_02) + "." + ((int)(buff.value_02 * 10) % 10);
                break;
            case "support":
                // Shows the value as a whole percent of the ACT_TIME setting: a value of 50 with
                // ACT_TIME 200 gives 25%.
                int percent = (int)(buff.value_01 / GameSystem.GetSetting("ACT_TIME") * 100);
                value = percent + "%";
                break;
            case "eternal":
                // Leaves value empty, so only the name is shown.
                break;
            case "break_buff":
                value = ((int)buff.value_01).ToString();
                break;
            default:
                // Other buffs show their remaining turns, or nothing when turns is zero or less.
                value = buff.turns > 0 ? buff.turns.ToString() : string.Empty;
                break;
        }
        // Non-empty values get a leading space and green NGUI color markup closed by [-].
        value = string.IsNullOrEmpty(value) ? string.Empty : " [00FF00]" + value + "[-]";
        item.buffLabel.text = name + value;
    }

    //*****************************************
    // Implements

    private void Start()
    {
        if(buffPool == null)
            buffPool = GGameObjectPool.CreatePrototypeUsual(buffItemPrototype.gameObject);
    }

    private void Update()
    {
        if (!gameObject.activeSelf || character == null) return;

        Vector3 worldPos = character.getBarWorld();
        // The point goes from world to screen through the battle camera, then from screen to world
        // through the UI camera, so the bar follows the character on screen.
        worldPos = MonoBattle.Battle.battleUI.worldCamera.WorldToScreenPoint(worldPos);
        worldPos = MonoBattle.Battle.battleUI.uiCamera.ScreenToWorldPoint(worldPos);
        transform.position = worldPos;

        hpValueSprite.fillAmount = character.master.HPRange;
        actValueSprite.fillAmount = character.master.getAct();

        // Labels are rewritten every frame so that changing buff values and turns stay current.
        refreshBuffInfos();
    }
}
