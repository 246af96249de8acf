/*
 * Loads the audio configuration and builds a debug menu with one play entry per loaded clip, plus
 * a Stop All entry and a toggle for the audio debug overlay. Update advances AudioManager every
 * frame. OnGUI draws the menu and, while the toggle is on, the overlay.
 */
using UnityEngine;
using AudioTestSpace;

public class AudioTest : MonoBehaviour {

 
	bool showAudioDebug = false;

    static DebugMenu.OnMenuOption stopAllAudio;
	void Start () {
        useGUILayout = false;
        // Clears existing options so this scene's entries are not added alongside others.
        DebugMenu.RemoveAllMenuOptions();

        AudioManager.Init("Audio/AudioConfig");
        for (int i = 0; i < AudioManager.audioClipCount; i++)
        {
            AudioClipInfo clipInfo = AudioManager.GetAudioClip(i); 
            if (clipInfo != null)
            {
                // Sets the label on every call and plays the clip at the origin only when pressed.
                DebugMenu.AddMenuOption(delegate(out string text, bool b)
                    {
                        text = clipInfo.id;
                        if (b)
                        {
                            AudioManager.Play(clipInfo.id, Vector2.zero);
                        }                 
                    }, "Audio");
            }
        }
        // Cached in a static field so the same delegate instance is reused on later starts.
        if (stopAllAudio == null)
        { 
            stopAllAudio = StopAllAudio; 
        }
        DebugMenu.AddMenuOption(stopAllAudio, "Audio");
        DebugMenu.AddMenuOption( DebugShowAudio , "Audio");
    }

    // Update is called once per frame
    void Update()
    {
        AudioManager.Update(Vector2.zero,1.0f);
    }

    public virtual void OnGUI()
    {
        DebugMenu.GuiUpdate();
        if (showAudioDebug)
        {
            AudioManager.OnGuiDebug();
        }
     }


    static void StopAllAudio(out string text, bool pressed)
    {
        text = "Stop All";
        if (pressed)
		{			
            AudioManager.StopAll();
		}
    }

    void DebugShowAudio(out string text, bool pressed)
    {
        // The label shows the state before the press toggles it.
        text = "Debug = " + (!showAudioDebug ? "Off" : "On");
        if (pressed)
        {
            showAudioDebug = !showAudioDebug;
        }
    }
}
