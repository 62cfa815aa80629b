/*
 * Shows a win-type chooser. Options 0 and 1 store the choice in GS, hide this panel at once and
 * open the table picker; option 2 opens a refill web page; option 3 or Escape fades the panel out.
 */
using UnityEngine;

public class WinTypeUI : MonoBehaviour
{
	public static WinTypeUI Inst;

	public CanvasGroup _UI;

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
				OnChooseBtnClick(3);
			}
		}
	}

	internal void InitChooseUI()
	{
		transform.localScale = Vector3.one;
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
	}

	private void OnAlphaUpdate(float val)
	{
		_UI.alpha = val;
	}

	public void OnChooseBtnClick(int index)
	{
		GS.Inst.PlaySFX(0);
		switch (index)
		{
			case 0:
			case 1:
			{
				// The button index is cast directly to WinType, so buttons 0 and 1 select the enum
				// members numbered 0 and 1.
				GS.Inst._winType = (WinType)index;
				// Alpha and scale are reset directly with no tween, so the table panel appears
				// without the two panels overlapping.
				OnAlphaUpdate(0f);
				DisableScreen();
				DashboardUI.Inst._tableUI.InitTableUI();
				break;
			}
			case 2:
			{
				Application.OpenURL("http://203.0.113.10/refill.php");
				break;
			}
			case 3:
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
}
