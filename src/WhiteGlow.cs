/*
 * Tints the glow in the current turn's pin colour, waits 0.2 seconds of real time regardless of
 * timeScale, then scales from one to zero over half a second and destroys its own object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class WhiteGlow : MonoBehaviour
{
	public Image glow;

	private IEnumerator Start()
	{
		glow.color = PlayUI.Inst.pinClr[(int)GS.Inst._currentturn];
		yield return new WaitForSecondsRealtime(0.2f);
		transform.localScale = Vector3.one;
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.5f, "easetype", iTween.EaseType.easeInExpo, "oncomplete", "DestroyOBJ", "oncompletetarget", gameObject));
	}

	private void DestroyOBJ()
	{
		Destroy(gameObject);
	}
}
