/*
 * Shows a leaderboard panel. InitLeaderBoardUI scales the panel to full size, fades it in and
 * creates one cell per entry of the JSON array. Escape or onCloseLeaderboard fades it out, and
 * then DisableScreen collapses it to zero scale and destroys the cells. Scale 1 or 0 is how the
 * panel is marked open or closed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
    public static LeaderboardUI Inst;
    public CanvasGroup _UI;
    public LeaderboardCell cellPrefeb;
    public RectTransform cellParent;

    internal List<LeaderboardCell> tmpList;

    private void Awake()
    {
        Inst = this;
    }

    internal void InitLeaderBoardUI(JSONObject obj)
    {
        tmpList = new List<LeaderboardCell>();
        transform.localScale = Vector3.one;
        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f,
            "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject,
            "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
        for (int i = 0; i < obj.Count; i++)
        {
            LeaderboardCell tmp = Instantiate(cellPrefeb, cellParent, false);
            tmp.rankNo.text = (i + 1).ToString();
            // Rank is the 1-based array position, so the JSON order is the ranking. The name
            // field's JSON text is stripped of its quotes, so "p1" becomes p1.
            tmp.name.text = obj[i].GetField("name").ToString().Trim(new char[] { '"' });
            tmpList.Add(tmp);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {            
            // Only a panel at full scale reacts. Once DisableScreen has set the scale to zero,
            // Escape is ignored.
            if (transform.localScale.x == 1)
                onCloseLeaderboard();
        }
    }

    void OnAlphaUpdate(float val)
    {
        _UI.alpha = val;
    }

    public void onCloseLeaderboard()
    {
        GS.Inst.PlaySFX(0);
        iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "onupdate", "OnAlphaUpdate", "onupdatetarget", gameObject,
            "time", 0.3f, "oncomplete", "DisableScreen", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutExpo));
    }

    void DisableScreen()
    {
        transform.localScale = Vector3.zero;

        for (int i = 0; i < tmpList.Count; i++)
        {
            DestroyImmediate(tmpList[i].gameObject);
        }
        tmpList.Clear();
    }
}
