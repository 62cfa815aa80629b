/*
 * Native bridge: toasts and image picks are only logged here. A picked path comes back through
 * OnImagePicked, which reads the file and starts the profile upload behind a preloader of up to 10
 * seconds.
 */
using System.IO;
using UnityEngine;

public class AndroidNativeListener : MonoBehaviour
{
    public static AndroidNativeListener Inst;

    void Awake()
    {
        Inst = this;
    }

    internal void ShowToastMessage(string msg, int seconds)
    {
        Debug.Log("Toast: " + msg);
    }

    internal void PickImage(string source)
    {
        Debug.Log("PickImage: " + source);
    }

    // The phone's answer to PickImage.
    public void OnImagePicked(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        GS.Inst.EnablePreloader(10);
        StartCoroutine(ProfileUI.Inst.UploadProfile(GS.Inst.uploadURL, bytes));
    }
}
