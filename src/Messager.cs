using UnityEngine;

/// <summary>
/// Table chat: the predefined messages and the expressions a player sends to the table, their
/// choosers, and the expressions shown on a seat. An expression's sprite is its category in lower
/// case + "_" + its id, e.g. "emoji_3".
/// </summary>
public static class Messager
{
	private const int EXPRESSION_NUM = 12;			//每类表情个数
	private const float EXPRESSION_SHOW_TIME = 2f;

	//预定义聊天内容（本地化键），按序号发送
	public static string[] PredefineMsgs = {
		"chat_msg_0", "chat_msg_1", "chat_msg_2", "chat_msg_3",
		"chat_msg_4", "chat_msg_5", "chat_msg_6", "chat_msg_7"
	};

	private static GameObject _expressionPanel;
	private static GameObject _chatMsgPanel;

	private static string GetSpriteName(ExpressionItem.Category category, int id)
	{
		return category.ToString().ToLower() + "_" + id;
	}

	/// <summary>
	/// Shows an expression on a seat for a while.
	/// </summary>
	public static void ShowExpression(Transform player, ExpressionItem.Category category, int id)
	{
		GameObject expression = new GameObject("expression");
		GameUtils.InitTransform(expression.transform, player);
		expression.AddComponent<UISprite>().spriteName = GetSpriteName(category, id);
		GameObject.Destroy(expression, EXPRESSION_SHOW_TIME);
	}

	public static void SetupExpressionList(GameObject container, ExpressionItem.Category category)
	{
		for (int i = 0; i < EXPRESSION_NUM; i++)
		{
			GameObject item = new GameObject(GetSpriteName(category, i));
			GameUtils.InitTransform(item.transform, container.transform);
			item.AddComponent<UISprite>().spriteName = GetSpriteName(category, i);
			item.AddComponent<BoxCollider>();
			ExpressionItem expression = item.AddComponent<ExpressionItem>();
			expression.category = category;
			expression.id = i;
		}
		container.GetComponent<UIGrid>().Reposition();
	}

	public static void ShowExpressionPanel(GameObject panel)
	{
		_expressionPanel = panel;
		panel.SetActive(true);
	}

	public static void CloseExpressPanel()
	{
		if (_expressionPanel != null) _expressionPanel.SetActive(false);
	}

	/// <summary>
	/// Sent as "category|id".
	/// </summary>
	public static void SendExpression(ExpressionItem.Category category, int id)
	{
		GameApplication.SendCmdToServer(CmdType.CMD_SMIL, (int)category + "|" + id);
		CloseExpressPanel();
	}

	/// <summary>
	/// One label per predefined message; tapping one sends its index.
	/// </summary>
	public static void SetupMessageList(UITable table)
	{
		for (int i = 0; i < PredefineMsgs.Length; i++)
		{
			GameObject item = new GameObject(PredefineMsgs[i]);
			GameUtils.InitTransform(item.transform, table.transform);
			item.AddComponent<UILabel>().text = Localization.Get(PredefineMsgs[i]);
			item.AddComponent<BoxCollider>();
			int index = i;
			UIEventListener.Get(item).onClick = (GameObject go) => {
				GameApplication.SendCmdToServer(CmdType.CMD_TCHT, index.ToString());
				CloseChatMsgPanel();
			};
		}
		table.Reposition();
	}

	public static void ShowChatMsgPanel(GameObject panel)
	{
		_chatMsgPanel = panel;
		panel.SetActive(true);
	}

	public static void CloseChatMsgPanel()
	{
		if (_chatMsgPanel != null) _chatMsgPanel.SetActive(false);
	}
}
