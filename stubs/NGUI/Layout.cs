// A small replacement for NGUI 3's layout parts (UIGrid, UITable, UIScrollView), written for this project
// from its callers: grids and tables place their children on Reposition, a scroll view moves its panel.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer {
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine;
	public float cellWidth = 200f, cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow;

	public bool sorted { get { return sorting == Sorting.Alphabetic; } set { sorting = value ? Sorting.Alphabetic : Sorting.None; } }

	// The children laid out, in layout order.
	public List<Transform> GetChildList() {
		List<Transform> l = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) l.Add(t);
		}
		if (sorting == Sorting.Alphabetic) l.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal) l.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical) l.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		return l;
	}

	public Transform GetChild(int index) {
		List<Transform> l = GetChildList();
		return index < l.Count ? l[index] : null;
	}

	void Start() { Reposition(); }

	void Update() {
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	// Rows left to right and top to bottom (columns for Vertical), maxPerLine to a line when set.
	public virtual void Reposition() {
		int x = 0, y = 0;
		foreach (Transform t in GetChildList()) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : UIWidgetContainer {
	public enum Direction { Down, Up }

	public int columns;
	public Direction direction = Direction.Down;
	public Vector2 padding;
	public bool sorted, hideInactive = true;

	void Start() { Reposition(); }

	// Cells are as large as the children's widgets; each column is as wide as its widest, each row as
	// tall as its tallest.
	public void Reposition() {
		List<Transform> l = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) l.Add(t);
		}
		if (sorted) l.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		int cols = columns > 0 ? columns : Mathf.Max(1, l.Count);
		float[] w = new float[cols], h = new float[(l.Count + cols - 1) / cols];
		for (int i = 0; i < l.Count; i++) {
			UIWidget wd = l[i].GetComponent<UIWidget>();
			if (wd == null) continue;
			w[i % cols] = Mathf.Max(w[i % cols], wd.width);
			h[i / cols] = Mathf.Max(h[i / cols], wd.height);
		}
		float x = 0f, y = 0f;
		for (int i = 0; i < l.Count; i++) {
			int c = i % cols;
			if (c == 0 && i > 0) {
				y += h[i / cols - 1] + padding.y * 2f;
				x = 0f;
			}
			l[i].localPosition = new Vector3(x + padding.x, direction == Direction.Down ? -(y + padding.y) : y + padding.y, l[i].localPosition.z);
			x += w[c] + padding.x * 2f;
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
