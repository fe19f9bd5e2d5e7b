/*
 * Shows a timed mood reaction on a head. The sprite switches to baseName plus a mood suffix, the
 * label shows the given text with an exclamation mark and its scale tween plays, then ClearText
 * resets both after 2.5 seconds.
 */
using System.Collections;
using UnityEngine;

public class headInteraction : MonoBehaviour {
    const string STR_ExclamationMark = "!";
    const string sad = "_sad";
    const string angry = "_angry";
    const string happy = "_happy";

    public UILabel myLabel;
    public TweenScale myLabelScale;
    public UISprite mySprite;

    [HideInInspector]
    public string baseName;

    public void SetSad(string s)
    {
        mySprite.spriteName = baseName + sad;
        mySprite.gameObject.transform.localScale = new Vector3(238,249,1);
        myLabel.text = s + STR_ExclamationMark;
        myLabelScale.Play(true);
        StartCoroutine(ClearText());
    }

    public void SetHappy(string s)
    {
        mySprite.spriteName = baseName + happy;
        mySprite.gameObject.transform.localScale = new Vector3(238,249,1);
        myLabel.text = s + STR_ExclamationMark;
        myLabelScale.Play(true);
        StartCoroutine(ClearText());
    }

    public void SetAngry(string s)
    {
        mySprite.spriteName = baseName + angry;
        mySprite.gameObject.transform.localScale = new Vector3(238,249,1);
        myLabel.text = s + STR_ExclamationMark;
        myLabelScale.Play(true);
        StartCoroutine(ClearText());
    }

    /// <summary>
    /// Each Set call starts its own coroutine, so a reaction shown 1 s after another is cleared by
    /// the earlier timer about 1.5 s later.
    /// </summary>
    IEnumerator ClearText()
    {
        yield return new WaitForSeconds(2.5f);
        myLabel.text = string.Empty;
        mySprite.spriteName = baseName;
        mySprite.gameObject.transform.localScale = new Vector3(238,249,1);
    }
}
