// A small replacement for NGUI 3's widgets (UIRect, UIWidget, UILabel, UIBasicSprite, UISprite, UITexture,
// UIPanel, UIRoot, UIWidgetContainer, UIAtlas, UISpriteData), written for this project from its callers.
// Widgets keep the state the code sets and reads back; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour {
	[SerializeField] protected float mAlpha = 1f;

	public virtual float alpha { get { return mAlpha; } set { mAlpha = value; } }

	// Bottom-left, top-left, top-right, bottom-right.
	public virtual Vector3[] localCorners { get { return new Vector3[4]; } }

	public Vector3[] worldCorners {
		get {
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}
}

public class UIWidget : UIRect {
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int width = 100;
	public int height = 100;

	public override float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

	public Vector2 pivotOffset {
		get {
			int p = (int)pivot;
			return new Vector2(p % 3 * 0.5f, 1f - p / 3 * 0.5f);
		}
	}

	public override Vector3[] localCorners {
		get {
			Vector2 o = pivotOffset;
			float x0 = -o.x * width, y0 = -o.y * height, x1 = x0 + width, y1 = y0 + height;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public virtual Texture mainTexture { get { return null; } set { } }

	public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget {
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value; } }
	public int fontSize = 16;
}

public class UIBasicSprite : UIWidget {
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

	public Type type = Type.Simple;
	public FillDirection fillDirection = FillDirection.Radial360;
	// Part of the sprite drawn, as (left, bottom, right, top) fractions.
	public Vector4 drawRegion = new Vector4(0f, 0f, 1f, 1f);
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite {
	// Hidden, as in NGUI, so that the engine does not fill the atlas with a blank child.
	[HideInInspector, SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	public UISpriteData GetAtlasSprite() {
		return atlas != null ? atlas.GetSprite(spriteName) : null;
	}

	public override void MakePixelPerfect() {
		UISpriteData sd = GetAtlasSprite();
		if (sd == null) return;
		width = sd.width;
		height = sd.height;
	}
}

public class UITexture : UIBasicSprite {
	[SerializeField] Texture mTexture;

	public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UIPanel : UIRect {
	public Vector2 clipOffset;

	// Nothing is drawn here, so there is nothing to redraw.
	public void SetDirty() { }
}

public class UIRoot : MonoBehaviour {
}

public class UIWidgetContainer : MonoBehaviour {
}

[Serializable]
public class UISpriteData {
	public string name = "";
	public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour {
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name) {
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sd in spriteList) if (sd != null && sd.name == name) return sd;
		return null;
	}
}
