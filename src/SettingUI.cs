/*
 * Shows the settings panel, which toggles the sound and vibrate flags held in GS and opens web
 * pages for about, privacy, statement and password change. InitSetting syncs the two indicator
 * objects to the current flags before fading in. OnSettingBtnClick maps a button string to an
 * index through a lazily built static dictionary and switches on that index. As in the other
 * panels, a scale of one marks the panel open and DisableScreen sets it to zero after the
 * fade-out.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SettingUI : MonoBehaviour
{
	public static SettingUI Inst;

	public CanvasGroup _UI;
	public GameObject SoundOnOff;
	public GameObject VibrateOnOff;

	/// <summary>
	/// Built on the first click and shared across instances; a null string or one not in the map
	/// does nothing beyond the click sound.
	/// </summary>
	private static Dictionary<string, int> btnIndexMap;

	private void Awake()
	{
		Inst = this;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (transform.localScale.x.Equals(1f))
			{
				OnSettingBtnClick("close");
			}
		}
	}

	internal void InitSetting()
	{
		transform.localScale = Vector3.one;
		SoundOnOff.SetActive(GS.Inst.isSoundOn);
		VibrateOnOff.SetActive(GS.Inst.isVibrate);
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
	}

	private void OnAlphaUpdate(float val)
	{
		_UI.alpha = val;
	}

	public void OnSettingBtnClick(string str)
	{
		GS.Inst.PlaySFX(0);
		if (str != null)
		{
			int index;
			// Filled only once; each key maps to a case number in the switch below, so adding a
			// button needs both an entry here and a matching case.
			if (btnIndexMap == null)
			{
				btnIndexMap = new Dictionary<string, int>(7);
				btnIndexMap.Add("sound", 0);
				btnIndexMap.Add("vibrate", 1);
				btnIndexMap.Add("aboutus", 2);
				btnIndexMap.Add("privacy", 3);
				btnIndexMap.Add("statement", 4);
				btnIndexMap.Add("changepass", 5);
				btnIndexMap.Add("close", 6);
			}
			if (btnIndexMap.TryGetValue(str, out index))
			{
				switch (index)
				{
					case 0:
					{
						// Each toggle flips the shared flag and then mirrors it on the indicator
						// object, keeping the two in step.
						GS.Inst.isSoundOn = !GS.Inst.isSoundOn;
						SoundOnOff.SetActive(GS.Inst.isSoundOn);
						break;
					}
					case 1:
					{
						GS.Inst.isVibrate = !GS.Inst.isVibrate;
						VibrateOnOff.SetActive(GS.Inst.isVibrate);
						break;
					}
					case 2:
					{
						Application.OpenURL("http://203.0.113.10/about.php");
						break;
					}
					case 3:
					{
						Application.OpenURL("http://203.0.113.10/privacy.php");
						break;
					}
					case 4:
					{
						// The statement and password pages take the user name saved in PlayerPrefs
						// under uname as a query parameter; if none was saved, GetString returns
						// an empty string.
						Application.OpenURL("http://203.0.113.10/user_statement.php?uname=" + PlayerPrefs.GetString("uname"));
						break;
					}
					case 5:
					{
						Application.OpenURL("http://203.0.113.10/change_pwd.php?uname=" + PlayerPrefs.GetString("uname"));
						break;
					}
					case 6:
					{
						iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
						break;
					}
				}
			}
		}
	}

	private void DisableScreen()
	{
		transform.localScale = Vector3.zero;
	}
}
