/*
 * Menu handlers: leaderboard and achievements show a placeholder message, Help opens a panel paged
 * through hText by hIdx, and Online or Play fade out, load the login or AISelect scene and play
 * the Go sound.
 */
using UnityEngine;

public class localSelect : MonoBehaviour {
    public MessageGUI message;
    public NGUIFading fading;

    public TweenTransform helpPanel;
    public TweenTransform[] hText;
    private int hIdx = 0;

    void Start() {
    }

    public void Leaders() {
        message.Message("Coming Soon!");
    }

    public void Achievements() {
        message.Message("Coming Soon!");
    }

    public void Help() {
        helpPanel.Play(true);
    }

    public void MenuBack() {
        if(hIdx == 0) {
            return;
        }
        // Plays the current page in reverse, then steps back; with hIdx 2 this hides page 2 and
        // shows page 1.
        hText[hIdx--].Play(false);
        hText[hIdx].Play(true);
    }

    public void MenuDismiss() {
        helpPanel.Play(false);
    }

    public void MenuNext() {
        if(hIdx == hText.Length-1) {
            return;
        }
        hText[hIdx++].Play(false);
        hText[hIdx].Play(true);
    }

    public void Online() {
        fading.FadeOut();
        TransitionManager.Instance.LoadScene("login", true);		
        AudioController.Play("Go");
    } 

    public void Play() {
        StaticUtils.IsLocalGame = true;
        fading.FadeOut();
        TransitionManager.Instance.LoadScene("AISelect", true);
        AudioController.Play("Go");
    }

    void Update() {
    }
}
