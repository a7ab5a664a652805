using UnityEngine;

/// <summary>
/// One expression in the chooser; tapping it sends it to the table.
/// </summary>
public class ExpressionItem : MonoBehaviour
{
	public enum Category
	{
		Emoji = 0,		//小表情
		Expression = 1	//大表情
	}

	public Category category;
	public int id;

	void OnClick()
	{
		Messager.SendExpression(category, id);
	}
}
