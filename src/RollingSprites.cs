/*
 * Animates one slot reel, a ring of maxItem sprites taken from the atlas entries whose names start
 * with spritePrefix. Start builds the ring and reads the border's bottom edge. StartRolling sets
 * bRolling and starts a tween whose callback scrolls every sprite down and moves each one that
 * leaves the border back to the top with the next name. The reel stops after a wrap count chosen
 * from its GameObject name, then shows the result sprite read from SlotsFrame.FruitId.
 */
using UnityEngine;
using System.Collections.Generic;

public class RollingSprites : MonoBehaviour {
	public enum Direction{
		DOWN,
		UP,
	}
	
	public float speed = 1.5f;
	private float rollingTime = 5.0f;
	public Direction direction;
	public int maxItem = 3;
	public float cellHeight = 155.0f;
	public UIAtlas atlas;
	public string spritePrefix;
	public UIRect border;
	
	private bool bRolling = false;
	private List<string> _spriteNames;
	private UISprite[] _sprites;
	private int _index = -1;
	private float[] pos = {155f , 0f, -155f};
    private float localLimit_Down;
	private float localLimit_Up;
	/// <summary>
	/// Wrap count that ends a spin, set by RollingTime; it stays 0 for a name other than Column1 to
	/// Column3.
	/// </summary>
	private int times = 0;
    private GameObject spin;
	void Start () {
        Utils.Assertor.Assert(maxItem>0);
        Utils.Assertor.Assert(!string.IsNullOrEmpty(spritePrefix));
		
		RollingTime(transform.name);
		
		List<UISpriteData> spriteDataList = atlas.spriteList;
		_spriteNames = new List<string>();
		foreach(UISpriteData data in spriteDataList){
			if(data != null && data.name.StartsWith(spritePrefix)){
				_spriteNames.Add(data.name);
			}
		}
		// Sorted so the order is fixed, because the stop code picks the result sprite by its
		// position in this list.
		_spriteNames.Sort();
		// At least one atlas name must match spritePrefix, since the count is used as a modulus;
		// _index keeps advancing across spins.
		_index = UnityEngine.Random.Range(0, _spriteNames.Count) % _spriteNames.Count;
		_sprites = new UISprite[maxItem];
		for(int i = 0; i < maxItem; ++i){
			GameObject obj = new GameObject("sprite_" + i);
			GameUtils.InitTransform(obj.transform, this.transform, 0f, 0f);
            // Spaces the sprites cellHeight apart around the centre: with DOWN and 155 the offsets
            // are -155, 0 and 155, and UP gives 155, 0, -155.
            GameUtils.MoveBy(obj.transform, Vector3.up, (i - 1) * (direction == Direction.DOWN ? 1 : -1) * cellHeight);
			_sprites[i] = obj.AddComponent<UISprite>();
			_sprites[i].atlas = atlas;
			_sprites[i].spriteName = _spriteNames[_index++ % _spriteNames.Count];
			_sprites[i].MakePixelPerfect();
		}
		// In NGUI, corner 0 is bottom-left and corner 1 is top-left; both are converted into this
		// transform's space, where the child sprites' local positions live.
		localLimit_Down = transform.InverseTransformPoint(border.worldCorners[0]).y;
		localLimit_Up = transform.InverseTransformPoint(border.worldCorners[1]).y;
	}
	
	public void Rolling()
	{
		UITweener tween = null;
		// Counts wraps for this spin only, starting again at 0 on every call.
		int index = 0;
		tween = TweenFunc.Begin(gameObject, rollingTime, delegate(float factor, bool isFinished) {
			if(!bRolling)	return;
			for(int i = 0; i < maxItem; ++i)
			{
				UISprite sprite = _sprites[i];
				GameUtils.MoveBy(sprite.transform, Vector3.down, 93f);
				
				Vector3 pos = sprite.transform.localPosition;
				// A sprite wraps once its centre is half its height below the border bottom, so it
				// is fully out of view; rising maxItem * cellHeight (3 * 155 = 465) puts it one
				// cell above the highest sprite.
				if(pos.y <= localLimit_Down - Mathf.CeilToInt(sprite.height / 2f))
				{
					index++;
					GameUtils.MoveBy(sprite.transform,Vector3.up,  maxItem * cellHeight);
					sprite.spriteName = _spriteNames[_index++ % _spriteNames.Count];
				}
			}
			// The wrap counts for Column1, Column2 and Column3 are 27, 42 and 60, so at the same
			// scroll rate Column1 stops first and Column3 last.
			if(index == times)
			{
                bRolling = false;
                tween.enabled = false;
                for (int i = 0; i < maxItem; ++i)
                {
                    UISprite sprite = _sprites[i];
                    if (i == 1)
                    {
                        string name = transform.name;
                        switch (name)
                        {
                            case "Column1":
                                // FruitId holds 1-based ids, so id 1 maps to _spriteNames[0]; an
                                // id below 1 keeps the scrolled name.
                                if (SlotsFrame.FruitId[0] - 1 >= 0)
                                {
                                    _sprites[1].spriteName = _spriteNames[SlotsFrame.FruitId[0] - 1];
                                }
                                break;
                            case "Column2":
                                if (SlotsFrame.FruitId[1] - 1 >= 0)
                                {
                                    _sprites[1].spriteName = _spriteNames[SlotsFrame.FruitId[1] - 1];
                                }
                                break;
                            case "Column3":
                                if (SlotsFrame.FruitId[2] - 1 >= 0)
                                {
                                    _sprites[1].spriteName = _spriteNames[SlotsFrame.FruitId[2] - 1];
                                }
                                break;
                        }
                    }
                    // From where it stopped, each sprite eases a further 93 down over 0.2 seconds.
                    Vector3 pos = sprite.transform.localPosition + new Vector3(0, -93f, 0);
                    TweenPosition.Begin(sprite.gameObject, 0.2f, pos);
                }
                FrameDelayCall.AddTime(delegate()
                {
                    GameApplication.AudioController.PlayAudioEffect("common_botton");
                }, 0.14f);
			}
		});
	}
	
	void RollingTime(string name)
	{
		switch(name)
		{
		case "Column1":
			times = 27;
			break;
		case "Column2":
			times = 42;
			break;
		case "Column3":
			times = 60;
			break;
		}
	}

	
	public void StartRolling()
	{
		bRolling = true;
		Rolling();
	}
	
	public void StopRolling()
	{
		bRolling = false;
	}
}
