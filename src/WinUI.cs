/*
 * Shows the end-of-game result. InitWinUI fills in the title, message and formatted chip amount,
 * spawns a sparkle effect, fades in and emits LVT on the socket. Closing deletes the sparkles,
 * shows the preloader, asks GS to open the dashboard and hides this panel 0.8 seconds later,
 * hiding the preloader at the same time.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinUI : MonoBehaviour
{
	public static WinUI Inst;

	public CanvasGroup _UI;
	public GameObject sparklePrefeb;
	public Transform sparkleParent;
	public Text titleTxt;
	public Text msgTxt;
	public Text chipTxt;
	/// <summary>
	/// Set to true each time a result is shown; nothing in this class clears it.
	/// </summary>
	internal bool iswinDeclare;

	private void Awake()
	{
		Inst = this;
	}

	internal void InitWinUI(bool isWin, long chip)
	{
		transform.localScale = Vector3.one;
		iswinDeclare = true;
		if (isWin)
		{
			titleTxt.text = "Congratulations";
			msgTxt.text = "You Won";
		}
		else
		{
			titleTxt.text = "Ooopss !";
			msgTxt.text = "You Lost";
		}
		Instantiate(sparklePrefeb, sparkleParent, false);
		chipTxt.text = GS.Inst.FormatNumber(chip);
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
		JSONObject jdata = new JSONObject();
		GS.Inst.SocketHandler_OnSocketEmit("LVT", jdata);
	}

	private void OnAlphaUpdate(float val)
	{
		_UI.alpha = val;
	}

	public void OnChooseBtnClick(string str)
	{
		GS.Inst.PlaySFX(0);
		switch (str)
		{
			case "close":
			{
				DeleteAll();
				GS.Inst.EnablePreloader(10f);
				GS.OpenScreenUI("Dashboard");
				// Invoke runs DisableSCREEN by name after 0.8 seconds of scaled time, so this
				// panel stays visible while the dashboard opens.
				Invoke("DisableSCREEN", 0.8f);
				break;
			}
		}
	}

	private void DeleteAll()
	{
		while (sparkleParent.childCount > 0)
		{
			Transform child = sparkleParent.GetChild(0);
			// Detaching the child first lowers childCount at once, because Destroy only takes
			// effect at the end of the frame; without it, this loop would never end.
			child.parent = null;
			Destroy(child.gameObject);
		}
	}

	private void DisableSCREEN()
	{
		_UI.alpha = 0f;
		transform.localScale = Vector3.zero;
		GS.Inst.DisablePreloader();
	}
}
