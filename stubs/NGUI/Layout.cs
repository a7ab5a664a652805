// A small replacement for NGUI 3's layout parts (UIGrid, UITable, UIScrollView), written for this project
// from its callers: grids and tables place their children on Reposition, a scroll view moves its panel.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer {
	public float cellWidth = 200f;

	// The active children of a grid or table, in order.
	internal static List<Transform> ActiveChildren(Transform parent) {
		List<Transform> l = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++) {
			Transform t = parent.GetChild(i);
			if (t.gameObject.activeSelf) l.Add(t);
		}
		return l;
	}

	// The index-th child laid out.
	public Transform GetChild(int index) {
		List<Transform> l = ActiveChildren(transform);
		return index < l.Count ? l[index] : null;
	}

	void Start() { Reposition(); }

	// One row, left to right, cellWidth apart.
	public void Reposition() {
		List<Transform> l = ActiveChildren(transform);
		for (int i = 0; i < l.Count; i++) l[i].localPosition = new Vector3(cellWidth * i, 0f, l[i].localPosition.z);
	}
}

public class UITable : UIWidgetContainer {
	void Start() { Reposition(); }

	// One row, left to right; each cell is as wide as its child's widget.
	public void Reposition() {
		float x = 0f;
		foreach (Transform t in UIGrid.ActiveChildren(transform)) {
			t.localPosition = new Vector3(x, 0f, t.localPosition.z);
			UIWidget w = t.GetComponent<UIWidget>();
			if (w != null) x += w.width;
		}
	}
}

public class UIScrollView : MonoBehaviour {
	bool mHasStart;
	Vector3 mStartPos;
	Vector2 mStartOffset;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Awake() { Keep(); }

	void Keep() {
		if (mHasStart) return;
		mHasStart = true;
		mStartPos = transform.localPosition;
		UIPanel p = panel;
		if (p != null) mStartOffset = p.clipOffset;
	}

	// Moves the content by the given amount: the panel's transform moves, its clip region stays.
	public void MoveRelative(Vector3 relative) {
		Keep();
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
	}

	// Scrolls back to where the content started.
	public void ResetPosition() {
		Keep();
		MoveRelative(mStartPos - transform.localPosition);
		UIPanel p = panel;
		if (p != null) p.clipOffset = mStartOffset;
	}
}
