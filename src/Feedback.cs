/*
 * Plays an accept sound, then opens the default mail client with a feedback message whose subject
 * is already filled in.
 */
using System;
using UnityEngine;

public class Feedback : MonoBehaviour
{
    public void SendEmail()
    {
        AudioManager.instance.Play("Accept");
        var email = "feedback@gamestudio.example";
        var Subject = MyEscapeURL("Space Arena Feedback");

        Application.OpenURL("mailto:" + email + "?subject=" + Subject);
    }

    private string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

}
