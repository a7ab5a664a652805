using UnityEngine;

/// <summary>
/// A number shown on the label it sits on, e.g. the pot on the table.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class TicketDigits : MonoBehaviour
{
	public long value
	{
		set { GetComponent<UILabel>().text = value.ToString(); }
	}
}
