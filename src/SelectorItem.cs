using UnityEngine;

/// <summary>
/// One tab of a SelectorWidget; tapping it selects it.
/// </summary>
public class SelectorItem : MonoBehaviour {
	public int index;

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
