/*
 * Shows one saved talent layout as a toggle row: Start hooks the toggle so switching it on plays a
 * sound, and setItemData shows the layout's name, counts its entries into ten element buckets and
 * keeps the entries for getGraph.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoFavoriteItem : MonoBehaviour 
{
	private const int EARTH = 0;
	private const int WATER = 1;
	private const int FIRE = 2;
	private const int WIND = 3;

	private const int EARTH_FIRE = 4;
	private const int EARTH_WATER = 5;
	private const int EARTH_WIND = 6;
	private const int FIRE_WIND = 7;
	private const int WATER_FIRE = 8;
	private const int WATER_WIND = 9;


	public UIToggle toggle;
	public UILabel favoriteNameLabel;
	public UILabel[] talentValues;

	[HideInInspector]
	public int itemIndex;
	
	private List<string> graphList;
	
	private void Start()
	{
		EventDelegate tempEd = new EventDelegate(this, "onToggleSelected");
		// Passing the toggle as the delegate's parameter lets onToggleSelected tell on from off.
		tempEd.parameters[0].obj = toggle;
		EventDelegate.Add(toggle.onChange, tempEd);
	}
	
	private void onToggleSelected(UIToggle selection)
	{
		if(selection.value)
		{
			GAudio.PlaySFX("SFX/cursor7", false);
		}
	}
	
	public void setItemData(TalentGraph graphData)
	{
		favoriteNameLabel.text = graphData.name;

		// The list is reused and cleared, so entries from an earlier layout never carry over.
		if(graphList == null) graphList = new List<string>();
		graphList.Clear();
		int[] values = new int[talentValues.Length];
		for(int ti = 0; ti < graphData.graph.Count; ti++)
		{
			graphList.Add(graphData.graph[ti]);
			// The hundreds part picks the bucket, e.g. an entry of 305 gives 3 and counts toward
			// FIRE; results outside 1 to 10 are skipped, and buckets reach talentValues by index.
			int typeV = GUtil.ToInt(graphData.graph[ti])/100;
			switch(typeV)
			{
			case 1: values[EARTH] ++; break;
			case 2: values[WATER] ++; break;
			case 3: values[FIRE] ++; break;
			case 4: values[WIND] ++; break;
			case 9: values[EARTH_FIRE] ++; break;
			case 5: values[EARTH_WATER] ++; break;
			case 8: values[EARTH_WIND] ++; break;
			case 7: values[FIRE_WIND] ++; break;
			case 6: values[WATER_FIRE] ++; break;
			case 10: values[WATER_WIND] ++; break;
			default: break;
			}
		}
		for(int ti = 0; ti < talentValues.Length; ti++)
		{
			talentValues[ti].text = values[ti].ToString();
		}
	}
	
	public void setFavoriteName(string name)
	{
		favoriteNameLabel.text = name;
	}
	
	public string getFavoriteName()
	{
		return favoriteNameLabel.text;
	}
	
	public List<string> getGraph()
	{
		// Returns the live list itself, which is empty before setItemData runs.
		if(graphList == null) graphList = new List<string>();
		return graphList;
	}
}
