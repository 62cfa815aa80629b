/*
 * Downloads an image from a URL relative to GS.Inst.imgPath into the icon RawImage and spins the
 * preloader image while the request is pending. LoadIMG starts the Load coroutine, which cleans
 * the URL, waits on WWW and sets isLoaded only when there is no error. OnDisable stops any pending
 * download.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IMGLoader : MonoBehaviour
{
    public RawImage icon;
    public Image preloader;
    Texture2D tmp;

    RectTransform _rectLoader;
    internal bool isLoaded;

    private void Awake()
    {
        _rectLoader = preloader.GetComponent<RectTransform>();
    }

    void ShowPreLoader(bool show)
    {
        preloader.gameObject.SetActive(show);
    }

    internal void LoadIMG(string url)
    {
        // An empty URL only hides the preloader, and nothing loads while this component is
        // disabled.
        if (url == string.Empty)
        {
            ShowPreLoader(false);
            return;
        }

        if (enabled)
            StartCoroutine(Load(url));
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Load(string url)
    {
        ShowPreLoader(true);
        // Example: a b\c.png loses the backslash and gets its space encoded, giving a%20bc.png
        // appended to imgPath.
        url = url.Replace("http:\\/\\/", string.Empty);
        url = url.Replace("\\", string.Empty);
        url = url.Replace(" ", "%20");
        url = GS.Inst.imgPath + url;
        
        WWW www = new WWW(url);

        yield return www;
        ShowPreLoader(false);

        if (string.IsNullOrEmpty(www.error))
        {
            isLoaded = true;
            icon.texture = www.texture;
        }
        www.Dispose();
    }

    private void Update()
    {
        // The preloader turns 3 degrees each frame, and only while it is shown.
        if (preloader.gameObject.activeSelf)
            _rectLoader.Rotate(_rectLoader.forward, -3);
    }
}
