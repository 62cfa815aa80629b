/*
 * Shows the rules panel. InitRuleUI sets the scale to one and fades the CanvasGroup in through
 * iTween, and the close button or Escape fades it out over 0.3 seconds before DisableScreen sets
 * the scale to zero. A scale of one is the open flag that Update checks. Only the "close" string
 * acts; any other string just plays the click sound.
 */
using UnityEngine;

public class RuleUI : MonoBehaviour
{
	public static RuleUI Inst;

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
				OnRuleBtnClick("close");
			}
		}
	}

	internal void InitRuleUI()
	{
		transform.localScale = Vector3.one;
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
	}

	private void OnAlphaUpdate(float val)
	{
		_UI.alpha = val;
	}

	public void OnRuleBtnClick(string str)
	{
		GS.Inst.PlaySFX(0);
		switch (str)
		{
			case "close":
			{
				iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
				break;
			}
		}
	}

	private void DisableScreen()
	{
		transform.localScale = Vector3.zero;
	}
}
