/*
 * Builds and animates the hall's room selection. SetupRoomList sorts rooms by type and passes them
 * to SetupTranditionalRooms, which rebuilds the grid of RoomWidget entries from a prefab, fills in
 * online counts and the recommended room, then scrolls that room into view. DoSwitching slides
 * between the traditional list and the recommended-room panel, alternating direction on each call,
 * and keeps roomSelector.IsSwitching raised until its tween finishes. Start caches both panels'
 * positions, which DoSwitching restores before each slide, so it must have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoomController : MonoBehaviour {
	// 房间列表切换
	public SelectorWidget roomSelector;

	public Transform tradRoomContent;	// 传统房间列表容器
	public Transform tradBgTable;		// 传统房间列表桌布
	public Transform tradRoomList;		// 传统房间列表
    public UIScrollView scrollView;     // 滚动窗口

	public Transform recrRoomContent;	// 推荐场

	public Transform bottomBar;

	int curSelectIndex = 0;		// 当前选中场次类型。0：传统，1：推荐
	UITweener tweener;

	Vector3 cachePos_Trad;
	Vector3 cachePos_Rec;

	void Start () {
		cachePos_Trad = tradBgTable.localPosition;
		cachePos_Rec = recrRoomContent.localPosition;
	}

    public  void SetupRoomList (List<RoomInfo> roomList) {
		if (roomList == null) {
			return;
		}

		// Sorts the caller's list in place by ascending roomType; since RoomInfo.roomid also
		// returns roomType, this is id order too.
		roomList.Sort (delegate(RoomInfo x, RoomInfo y) {
			if (x.roomType < y.roomType) {
				return -1;
			} else if (x.roomType > y.roomType) {
				return 1;
			} else {
				return 0;
			}
		});

        SetupTranditionalRooms(roomList);
	}

	public void SetupTranditionalRooms (List<RoomInfo> roomList) {
		// Children are detached before Destroy, because Destroy only takes effect at frame end and
		// the grid would still count them; from the last, so that detaching skips none.
		for (int i = tradRoomList.childCount - 1; i >= 0; i--) {
			Transform child = tradRoomList.GetChild(i);
			child.parent = null;
			child.gameObject.SetActive(false);
			GameObject.Destroy(child.gameObject);
		}

		GameObject roomPrefab = Res.LoadGameObject (Res.Prefabs.TRADITIONA_ROOM, true);
		if (roomPrefab == null) {
			Log.Error ("Can not Load Room Object.");
			return;
		}
		roomPrefab.name = "Prototype";

		// The online data maps a room id string to a list whose length becomes that room's online
		// count; rooms missing from it, or no notifier at all, show 0.
		Dictionary<string, List<string>> roomOnLineData = null;
		if (GameApplication.sChatServerNotifier != null) {
			roomOnLineData = GameApplication.sChatServerNotifier.RoomOnLineData;
		}

		String recommondRoom = GameApplication.sRoomData.GetRecommondRoom ();
        RoomWidget recommond = null;

		foreach (RoomInfo roomInfo in roomList) {
            GameObject roomObject = GameObject.Instantiate(roomPrefab) as GameObject;
			roomObject.name = "Room" + roomInfo.roomid;
			GameUtils.InitTransform(roomObject.transform, tradRoomList, 0f, 0f);
			roomObject.layer = tradRoomList.gameObject.layer;

			// 设置房间信息
			RoomWidget widget = roomObject.GetComponent<RoomWidget>();
			widget.roomInfo = roomInfo;

			if (!string.IsNullOrEmpty(recommondRoom)) {
				bool isRecommond = recommondRoom.Equals(roomInfo.roomid.ToString());
				widget.IsRecommond = isRecommond;
				if (isRecommond) {
					recommond = widget;
				}
			}

			if (roomOnLineData != null) {
				if (roomOnLineData.ContainsKey (roomInfo.roomid.ToString ())) {
					widget.OnlineCount = roomOnLineData [roomInfo.roomid.ToString ()].Count;
				} else {
					widget.OnlineCount = 0;
				}
			} else {
				widget.OnlineCount = 0;
			}
		}

		UIGrid desks = tradRoomList.GetComponent<UIGrid> ();
		if (desks != null) {
			desks.Reposition();
		}

		// The loaded prefab only serves as the template, so it is passed to Res.Dump and destroyed
		// immediately once every room has been cloned from it.
		Res.Dump (Res.Prefabs.TRADITIONA_ROOM, roomPrefab);
		roomPrefab.transform.parent = null;
		roomPrefab.SetActive (false);
		GameObject.DestroyImmediate (roomPrefab);

		// 跳转到推荐房间
		if (recommond != null) {
			ScrollToRecommondRoom (recommond);
		}
	}

	// 挪动滚动条窗口，显示推荐房间
	void ScrollToRecommondRoom(RoomWidget recommond) {
		if (recommond == null) {
			return;
		}

		UIGrid grid = tradRoomList.GetComponent<UIGrid>();

		int index = 0;
		for (index = 0; index < tradRoomList.childCount; index++) {
			Transform room = tradRoomList.GetChild(index);
			if (room.gameObject.Equals(recommond.gameObject)) {
				break;
			}
		}

		if (index < tradRoomList.childCount) {
			// The first four rooms need no scrolling; later ones shift the view 300 units left per
			// position beyond index 3, so index 5 moves it by -600 on x.
			int moveStep = (index - 3);
			if (moveStep > 0) {
				scrollView.MoveRelative (new Vector3(-moveStep*300, 0, 0));
			} else {
				// 都可以显示，不移动
			}
		}
	}
	
	public void DoSwitching() {
		// The distances each element travels; the tween callback captures them and shrinks them as
		// it moves, so every call gets its own copies.
		float listOffset = 320;
		float tableOffset = 1136;
		float bottomOffset = 640;
		// Counts running slides; each branch's tween decrements it when it finishes.
		roomSelector.IsSwitching++;

		if (curSelectIndex == 0) {
			// Recommond List动画
			recrRoomContent.localPosition = cachePos_Rec;
			GameUtils.MoveBy(recrRoomContent, Vector3.right, tableOffset);
			recrRoomContent.gameObject.SetActive(true);

			tweener = TweenFunc.Begin (tradRoomContent.gameObject, 1.5f,
				delegate(float factor, bool isFinished) {
					// Traditional List消失动画
					float progress = Mathf.Lerp (0f, listOffset, factor);
					GameUtils.MoveBy(tradRoomList, Vector3.up, progress);
					listOffset -= progress;

					// Traditional Table消失，Recommond Room出现动画
                    float nFactor = (factor - 0.2f);
                    nFactor = nFactor > 0 ? nFactor / 0.8f : 0;
                    progress = Mathf.Lerp(0f, tableOffset, nFactor);
                    GameUtils.MoveBy (tradBgTable, Vector3.left, progress);
					GameUtils.MoveBy (recrRoomContent, Vector3.left, progress);
					tableOffset -= progress;

					// Bottom Bar拉伸动画
                    progress = Mathf.Lerp(0f, bottomOffset, factor);
					GameUtils.MoveBy(bottomBar, Vector3.down, progress);
					bottomOffset -= progress;

					if (isFinished) {
						tradRoomContent.gameObject.SetActive(false);
						tradRoomList.gameObject.SetActive(true);

						roomSelector.IsSwitching--;
					}
				});
            tweener.method = UITweener.Method.EaseInOut;     //转场动画S型过度
		}
		else {
			// Traditional动画
			tradBgTable.localPosition = cachePos_Trad;
			GameUtils.MoveBy(tradBgTable, Vector3.right, tableOffset);
			tradRoomContent.gameObject.SetActive(true);

			// 一开始不显示Room列表
			tradRoomList.gameObject.SetActive(false);
			tweener = TweenFunc.Begin (tradRoomContent.gameObject, 1.5f,
				delegate(float factor, bool isFinished) {
					// Recommond Room消失，Traditional Table出现动画
					float progress = Mathf.Lerp (0f, tableOffset, factor);
					GameUtils.MoveBy (tradBgTable, Vector3.left, progress);
					GameUtils.MoveBy (recrRoomContent, Vector3.left, progress);
					tableOffset -= progress;

					// The list reappears once factor reaches 0.7, since (0.7 - 0.5) / 0.5 = 0.4,
					// and the bottom bar only starts moving after the halfway point.
					float newFactor = (factor - 0.5f);
					newFactor = newFactor > 0 ? newFactor / 0.5f : 0;
					if (newFactor >= 0.4f) {
						tradRoomList.gameObject.SetActive(true);
					}

					// Bottom Bar拉伸动画
					progress = Mathf.Lerp(0f, bottomOffset, newFactor);
					GameUtils.MoveBy(bottomBar, Vector3.up, progress);
					bottomOffset -= progress;

					if (isFinished) {
						recrRoomContent.gameObject.SetActive(false);

						roomSelector.IsSwitching--;
					}
				});
		}

		// The mode flips as soon as the slide starts, not when it ends.
		curSelectIndex = (curSelectIndex + 1) % 2;
	}

	public void RefreshRoomOnlinesData(Dictionary<string, int> onlineData) {
		// Inactive widgets are included; rooms absent from onlineData keep their previous count.
		RoomWidget[] roomsWidget = tradRoomList.GetComponentsInChildren<RoomWidget> (true);
		foreach (RoomWidget widget in roomsWidget) {
			string rId = widget.roomInfo.roomid.ToString();
			if (onlineData.ContainsKey(rId)) {
				widget.OnlineCount = onlineData[rId];
			}
		}
	}
}
