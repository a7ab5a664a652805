using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The chips bet on the table this round. When the round ends they are poured to the winner.
/// </summary>
public static class JettonPond
{
	private const float POUR_TIME = 1.0f;

	private static List<Transform> _jettons = new List<Transform>();
	private static List<UITweener> _pourings = new List<UITweener>();

	/// <summary>
	/// Puts a chip that was just thrown from a seat's pool into the pond.
	/// </summary>
	public static void BetJetton(Transform pool, Transform jetton)
	{
		_jettons.Add(jetton);
	}

	/// <summary>
	/// Every chip flies from where it lies to the winner and disappears there.
	/// </summary>
	public static void PourToWinnerExt(Transform winner)
	{
		StopPouringIfNeed();
		Vector3 dest = winner.position;
		foreach (Transform chip in _jettons)
		{
			if (chip == null) continue;
			Transform jetton = chip;
			Vector3 src = jetton.position;
			_pourings.Add(TweenFunc.Begin(jetton.gameObject, POUR_TIME, (float factor, bool isFinished) => {
				jetton.position = Vector3.Lerp(src, dest, factor);
				if (isFinished) jetton.gameObject.SetActive(false);
			}));
		}
		InGameAudioHelper.PlayGetMoneyAudio();
	}

	public static void StopPouringIfNeed()
	{
		foreach (UITweener tweener in _pourings)
		{
			if (tweener == null) continue;
			tweener.enabled = false;
			tweener.gameObject.SetActive(false);
		}
		_pourings.Clear();
	}

	public static void ClearJettons()
	{
		StopPouringIfNeed();
		foreach (Transform jetton in _jettons)
		{
			if (jetton != null) GameObject.Destroy(jetton.gameObject);
		}
		_jettons.Clear();
	}
}
