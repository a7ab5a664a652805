using UnityEngine;

/// <summary>
/// A label that shows at most maxLength characters; a longer text scrolls through, one character
/// every interval seconds.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class AutoScrollingLabel : MonoBehaviour
{
	private const string LOOP_GAP = "   ";

	public int maxLength = 8;
	public float interval = 0.3f;

	private string _text = string.Empty;
	private int _offset;
	private float _elapsed;

	public string Text
	{
		set
		{
			_text = value ?? string.Empty;
			_offset = 0;
			_elapsed = 0;
			GetComponent<UILabel>().text = _text.Length > maxLength ? _text.Substring(0, maxLength) : _text;
		}
	}

	void Update()
	{
		if (_text.Length <= maxLength) return;
		_elapsed += RealTime.deltaTime;
		if (_elapsed < interval) return;
		_elapsed = 0;
		// The text runs round with a gap after its end.
		string loop = _text + LOOP_GAP;
		_offset = (_offset + 1) % loop.Length;
		GetComponent<UILabel>().text = (loop + loop).Substring(_offset, maxLength);
	}
}
