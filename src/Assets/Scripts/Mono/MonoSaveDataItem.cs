/*
 * Fills one save-slot row from a SaveData: setData keeps the data in saveDataTemp, writes
 * localized captions through GameSystem.GetText and copies the player's level, spell count and
 * stats into the value labels.
 */
using UnityEngine;

public class MonoSaveDataItem : MonoBehaviour 
{
	public UIWidget rootWidget;
	public UIButton itemButton;
	public UILabel dateLabel;
	public UILabel lvLabel;
	public UILabel lvValueLabel;
	public UILabel spellLabel;
	public UILabel spellValueLabel;
	public UILabel hpTextLabel;
	public UILabel hpValueLabel;
	public UILabel atkTextLabel;
	public UILabel atkValueLabel;
	public UILabel defTextLabel;
	public UILabel defValueLabel;
	public UILabel spdTextLabel;
	public UILabel spdValueLabel;
	
	[HideInInspector]
	public int itemIndex;
	
	public SaveData saveDataTemp;
	
	public void setData(SaveData saveData)
	{
		saveDataTemp = saveData;
		
		// An unsaved slot shows localized text instead of a timestamp, but the value labels below
		// are still filled from its player.
		dateLabel.text = saveData.isSaved() ? saveData.timeStamp : GameSystem.GetText("TEXT_DATA_NOT_USE");
		lvLabel.text = GameSystem.GetText("TEXT_LEVEL");
		spellLabel.text = GameSystem.GetText("TEXT_SPELL");
		hpTextLabel.text = GameSystem.GetText("TEXT_HP");
		atkTextLabel.text = GameSystem.GetText("TEXT_ATTACK");
		defTextLabel.text = GameSystem.GetText("TEXT_DEFENCE");
		spdTextLabel.text = GameSystem.GetText("TEXT_SPEED");
		
		lvValueLabel.text = saveData.player.TalentLevel.ToString();
		// The count is shown over a fixed 35, e.g. 12 spells gives "12/35".
		spellValueLabel.text = saveData.player.getAllSpells().Count + "/35";
		// The cast truncates toward zero, so a value of 120.9 shows as 120.
		hpValueLabel.text = ((int) saveData.player.MaxHP).ToString();
		atkValueLabel.text = ((int) saveData.player.Attack).ToString();
		defValueLabel.text = ((int) saveData.player.Defence).ToString();
		spdValueLabel.text = ((int) saveData.player.Speed).ToString();
	}
}
