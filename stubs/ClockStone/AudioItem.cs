// Stand-in for ClockStone Audio Toolkit's AudioItem and AudioSubItem (plain: every audio id names an item with one blank placeholder clip).
using UnityEngine;

public class AudioItem
{
	public string Name;
	public AudioSubItem[] subItems;
	public int _lastChosen = -1;

	internal AudioItem(string name)
	{
		Name = name;
		subItems = new AudioSubItem[] { new AudioSubItem(name) };
	}
}

public class AudioSubItem
{
	public AudioClip Clip;

	internal AudioSubItem(string name)
	{
		Clip = new AudioClip();
		Clip.name = name;
	}
}
