/*
 * Holds one controller's current axis and button readings. Init sizes the lists from Info and must
 * run before Update, which reads a flat array holding the axes first, then the buttons.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GIC_Controller {
	public ControllerInfo Info;
	public List<int> Axis;
	public List<int> Buttons;
	public int[] CopyValuesRaw;
	
	public GIC_Controller(){
	}

	public void Init() {
		Axis = new List<int>();
		Buttons = new List<int>();
		
		for(int a=0;a<Info.NumAxis;a++) Axis.Add(0);
		for(int a=0;a<Info.NumButtons;a++) Buttons.Add(0);
		CopyValuesRaw = new int[Axis.Count + Buttons.Count];
	}

	/// <summary>
	/// Flat indexes put axes first. With 2 axes and 3 buttons, index 1 gives 1, index 4 gives 2,
	/// and index 5 gives 0.
	/// </summary>
	public int GetTypeFromIndex(int index) {
		if(index < Info.NumAxis) return 1; //Axis
		if(index < Info.NumAxis + Info.NumButtons) return 2; //Button
		return 0; //Error
	}

	public void Update(int[] values) {
		int p=0;
		for(int a=0;a<Info.NumAxis;a++) Axis[a] = values[p++];
		for(int a=0;a<Info.NumButtons;a++) Buttons[a] = values[p++];
	}
}
