/*
 * Lets the player choose a table from a dropdown filled from tableList, where each record holds an
 * id, a display name and a coin value. InitTableUI rebuilds the options in list order, so a
 * dropdown index equals a list index. Confirming stores the chosen table's coin value in GS, fades
 * the panel out and then opens the dashboard's pin chooser through DisableScreenOpen; closing
 * fades out without that step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One record per table; its name feeds the dropdown and its coin value becomes GS.tableVal when
/// the table is chosen.
/// </summary>
[Serializable]
public class tableDetails
{
	public string _id;

	public string _name;

	public int _coin;
}

public class TableUI : MonoBehaviour
{
	public static TableUI Inst;

	public CanvasGroup _UI;
	public Dropdown _dropDown;
	public Text captionText;
	/// <summary>
	/// Not filled in this class; Awake creates it empty, so InitTableUI with no tables leaves an
	/// empty dropdown.
	/// </summary>
	internal List<tableDetails> tableList;

	private void Awake()
	{
		Inst = this;
		tableList = new List<tableDetails>();
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (transform.localScale.x.Equals(1f))
			{
				OnTableBtnClick(1);
			}
		}
	}

	internal void InitTableUI()
	{
		transform.localScale = Vector3.one;
		// Old options are cleared first so that reopening the panel does not duplicate entries.
		_dropDown.ClearOptions();
		List<Dropdown.OptionData> tType = new List<Dropdown.OptionData>();
		for (int i = 0; i < tableList.Count; i++)
		{
			Dropdown.OptionData data = new Dropdown.OptionData(tableList[i]._name);
			tType.Add(data);
		}

		_dropDown.AddOptions(tType);
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
	}

	private void OnAlphaUpdate(float val)
	{
		_UI.alpha = val;
	}

	public void OnTableBtnClick(int index)
	{
		GS.Inst.PlaySFX(0);
		switch (index)
		{
			case 0:
			{
				// An empty caption means nothing is selected, so confirming does nothing beyond
				// the click sound.
				if (captionText.text.Equals(string.Empty))
				{
					return;
				}
				GS.Inst.EnablePreloader(10f);
				// Indexes tableList by the dropdown value, which relies on the options having been
				// added in list order.
				GS.Inst.tableVal = tableList[_dropDown.value]._coin;
				iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "oncomplete", "DisableScreenOpen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutExpo));
				break;
			}
			case 1:
			{
				iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutExpo));
				break;
			}
		}
	}

	private void DisableScreen()
	{
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// Runs as the confirm fade's oncomplete callback, so the pin chooser opens only after this
	/// panel has faded out.
	/// </summary>
	private void DisableScreenOpen()
	{
		transform.localScale = Vector3.zero;
		DashboardUI.Inst._choosePin.InitChooseUI();
	}
}
