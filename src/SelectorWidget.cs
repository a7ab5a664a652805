using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of tabs: one of the Selections is selected at a time, and the mark sits on it. No tab can be
/// selected while a switch animation runs (IsSwitching above 0).
/// </summary>
public class SelectorWidget : MonoBehaviour {
	public SelectorItem[] Selections;
	public Transform mark;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[HideInInspector]
	public SelectorItem selectedItem;
	[HideInInspector]
	public int IsSwitching = 0;

	void Start() {
		if(selectedItem == null && Selections.Length > 0) {
			OnItemSelect(0);
		}
	}

	public void OnItemSelect(int index) {
		if(!enabled || IsSwitching > 0 || index < 0 || index >= Selections.Length) { return; }
		if(selectedItem == Selections[index]) { return; }
		selectedItem = Selections[index];
		EventDelegate.Execute(selectedItem.onSelect);
		ResetPosition();
		EventDelegate.Execute(onChange);
	}

	/// <summary>
	/// Puts the mark back on the selected tab, after the row has been moved or scaled.
	/// </summary>
	public void ResetPosition() {
		if(selectedItem != null && mark != null) {
			mark.position = selectedItem.transform.position;
		}
	}
}
