/*
 * Shows only the labels whose language, after Common.Normalize, equals Localization.language and
 * hides every other listed label, once at Start; null entries are skipped.
 */
using UnityEngine;
using System;

public class LocalizableLabel : MonoBehaviour {
	public LabelExt[] labels;

	// Use this for initialization
	void Start () {
		if(labels != null) {
			foreach(LabelExt labelExt in labels) {
				if(labelExt != null) {
					if(Localization.language.Equals(Common.Normalize(labelExt.language))) {
						labelExt.label.gameObject.SetActive(true);
					} else {
						labelExt.label.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	[Serializable]
	public class LabelExt {
		public Common.Language language;
		public UILabel label;
	}

}
