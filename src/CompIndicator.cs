using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The marks on a seat for comparing: the chooser the local user taps to compare with this seat,
/// and the VS mark while a compare runs.
/// </summary>
public class CompIndicator : MonoBehaviour
{
	private static List<CompIndicator> sChoosers = new List<CompIndicator>();

	public GameObject chooser;
	public GameObject vsIndicator;
	public VoidDelegate onChoose;

	void Awake()
	{
		chooser.SetActive(false);
		vsIndicator.SetActive(false);
	}

	void OnDestroy()
	{
		sChoosers.Remove(this);
	}

	public void ShowCompChooser()
	{
		chooser.SetActive(true);
		if (!sChoosers.Contains(this)) sChoosers.Add(this);
	}

	public void CloseCompChooser()
	{
		chooser.SetActive(false);
		sChoosers.Remove(this);
	}

	public void ShowVsIndicator()
	{
		vsIndicator.SetActive(true);
	}

	public void CloseVsIndicator()
	{
		vsIndicator.SetActive(false);
	}

	/// <summary>
	/// Only one seat can be chosen: every open chooser closes, then the choice is reported.
	/// </summary>
	void OnClick()
	{
		if (!chooser.activeSelf) return;
		foreach (CompIndicator indicator in sChoosers.ToArray())
		{
			indicator.CloseCompChooser();
		}
		if (onChoose != null) onChoose();
	}
}
