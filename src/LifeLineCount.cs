/*
 * Serializable entry for one held lifeline, stored in the saved list.
 */
using UnityEngine;

[System.Serializable]
public class LifeLineCount{
	public LifeLineType LifeLine { get; set; }
}
