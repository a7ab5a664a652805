using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One tab of a SelectorWidget; tapping it selects it, and its onSelect list runs.
/// </summary>
public class SelectorItem : MonoBehaviour {
	public int index;
	public List<EventDelegate> onSelect = new List<EventDelegate>();

	void OnClick() {
		SelectThis();
	}

	public void SelectThis() {
		SelectThis(index);
	}

	public void SelectThis(int itemIndex) {
		SelectorWidget selector = GetComponentInParent<SelectorWidget>();
		if(selector != null) {
			selector.OnItemSelect(itemIndex);
		}
	}
}
