/*
 * Drives the profile panel. InitProfile opens it by copying the dashboard's avatar texture and the
 * stored user name, then fading the CanvasGroup in, and OnProfileBtnClick routes button strings to
 * the close, choose-image, submit and logout actions. A transform scale of one marks the panel
 * open and zero marks it closed: Update reads this for Escape, and DisableScreen resets it after a
 * fade-out. UploadProfile is a coroutine that posts PNG bytes as a form and, on success, shows the
 * image locally and stores the returned image path in the shared user data, which submit later
 * sends along with the name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ProfileUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake so other screens can reach this panel through the class; if several instances
	/// exist, the last one to wake wins.
	/// </summary>
	public static ProfileUI Inst;

	public CanvasGroup _UI;
	public InputField _username;

	public RawImage profileImg;

	private void Awake()
	{
		Inst = this;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Exact scale of one marks the panel as open, so Escape only closes a visible panel;
			// only the frame the key goes down counts, so holding it starts one close tween.
			if (transform.localScale.x.Equals(1f))
			{
				OnProfileBtnClick("close");
			}
		}
	}

	internal void InitProfile()
	{
		// Without a connection the panel keeps its current scale and only an alert is shown.
		if (!GS.Inst.internetAvail)
		{
			AlertUI.Inst.InitAlert("Alert", "Please check your internet connection!");
			return;
		}
		// The scale is set before the fade so the panel is visible and already counts as open to
		// Update during the tween.
		transform.localScale = Vector3.one;
		profileImg.texture = DashboardUI.Inst.profilePic.icon.texture;
		_username.text = GS.Inst.userdata.userName;
		// iTween calls OnAlphaUpdate by name each frame with values from 0 to 1 over half a
		// second, so renaming that method would stop the fade.
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
	}

	private void OnAlphaUpdate(float val)
	{
		_UI.alpha = val;
	}

	internal IEnumerator UploadProfile(string url, byte[] bytes)
	{
		yield return new WaitForEndOfFrame();
		WWWForm form = new WWWForm();
		form.AddField("method", "post");
		// A fresh GUID gives each upload its own file name under the sampleFile form field.
		string imgguid = System.Guid.NewGuid().ToString();
		form.AddBinaryData("sampleFile", bytes, imgguid + ".png", "image/png");
		using (WWW www = new WWW(url, form))
		{
			yield return www;
			// This runs before the error check, so the preloader is hidden whether the upload
			// succeeded or failed.
			GS.Inst.DisablePreloader();
			string data = www.text;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log(www.error);
				www.Dispose();
				AndroidNativeListener.Inst.ShowToastMessage("Upload error!", 2);
				yield break;
			}
			// The displayed texture is built from the bytes that were sent, not fetched back from
			// the server; LoadImage replaces the 2x2 placeholder size.
			Texture2D uploaded = new Texture2D(2, 2);
			uploaded.LoadImage(bytes);
			profileImg.texture = uploaded;
			AndroidNativeListener.Inst.ShowToastMessage("Upload successfully.", 2);
			www.Dispose();
			// The reply may be wrapped in pre tags, which are stripped before the JSON is parsed.
			data = data.Replace("<pre>", string.Empty);
			data = data.Replace("</pre>", string.Empty);
			JSONObject jdata = new JSONObject(data);
			Debug.Log("DATA" + jdata.Print());
			// ToString on a JSON string value keeps its quotes, and Trim removes them; this stored
			// value is what submit later sends as pp.
			GS.Inst.userdata.profilePicUrl = jdata.GetField("image").ToString().Trim('"');
		}
	}

	public void OnProfileBtnClick(string str)
	{
		GS.Inst.PlaySFX(0);
		switch (str)
		{
			case "close":
			{
				iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
				break;
			}
			case "edit":
			{
				AlertUI.Inst.InitChooseAlert();
				break;
			}
			case "submit":
			{
				// Names shorter than three characters get a toast and nothing is sent; for
				// example, "ab" has length 2 and is rejected.
				if (_username.text.Length < 3)
				{
					AndroidNativeListener.Inst.ShowToastMessage("Username not valid !", 2);
					return;
				}
				// The preloader is shown with a ten-second argument before the emit, and nothing
				// in this class hides it on this path.
				GS.Inst.EnablePreloader(10f);
				JSONObject jdata = new JSONObject();
				jdata.AddField("name", _username.text);
				jdata.AddField("pp", GS.Inst.userdata.profilePicUrl);
				GS.Inst.SocketHandler_OnSocketEmit("EP", jdata);
				break;
			}
			case "logout":
			{
				GS.Inst.EnablePreloader(10f);
				JSONObject jdata = new JSONObject();
				GS.Inst.SocketHandler_OnSocketEmit("ULT", jdata);
				break;
			}
		}
	}

	internal void UpdateProfile()
	{
		DashboardUI.Inst.DashboardData();
		// Uses the same fade-out as the close button, ending in DisableScreen.
		iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject, "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInExpo));
		AndroidNativeListener.Inst.ShowToastMessage("Profile update successfully", 2);
	}

	private void DisableScreen()
	{
		transform.localScale = Vector3.zero;
	}
}
