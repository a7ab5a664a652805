using UnityEngine;

/// <summary>
/// The compare animation: the seats show their VS marks, a VS pops in the middle of the table, and
/// halfway through a lightning strikes every loser.
/// </summary>
public class CompAnim : MonoBehaviour
{
	public float compTime = 2.5f;		//比牌动画时长，需短于结果延迟的3.5秒
	public Transform vsIcon;
	public Transform lightning;			//闪电模板，隐藏

	void Awake()
	{
		vsIcon.gameObject.SetActive(false);
		lightning.gameObject.SetActive(false);
	}

	public void StartCompAnim(InGamePlayerWidget fromPlayer, InGamePlayerWidget toPlayer, bool result, VoidDelegate onFinished)
	{
		StartCompAnim(fromPlayer, new InGamePlayerWidget[] { toPlayer }, result, onFinished);
	}

	/// <summary>
	/// result is true when fromPlayer wins against all of toPlayers.
	/// </summary>
	public void StartCompAnim(InGamePlayerWidget fromPlayer, InGamePlayerWidget[] toPlayers, bool result, VoidDelegate onFinished)
	{
		InGamePlayerWidget[] losers = result ? toPlayers : new InGamePlayerWidget[] { fromPlayer };
		GameObject[] strikes = new GameObject[losers.Length];
		bool struck = false;

		fromPlayer.ShowInComparing(compTime);
		foreach (InGamePlayerWidget player in toPlayers)
		{
			if (player != null) player.ShowInComparing(compTime);
		}
		vsIcon.gameObject.SetActive(true);
		InGameAudioHelper.PlayCompAudio();

		TweenFunc.Begin(vsIcon.gameObject, compTime, (float factor, bool isFinished) => {
			// 前五分之一弹出VS
			vsIcon.localScale = Mathf.Min(factor * 5, 1) * Vector3.one;
			if (factor >= 0.5f && !struck)
			{
				struck = true;
				for (int i = 0; i < losers.Length; i++)
				{
					if (losers[i] == null) continue;
					strikes[i] = GameObject.Instantiate(lightning.gameObject) as GameObject;
					GameUtils.InitTransform(strikes[i].transform, lightning.parent, 0, 0);
					strikes[i].transform.position = losers[i].transform.position;
					strikes[i].SetActive(true);
				}
				InGameAudioHelper.PlayCompEffectAudio();
			}
			if (isFinished)
			{
				foreach (GameObject strike in strikes)
				{
					if (strike != null) Destroy(strike);
				}
				vsIcon.gameObject.SetActive(false);
				if (onFinished != null) onFinished();
			}
		});
	}
}
