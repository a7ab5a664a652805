/*
 * Drives one room tile in the hall list: assigning roomInfo fills its labels and starts a
 * repeating icon animation, OnlineCount sets the occupancy bar, and a click asks the hall manager
 * to enter the room. roomInfo has to be assigned before OnlineCount, whose formula reads the room
 * id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoomWidget : MonoBehaviour {
	private const string ROOM_ICON_PREFIX = "icon_room_";
	public const int ROOM_CAPACITY = 100;

	public UILabel roomName;
	public UISprite roomIcon;

	public UILabel baseAnte;
	public UILabel maxAnte;		// BaseAnte * 32
	
	public UILabel goldsLimit;

	public UISprite recommondIcon;
	public UISprite onlinePercent;
	public UILabel onlineNum;

	RoomInfo _roomInfo;
	int mOnlineCount;

	public float animDuration = 2f;
	List<string> mSpriteNames = new List<string>();

#region -----getters and setters-----
    public RoomInfo roomInfo {
		get { return _roomInfo; }
		set {
			_roomInfo = value;

			if (_roomInfo != null) {
				roomName.text = Localization.Get ("room" + _roomInfo.roomid.ToString());
				baseAnte.text = _roomInfo.baseAnte.ToString();
				maxAnte.text = _roomInfo.maxAnte.ToString();
				goldsLimit.text = _roomInfo.enterConditionDesc;
				
				// Room 3 gives the prefix icon_room_03, shows frame icon_room_03_01 first and
				// collects every atlas sprite with that prefix as animation frames.
				string prefix = ROOM_ICON_PREFIX + _roomInfo.roomid.ToString().PadLeft(2, '0');
				roomIcon.spriteName = prefix + "_01";
				BuildSpriteList(prefix);
				roomIcon.MakePixelPerfect();

				// Rooms start animating at staggered times, 1 + 0.5 × id seconds (2.5 s for room
				// 3), then repeat every random 6 to 8 seconds.
				float startSecs = 1.0f + _roomInfo.roomid * 0.5f;
				float intervalSecs = UnityEngine.Random.Range(6f, 8f);
				InvokeRepeating("FireRoomIconAnim", startSecs, intervalSecs);
			}
		}
	}

	public bool IsRecommond {
		set {
			if (value) {
				recommondIcon.gameObject.SetActive(true);
			}
			else {
				recommondIcon.gameObject.SetActive(false);
			}
		}
	}

	public int OnlineCount {
		set {
            mOnlineCount = value;
            // The bar adds an offset that shrinks as the id grows: 20 players in room 2 give
            // 20/100 + (5 - 2) × 0.1 = 0.5.
            onlinePercent.fillAmount = (float) mOnlineCount / ROOM_CAPACITY + (5 - _roomInfo.roomid) * 0.1f;
			onlineNum.gameObject.SetActive (false);
		}
	}
#endregion

	// mono messages
	void Start () {
		if (Localization.language == "English") {
			recommondIcon.spriteName = "icon_recommand_EN";
		} else {
			recommondIcon.spriteName = "icon_recommand_CN";
		}

		this.GetComponent<BoxCollider>().size = new Vector3 (214, 195, 0);
	}

	// Callback for room clicked
	public void OnClick() {
		GameApplication.sHallManager.PlaceEnterRoom (_roomInfo.roomid.ToString());
	}

	// 显示Room操作按钮
	void ShowRooomButton() {
		GameObject panel = base.transform.parent.parent.gameObject;
		if (panel == null) {
			return;
		}

		if (PlayerManager.PlayerInfo.Golds >= 200000) {
			panel.transform.localPosition = new Vector3(-299, 0, 0);
            panel.GetComponent<UIPanel>().clipOffset = new Vector2(299, 0);
		} else {
			panel.transform.localPosition = new Vector3(0, 0, 0);
            panel.GetComponent<UIPanel>().clipOffset = new Vector2(0, 0);
		}
	}

	public void BuildSpriteList(string prefix) {
		mSpriteNames.Clear();
		
		if (roomIcon != null && roomIcon.atlas != null) {
			List<UISpriteData> sprites = roomIcon.atlas.spriteList;
			
			for (int i = 0, imax = sprites.Count; i < imax; ++i) {
				UISpriteData sprite = sprites[i];
				// An empty prefix takes every sprite in the atlas; sorting by name puts frames
				// numbered _01, _02 and so on in order.
				if (string.IsNullOrEmpty(prefix) || sprite.name.StartsWith(prefix)) {
					mSpriteNames.Add(sprite.name);
				}
			}
			mSpriteNames.Sort();
		}
	}

	void FireRoomIconAnim() {
		UITweener tweener = null;
		int frames = mSpriteNames.Count;
		bool isReverse = false;

		tweener = TweenFunc.Begin (roomIcon.gameObject, animDuration,
			delegate(float factor, bool isFinished) {
				// Maps tween progress onto frame indices: with 5 frames, factor 0.5 shows index 2
				// and factor 1 the last.
				int index = Mathf.FloorToInt (Mathf.Lerp(0, frames - 1, factor));
				roomIcon.spriteName = mSpriteNames[index];
				roomIcon.MakePixelPerfect();
				
				if (isFinished) {
					// 第一次播放到最后一帧
					if (!isReverse) {
						isReverse = true;
						tweener.Toggle();
					} else {
						// 第二次恢复到第一帧, 会回调两次
						roomIcon.spriteName = mSpriteNames[0];
					}
				}
			});
	}
}
