/*
 * Holds one story panel's object and localization key, read by StoryCanvas.
 */
using UnityEngine;

public class StoryContainer : PanelBase
{
    public GameObject storyContainer;
    public string storyContentString;
    public string storyContentStringKey;

}
