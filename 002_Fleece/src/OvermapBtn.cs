using UnityEngine;
using UnityEngine.UI;

public class OvermapBtn : MonoBehaviour
{
    //set by MMEngine.initDialNodes
    public Button myBtn;
    public SuperTextMesh myTxt;
    public MMEngine MM;
    // a passage name, or a bookmark number when isBookmark is set
    public string DialToLaunch;
    public bool isBookmark;

    //call when button is pressed on the overmap or bookmark page
    public void SelectDial()
    {
        MM.queuedDial = DialToLaunch;
        // Only a dialogue node can be entered or continued; a bookmark is loaded from its own page.
        if (!isBookmark)
        {
            MM.EnterTimelineBtn.interactable = true;
            MM.ContinueLastBtn.interactable = true;
        }
    }
}
