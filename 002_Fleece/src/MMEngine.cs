  /*
   * Runs a branching dialogue game from one Unity MonoBehaviour: passage text, choice buttons,
   * menus, save slots, bookmarks, music, options and reward codes. A passage starts in Begin,
   * which hands drawstring's first line to SetText; SetText appends each line and pulls the next
   * through Continue until the end marker, then DoneReading decides between choice buttons, an OK
   * button or the end of the dialogue. Player input returns through ProgressAttempt, which
   * snapshots parserData under the passage name, advances drawstring and appends to
   * VisitedPassages, the history used to rewind, resume and bookmark. Commands inside passages
   * arrive in RunCommand through drawstring's RunCommandEvent. parserBackup only ever gains
   * unlocks and raised stats from parserData, and LoadLocks copies them back after each load.
   */
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;
  using TMPro;
  using Fleece;

  public class MMEngine : MonoBehaviour
  {
	  /// <summary>
	  /// Holds the current passage and produces every line and choice list shown here. Its
	  /// RunCommandEvent is wired to RunCommand only while this component is enabled.
	  /// </summary>
	  private Drawstring drawstring=new Drawstring();
 
	  /// <summary>
	  /// Set by the first instance to wake. The Rewards getter reads reward images through it, so
	  /// Awake must have run before Rewards is first used.
	  /// </summary>
	  public static MMEngine Instance;
	  /// <summary>
	  /// Filled once in Awake from every Character asset under Resources/Characters/. SetPortrait
	  /// searches it in order, so the first character with a matching name wins.
	  /// </summary>
	  [HideInInspector]
	  private Character[] CharacterPortraitList;

    #region Serialized Members

    [Header("Important Scripts/Files")]
	  public Story MyStory;
	  public gameState MyGameState;
	  /// <summary>
	  /// Live game data: flags, ints, locked dialogues and stats, overmap nodes, the active save
	  /// slot and both pronoun settings. Save and load methods read or replace it as a whole.
	  /// </summary>
	  public DefaultParser parserData;
	  /// <summary>
	  /// Filled at startup and after HardReset from a save-and-load of parserData. After that,
	  /// BackupLocks and LoadLocks only merge upward between it and parserData.
	  /// </summary>
	  public DefaultParser parserBackup;

	  [Header("Dialogue UI")]
	  public GameObject choiceBox;
	  public Button ContinueBtn;
	  public SuperTextMesh continueTxt;

	  public Image LeftCharacter;
	  public SuperTextMesh LeftSTAT;
	  public Image RightCharacter;
	  public SuperTextMesh RightSTAT;
	  public Image DialTextBG;
	  public ScrollRect DialTextScroller;
	  public Image OptionsTextBg;
	  public Image RightThoughtBubble;
	  public Image LeftThoughtBubble;
	  public SuperTextMesh RightThoughtText;
	  public SuperTextMesh LeftThoughtText;
	  public Image DivineBlanket;
	  public Image DivineWindow;
	  public TextMeshProUGUI DivineText;

	  [Header("Misc Image Assets")]
	  public GameObject[] TreeSet;
	  public Image LeftBG;
	  public Image RightBG;
	  public Sprite LeftBallroom;
	  public Sprite RightBallroom;
	  public Sprite LeftBedroom;
	  public Sprite RightBedroom;
	  
	  [Header("Overmap Buttons")]
	  public Button BackToOvermap;
	  public GameObject OvermapGrid;
	  public OvermapBtn OvermapPrefab;
	  public Button EnterTimelineBtn;
	  public Button ContinueLastBtn;
	  public Button BookMarkBtn;
	  public Button Outcome1Btn;
	  public SuperTextMesh Outcome1Txt;
	  public Button Outcome2Btn;
	  public SuperTextMesh Outcome2Txt;

	  [Header("Bookmark Buttons")]
	  public GameObject BookmarkGrid;
	  public GameObject BookmarkSaver;
	  public InputField BookmarkNameText;
	  public Button SaveBMBtn;
	  public Button DeleteBMBtn;
	  public Button LoadBMBtn;

	  [Header("UI Tabs")]
	  public GameObject DialogueTab;
	  public GameObject MenuTab;
	  public GameObject OptionsTab;
	  public GameObject CreditsTab;
	  public GameObject OverMapTab;
	  public GameObject BottomTab;
	  public GameObject SlotTab;
	  public GameObject BookmarkTab;

	  [Header("Cheats")] 
	  public Image SpecialName1Default;
	  public Image SpecialName1A;
	  
	  public GameObject ActiveCheatPanel;
	  public TextMeshProUGUI ActiveCheatList;
	  public TextMeshProUGUI CheatConfirm;
	  public TMP_InputField CheatCodeInput;

		[Header("Text Renderers")]
	  public Font defaultFont;
		public Color32 DarkSchemeBg;
		public Color32 DarkSchemeText;
	  public Color32 LightSchemeBg;
	  public Color32 LightSchemeText;
	  public SuperTextMesh dialogueText;
	  public SuperTextMesh OptionsText;
	  public SuperTextMesh MouseoverContent;

	  [Header("Save Slots")]
	  public SuperTextMesh Slot1txt;
	  public Button Slot1Btn;
	  public Button Slot1DelBtn;
	  bool HasSlot1;
	  public SuperTextMesh Slot2txt;
	  public Button Slot2Btn;
	  public Button Slot2DelBtn;
	  bool HasSlot2;
	  public SuperTextMesh Slot3txt;
	  public Button Slot3Btn;
	  public Button Slot3DelBtn;
	  bool HasSlot3;
	  /// <summary>
	  /// Choice labels taken from drawstring.GetChoices at passage end. ShowChoices builds one
	  /// button per entry, in this order.
	  /// </summary>
	  string[] choicesText;

    [Header("Choice Box")]
	  public Transform choiceParent;
	  /// <summary>
	  /// Index handed to MakeChoice when ProgressAttempt(true) runs. ShowChoices resets it to 0
	  /// each time the buttons are rebuilt.
	  /// </summary>
	  public int selectedChoice;
	  public Button ChoiceListPrefab;
	  public SuperTextMesh TextPrefab;
	  public Image LockPrefab;
	  /// <summary>
	  /// True only while ShowChoices is building buttons. A second ShowChoices call during that
	  /// time leaves the box visible but adds no buttons.
	  /// </summary>
	  [HideInInspector]
	  public bool isAddingLinks;
	  /// <summary>
	  /// Buttons made by initChoiceBtn for the current passage, cleared again on every rebuild,
	  /// every choice made and every DoneReading that shows OK.
	  /// </summary>
	  public List<Button> choices = new List<Button>();

    [Header("Audio")]
    [Range(0.0001f, 1)]
    public float bgmVolume = 0.2F;
    /// <summary>
    /// Target volume that CrossFadeAudio ramps the incoming track up to. setOptionsText overwrites
    /// it from the sound level.
    /// </summary>
    [Range(0.0001f, 1)]
    public float sfxVolume = 0.2F;
    /// <summary>
    /// Seconds a full crossfade takes; each frame moves both volumes by their share of deltaTime
    /// divided by this value.
    /// </summary>
    [Range(0.0001f, 5)]
    public float crossFadeTime = 1F;
    public AudioClip BtnPressSound;
    public AudioSource bgm;
    public AudioSource bgm2;
    public AudioSource SFX;
    /// <summary>
    /// The two music sources trade roles after every finished crossfade: activeBgm is the one
    /// heard, oldBgm is loaded with the next song.
    /// </summary>
    [HideInInspector]
    public AudioSource activeBgm;
    AudioSource oldBgm;
    AudioClip songPlaying;
    /// <summary>
    /// While true, any further CrossFadeAudio call ends at once without doing anything, so a song
    /// requested mid-fade is not played.
    /// </summary>
    bool audioBlendInprogress;
    /// <summary>
    /// True means the next line SetText receives replaces the dialogue text instead of being
    /// appended. SetText sets it at each end marker and clears it on the next line.
    /// </summary>
    private bool ClearUponContinue = true; //this is in response to the issue of how we noticed that OK buttons can't play
                                            //because voice triggers within the end of a passage, which wipes the whole audio system

    #endregion

    #region Properties

    public bool showingGraphics { get { return _showingGraphics; } }
    bool _showingGraphics;

    public bool showingContinue { get { return _showingContinue; } }
    bool _showingContinue;

    public bool showingChoices { get { return _showingChoices; } }
    bool _showingChoices;

    #endregion

    /// <summary>
    /// One entry is appended on each advance press. Replays skip index 0 and restart at index 1,
    /// and the rewind methods never remove the first entry.
    /// </summary>
    public List<Passage> VisitedPassages;

    private void OnEnable()
    {
      drawstring.RunCommandEvent += RunCommand;
    }

    private void OnDisable()
    {
      drawstring.RunCommandEvent -= RunCommand;
    }

    /// <summary>
    /// Keeps one engine: a later copy destroys its own GameObject. The rest of Awake still runs in
    /// either branch.
    /// </summary>
    void Awake() 
    {
      if(Instance != null) {
        Destroy(this.gameObject);
      } else {
        Instance = this; //assign whichever as an instance;
      }
      Story.settings.visited.Reset(); //this prevents incorrect "isvisited" functionality from occurring
      CharacterPortraitList = Resources.LoadAll<Character>("Characters/");

      TreeFadeStart();
    }

    /// <summary>
    /// Turns every tree image on at zero alpha and starts the staggered fade. OpenMenu calls it
    /// again when returning to the main menu or credits.
    /// </summary>
    public void TreeFadeStart()
    {
      //this is a coroutine for the trees to automatically shift in, other people can copy
      foreach (GameObject t in TreeSet)
      {
        t.SetActive(true);
        t.GetComponent<Image>().color = new Color(1, 1, 1, 0);
      }

      StartCoroutine(TreeFading());

    }

    /// <summary>
    /// Fades the trees in one at a time; each alpha climbs from 0.06 by 0.02 per frame to about 1.
    /// Once the current tree passes 0.96 the next one is pre-faded: at 0.98 it gets 0.02, at 1.00
    /// it gets 0.04, and its own loop then continues from 0.06.
    /// </summary>
    IEnumerator TreeFading()
    {
      GameObject tmp = null;
      for (int t = 0; t < TreeSet.Length; t++)
      {
        tmp = TreeSet[t];
        // OpenMenu deactivates the trees for every state except the main menu and credits, which
        // ends this coroutine part-way.
        if (!tmp.activeInHierarchy)
        {
          yield break;
        }


        Image tmpImg = tmp.GetComponent<Image>();
        for (float a = 0.02f * 3; a <= 1f; a += 0.02f)
        {
          tmpImg.color = new Color(1f, 1f, 1f, a);

          if (a > 1f - 0.02f * 2f && t < TreeSet.Length - 1) //near the end of this fade, we should start fading in the next one
          {
            TreeSet[t + 1].GetComponent<Image>().color = new Color(1f, 1f, 1f, a - (1f - 0.02f * 2f));
          }

          yield return null;
        }
      }
    }

    /// <summary>
    /// Brings the overlay to the front and hides the window's first child (its content) until the
    /// fade-in finishes and turns it back on.
    /// </summary>
    public void DivineStart()
    {
      DivineBlanket.transform.parent.gameObject.SetActive(true);
      DivineBlanket.transform.parent.SetAsLastSibling();
      DivineWindow.transform.GetChild(0).gameObject.SetActive(false);
      //initiates fading in of black blanket, white popup. 
      StartCoroutine(DivineFadingIn());
    }

    /// <summary>
    /// Alpha climbs from 0 by 0.05 per frame, about 21 frames; the black blanket stops at 80%
    /// opacity while the window reaches full white.
    /// </summary>
    IEnumerator DivineFadingIn()
    {
      for(float a = 0f; a <= 1f; a += 0.05f)
      {
        DivineBlanket.color = new Color(0f, 0f, 0f, a * 0.8f);
        DivineWindow.color = new Color(1f, 1f, 1f, a);
        yield return null;
      }
      DivineWindow.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Starts the reverse fade; the overlay parent is switched off only once the fade ends.
    /// </summary>
    public void DivineEnd()
    {
      //initiates fading out of black blanket and white popup.
      DivineBlanket.transform.parent.gameObject.SetActive(true);
      DivineWindow.transform.GetChild(0).gameObject.SetActive(true);
      DivineWindow.transform.GetChild(0).gameObject.SetActive(true);
      StartCoroutine(DivineFadingOut());
    }

    /// <summary>
    /// Alpha falls from 1 by 0.05 per frame until it drops below 0, then the whole overlay is
    /// deactivated.
    /// </summary>
    IEnumerator DivineFadingOut()
    {
      for (float a = 1f; a >= 0f; a -= 0.05f)
      {
        DivineBlanket.color = new Color(0f, 0f, 0f, a * 0.8f);
        DivineWindow.color = new Color(1f, 1f, 1f, a);
        yield return null;
      }
      DivineBlanket.transform.parent.gameObject.SetActive(false);
      yield break;
    }

    /// <summary>
    /// Each Show and Hide pair keeps the public showing flag equal to the object's active state;
    /// ProgressAttempt and FastForward read showingContinue.
    /// </summary>
    void ShowGraphics()
    {
      choiceBox.SetActive(true);
      _showingGraphics = true;
    }

    void HideGraphics()
    {
      choiceBox.SetActive(false);
      _showingGraphics = false;
    }

    void ShowContinue()
    {
      ContinueBtn.gameObject.SetActive(true);
      _showingContinue = true;
    }

    void HideContinue()
    {
      ContinueBtn.gameObject.SetActive(false);
      _showingContinue = false;
    }

    #region Startup

    /// <summary>
    /// OpenMenu ignores a state equal to MyGameState, so the main menu only opens here if
    /// MyGameState starts as something else.
    /// </summary>
    void Start()
    {
      OpenMenu(gameState.MainMenu);
      // Snapshots parserData before anything can change it, so parserBackup starts from the loaded
      // defaults.
      initBackup();
      // Takes the starting size from the options label; setOptionsText then snaps any value other
      // than 40, 45 or 50 to 40, for example 42 becomes 40.
      textSize = Mathf.RoundToInt(OptionsText.size);
      setOptionsText();
    }

    /// <summary>
    /// Begin calls OpenMenu(Scene) again, which returns early. The back button goes back to white
    /// from the green that marks a finished dialogue.
    /// </summary>
    public void StartDialogue(Passage dialogueToUse)
    {
      OpenMenu(gameState.Scene);
      Begin(dialogueToUse, true);
                BackToOvermap.image.color = Color.white;
    }

    public void EndDialogue()
    {
    }

    /// <summary>
    /// Resets the scene UI, restarts drawstring at the passage and pushes its first line into
    /// SetText, which keeps pulling lines until the passage ends. ShouldLog true restarts
    /// VisitedPassages; the replay methods pass false so a loaded history is kept.
    /// </summary>
    public void Begin(Passage atThisPassage, bool ShouldLog)
    {
            HideContinue();
      HideChoices();
      ShowGraphics();
            clearPortraits();
            HideThoughts();
            OpenMenu(gameState.Scene);

            //init dialogue as the current dialogue
            dialogueText.text = null;
            dialogueText.Rebuild();
            // Rewards is created on first use, which is why Awake must have set Instance first.
            drawstring.pcName = Rewards.pcName;
            SetText(drawstring.Begin(atThisPassage));
      //init passvisit here
      if (ShouldLog)
      {
        initDialLogging();
      }
    }

    /// <summary>
    /// SetText calls this again for every non-final line, so one passage is read in a single chain
    /// of calls whose depth equals its line count, ending at the end marker or an empty line.
    /// </summary>
    void Continue() {
      HideContinue();

      SetText(drawstring.Continue());
    }

    #endregion

    /// <summary>
    /// Leaves exactly one entry: the passage drawstring actually started on.
    /// </summary>
    void initDialLogging()
    {
      
      if(VisitedPassages.Count > 0)
      {
        VisitedPassages.Clear(); //you NEED this to get rid of the extra passageEntry that's visited first
      }

      VisitedPassages.Add(drawstring.passage); //drawstring.passage is important here, because it'll grab the first ACTUAL passage, and not starting text.
    }

    /// <summary>
    /// Pops the newest entry, then looks at the new last one; it stops there if that passage has
    /// more than one link or sits at index 1, reloads the snapshot saved for it and restarts
    /// drawstring there. Example: history A,B,C,D,E where C has three links pops E, sees D (one
    /// link), pops D and stops at C. Null entries are popped past. With one entry the loop is
    /// skipped and that entry is reloaded; with none, the fallback index is -1 and throws.
    /// </summary>
    public void GoBackToBranch()
    {
      //start at back, keeping at least the first index. if it finds something that doesn't have more than one choice, remove from list.
      //this is for the rewind operation without overmap clearing

      Debug.Log("GoBackToBranch called");


      while(VisitedPassages.Count > 1)
      {
        HideThoughts();
        Debug.Log("Trimming VisitedPassages from Count of " + VisitedPassages.Count);
        //trim back the first one.
        
        VisitedPassages.RemoveAt(VisitedPassages.Count - 1);

        int j = VisitedPassages.Count - 1; // the last remaining passage
        if(VisitedPassages[j] != null)
        {
          if(VisitedPassages[j].links.Count > 1 || j == 1)
          {
            //when we find a step with more than one choice, stop and go to that. That's our branchpoint.
            Debug.Log("Going to: " + VisitedPassages[j].name + " [" + VisitedPassages[j].links.Count + " Choices] [Position " + j + "]");         
            // LoadName restores parserData as it was when the player left this passage, because
            // ProgressAttempt saves under the passage name before advancing.
            LoadName(VisitedPassages[j].name);
            SetText(drawstring.Begin(VisitedPassages[j]));
            //return to terminate the loop now that we've found a choice-building step
            return;
          }else
          {
            Debug.Log("Going back one step...");
          }
        }
      }

      //if while loop ends because of too few items.
      Debug.Log("Hit start, loading first visited passage");
      LoadName(VisitedPassages[VisitedPassages.Count - 1].name);
      SetText(drawstring.Begin(VisitedPassages[VisitedPassages.Count - 1]));
    }

    /// <summary>
    /// Nothing in this component calls it; each step goes through ProgressAttempt, so the state is
    /// also snapshotted and logged as if pressed by the player.
    /// </summary>
    public void FastForward() //this is to handle weird desyncs, in case we lose track of the decision somehow
    {
      // Stops at a branch point (two or more links), at an end (no links) or where nothing waits to
      // be pressed on (no continue button, as when a single link shows as a choice). Otherwise it
      // advances one step and recurses, so the depth equals the run of single-link passages.
      if(drawstring.passage.links.Count > 1 || drawstring.passage.links.Count == 0)
      {
        return;
      }else if(drawstring.passage.links.Count == 1 && (dialogueText.reading || showingContinue)) //move dial step forward when we aren't at a branchpoint.
      {
        ProgressAttempt(false);
        FastForward();

      }
    }

    /// <summary>
    /// Needs at least two entries; pops the newest and restarts at the one before it with that
    /// passage's saved data.
    /// </summary>
    public void GoBackOneStep()
    {
      if (VisitedPassages.Count > 1 && VisitedPassages != null)
      {
        HideThoughts();
        VisitedPassages.RemoveAt(VisitedPassages.Count - 1);
        LoadName(VisitedPassages[VisitedPassages.Count - 1].name);
        SetText(drawstring.Begin(VisitedPassages[VisitedPassages.Count - 1]));
      }
    }

    /// <summary>
    /// Writes parserData to BackupData.save and reads that file into parserBackup. HardReset runs
    /// it again so the backup holds the cleared state.
    /// </summary>
    void initBackup()
    {
      //init backup into "code"
      SSL.SaveJSON<DefaultParser>(parserData, "BackupData.save", true);
      SSL.LoadJSON<DefaultParser>(ref parserBackup, "BackupData.save", true);

      //then load onward from there

    }

    /// <summary>
    /// Merges upward only: a flag true in parserData becomes true in the backup, and a stat keeps
    /// the larger value. Example: live 3, backup 2 gives backup 3; live 1, backup 2 leaves 2.
    /// Arrays are matched by index, so the backup arrays must be at least as long.
    /// </summary>
    public void BackupLocks()
    {
      for (int i = 0; i < parserData.LockedDialogues.Length; i++)
      {
        if (parserData.LockedDialogues[i].data == true)
        {
          parserBackup.LockedDialogues[i].data = true;
        }
      }

      for (int i = 0; i < parserData.LockedStats.Length; i++)
      {
        if (parserData.LockedStats[i].data > parserBackup.LockedStats[i].data)
        {
          parserBackup.LockedStats[i].data = parserData.LockedStats[i].data;
        }
      }

      for (int i = 0; i < parserData.DialogueNodes.Length; i++)
      {
        if (parserData.DialogueNodes[i].IsUnlocked == true)
        {
          parserBackup.DialogueNodes[i].IsUnlocked = true;
        }
      }
    }

    /// <summary>
    /// Reverse of BackupLocks with the same upward rule, so loading an older snapshot cannot take
    /// back any unlock or lower any locked stat earned since.
    /// </summary>
    public void LoadLocks()
    {

      for (int i = 0; i < parserData.LockedDialogues.Length; i++)
      {
        if (parserBackup.LockedDialogues[i].data == true)
        {
          parserData.LockedDialogues[i].data = true;
        }
      }

      for (int i = 0; i < parserData.LockedStats.Length; i++)
      {
        if (parserData.LockedStats[i].data < parserBackup.LockedStats[i].data)
        {
          parserData.LockedStats[i].data = parserBackup.LockedStats[i].data;
        }
      }

      for (int i = 0; i < parserData.DialogueNodes.Length; i++)
      {
        if (parserBackup.DialogueNodes[i].IsUnlocked == true)
        {
          parserData.DialogueNodes[i].IsUnlocked = true;
        }
      }
    }


    /// <summary>
    /// Slot data lives at slotN/slotN.data, N being MySaveSlot; slot 2 gives slot2/slot2.data.
    /// Backing up first keeps the backup ahead of what is written.
    /// </summary>
    public void SaveOverallData()
    {
      BackupLocks();
      SSL.SaveJSON<DefaultParser>(parserData, "slot" + parserData.MySaveSlot + "/" + "slot" + parserData.MySaveSlot + ".data", true);
    }

    /// <summary>
    /// The load replaces parserData, then LoadLocks puts back every unlock the backup holds.
    /// </summary>
    public void LoadOverallData()
    {
      SSL.LoadJSON<DefaultParser>(ref parserData, "slot" + parserData.MySaveSlot + "/" + "slot" + parserData.MySaveSlot + ".data", true);
      LoadLocks();
    }

    /// <summary>
    /// Per-passage snapshot under slotN/currentDial/&lt;passage&gt;.nav, plus the history in
    /// VisitedPassages.nav, which LaunchDialLastEntry reads to resume.
    /// </summary>
    public void SaveName(string SavNam)
    {
      BackupLocks();
      SSL.SaveJSON<DefaultParser>(parserData, "slot" + parserData.MySaveSlot + "/" + currentDial + "/" + SavNam + ".nav", true);
      SSL.SaveJSON<List<Passage>>(VisitedPassages, "slot" + parserData.MySaveSlot + "/" + currentDial + "/VisitedPassages.nav", true);
    }

    /// <summary>
    /// Brackets the load with BackupLocks and LoadLocks so progress made after the snapshot
    /// survives it. It also writes the current, already trimmed history to VisitedPassages.nav, so
    /// resuming later starts from the rewound point.
    /// </summary>
    public void LoadName(string LName)
    {
      BackupLocks();
      SSL.LoadJSON<DefaultParser>(ref parserData, "slot" + parserData.MySaveSlot + "/" + currentDial + "/" + LName + ".nav", true);
      SSL.SaveJSON<List<Passage>>(VisitedPassages, "slot" + parserData.MySaveSlot + "/" + currentDial + "/VisitedPassages.nav", true);
      LoadLocks();
    }

    /// <summary>
    /// drawstring returns the first line after the chosen link, which SetText then reads through to
    /// the next end marker.
    /// </summary>
    void MakeChoice(int choice)
    {
      HideChoices();
      SetText(drawstring.MakeChoice(choice));

    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the children still exist until
    /// then.
    /// </summary>
    public void DestroyAllChildren(Transform t)
    {
      foreach (Transform child in t)
      {
        Destroy(child.gameObject);
      }
    }

    /// <summary>
    /// Rebuilds every button from choicesText; forcing a canvas update lays them out in the same
    /// frame.
    /// </summary>
    void ShowChoices()
    {
      choiceBox.SetActive(true);
      _showingChoices = true;

      if(isAddingLinks == false)
      {
        isAddingLinks = true;

        selectedChoice = 0;
        choices.Clear();

        DestroyAllChildren(choiceParent);

        for (int i = 0; i < choicesText.Length; i++)
        {
          initChoiceBtn(i, choicesText[i]);
        }

        Canvas.ForceUpdateCanvases();

        isAddingLinks = false;
      }
    }

    void HideChoices() {
      choiceBox.SetActive(false);
      _showingChoices = false;
    }

    void HideThoughts()
    {
      RightThoughtBubble.gameObject.SetActive(false);
      LeftThoughtBubble.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scratch fields reused by each initChoiceBtn call; they only refer to the button currently
    /// being built.
    /// </summary>
    Image newLockIcon;
    SuperTextMesh newChoiceText;
    Button newChoiceBtn;

    /// <summary>
    /// One entry per locked or disabled tag on the choice being built; both lists are cleared at
    /// the start of each initChoiceBtn and then ANDed.
    /// </summary>
    [HideInInspector]
    public List<bool> LockedConfirmations;
    [HideInInspector]
    public List<bool> DisabledConfirmations;

    /// <summary>
    /// Using a passage at the given index (path), load a choice button for it, setting the text and
    /// attaching a function to go to it.
    /// </summary>
    /// <param name="choice"></param>
    /// <param name="text"></param>
    void initChoiceBtn(int choice, string text)
    {
      // Parses one choice label of the form [Label; keyword(value); cost(function)]hover and
      // builds its button. Tags can hide the button, disable it with a lock icon, set an energy
      // cost or attach a completion string.
      newChoiceBtn = Instantiate(ChoiceListPrefab);
      newChoiceText = Instantiate(TextPrefab);
      newLockIcon = Instantiate(LockPrefab);


      ChoiceBtn myChoiceBtn = newChoiceBtn.GetComponent<ChoiceBtn>();
      myChoiceBtn.choiceNmbr = choice;
      myChoiceBtn.MMgr = this;

      choices.Add(newChoiceBtn);

      // Parenting and scale reset nest the text under the button and the lock icon under the text.
      newChoiceBtn.transform.SetParent(choiceParent);
      newChoiceText.transform.SetParent(newChoiceBtn.transform);
      newChoiceText.transform.localScale = new Vector3(1, 1, 1);
      newChoiceBtn.transform.localScale = new Vector3(1, 1, 1);

      newLockIcon.transform.SetParent(newChoiceText.transform);

      Vector2 newPos = new Vector2();
      newPos.x = -35f;
      newPos.y = 5f;
      newLockIcon.transform.localPosition = newPos;
      newLockIcon.gameObject.SetActive(false);

      // Only the part between the first and second ']' becomes hover text; a label without ']'
      // gets an empty hover string.
      string[] hoverTextRemoval = text.Split(']');
      string fauxText = "";
      if (hoverTextRemoval.Length > 1)
      {
        fauxText = hoverTextRemoval[1];
      }
      myChoiceBtn.HoverData = fauxText; //this is empty if not found.
      // The first character is always dropped, so the label must not be empty.
      string noHoverText = hoverTextRemoval[0].Remove(0,1); //remove the opening bracket

      //assuming it found anything, meaning HI was entered

      string newText = "...";

      // Example: [Go on; locked("door"); 3(unlock gate)] splits into "Go on", " locked(\"door\")"
      // and " 3(unlock gate)".
      string[] tmpLockingStat = noHoverText.Split(';');
      if (LockedConfirmations != null)
      {
        LockedConfirmations.Clear();
      }
      if (DisabledConfirmations != null)
      {
        DisabledConfirmations.Clear();
      }
      // A segment without '(' is the visible label; a segment with one is a command, keyword
      // before '(' and value inside.
      foreach (string s in tmpLockingStat)
      {
        string[] lockingStat = s.Split('(');

        //lockingState[0] should be one of our commands to check, then the stuff in lockingState[1] should be what we compare lockingState[0] to.

        if (lockingStat.Length > 1)
        {

          // Only one leading space is trimmed; a segment that is empty before '(' makes keyword[0]
          // throw.
          string keyword = lockingStat[0];
          if(keyword[0] == ' ')
          {
            lockingStat[0] = keyword.Substring(1);
          }
          bool locksFound = false;

          // Drops the closing ')' and then a pair of surrounding double quotes, so locked("door")
          // yields door.
          string innerValue = lockingStat[1];
          innerValue = innerValue.Remove(innerValue.Length - 1);
          if (innerValue[0] == '\"')
          {
            innerValue = innerValue.Remove(innerValue.Length - 1);
            innerValue = innerValue.Substring(1);
          }

          int y = 0;
          // Matching is case-sensitive, which is why each spelling is listed.
          switch (lockingStat[0])
          {
            case "locked":
            case "Locked":
              {
                foreach (DefaultParser.BoolData lockedDialogue in parserData.LockedDialogues)
                {
                  // The value is used as a case-insensitive regular expression searched anywhere
                  // in the name, so door matches BackDoor. Only the first matching locked dialogue
                  // counts.
                  if (System.Text.RegularExpressions.Regex.IsMatch(lockedDialogue.name, innerValue, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                  {
                    LockedConfirmations.Add(lockedDialogue.data);
                    locksFound = true;
                    break;
                  }
                }

                if (locksFound) //if locksFound is true, we found a lockedDialogue of this name and so we can exit out of foreach loop now.
                {
                  // Leaves the switch, so the fallback false below is not added once a match was
                  // found.
                  break;
                } else //otherwise, try again with normal bools.
                {
                  foreach (DefaultParser.BoolData locksDial in parserData.bools)
                  {
                    if (System.Text.RegularExpressions.Regex.IsMatch(locksDial.name, innerValue, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                      LockedConfirmations.Add(locksDial.data);
                      locksFound = true;
                      break; //we found the bool, breakout
                    }
                  }

                  if (locksFound)
                  {
                    break;
                  }
                }



                //in case none are found, added in false to retain consistency for ANDing later.
                LockedConfirmations.Add(false);
                // A locked tag with no matching name adds false, which hides the choice.
                break;
              }
            case "Disabled":
            case "disabled":
              {
                // Unlike locked, both lists are searched, so a name matching in each adds two
                // entries. Any false disables the button and shows the lock icon.
                foreach (DefaultParser.BoolData disabledDialogue in parserData.LockedDialogues)
                {
                  if (System.Text.RegularExpressions.Regex.IsMatch(disabledDialogue.name, innerValue, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                  {
                    DisabledConfirmations.Add(disabledDialogue.data);
                    locksFound = true;
                    break;
                  }
                }

                foreach (DefaultParser.BoolData locksDial in parserData.bools)
                {
                  if (System.Text.RegularExpressions.Regex.IsMatch(locksDial.name, innerValue, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                  {
                    DisabledConfirmations.Add(locksDial.data);
                    locksFound = true;
                    break;
                  }
                }

                if (locksFound)
                {
                  break;
                }

                DisabledConfirmations.Add(false);
                break;
              }
            // These set the string the button runs when complete. Assignment replaces any earlier
            // one, so only the last such tag on a label survives.
            case "yourGender":
            case "YourGender":
            case "yourgender":
            case "Yourgender":
            case "yourPN":
              {
                myChoiceBtn.onCompleteFunction = "yourGender:" + innerValue;
                break;
              }
            case "theirGender":
            case "TheirGender":
            case "theirgender":
            case "Theirgender":
            case "theirPN":
              {
                myChoiceBtn.onCompleteFunction = "theirGender:" + innerValue;
                break;
              }
            case "left":
              {
                myChoiceBtn.onCompleteFunction = "left:" + innerValue;
                break;
              }
            case "divineMessage":
              {
                myChoiceBtn.onCompleteFunction = "divineMessage:" + innerValue;
                break;
              }
            // Portrait tags are accepted here and change nothing on the button.
            case "Photo":
            case "photo":
            case "portrait":
            case "Portrait":
              {
                break;
              }
            // A numeric keyword is an energy cost handled after the switch, so it is not reported
            // as a bad command.
            default:
              if(!Int32.TryParse(lockingStat[0], out y))
              {
                Debug.Log(lockingStat[0] + " is an invalid command type, please make sure it is spelt correctly");
              }
              break;

          }
          //new way of checking energy: the "(" is Energy. should be safe.
          int newInt = 0;
          // Compares the cost with the int named Energy. Example: 5(...) with Energy 3 disables
          // the button; with Energy 8 the cost and function are stored. With no Energy int, the
          // button is left as it was.
          if(Int32.TryParse(lockingStat[0], out newInt))
          {
            foreach(DefaultParser.IntData i in parserData.ints)
            {
              if(i.name == "Energy")
              {
                if(newInt <= i.data)
                {
                  myChoiceBtn.energyCost = newInt;
                  myChoiceBtn.onCompleteFunction = innerValue;
                  newChoiceBtn.interactable = true;
                }else
                {
                  newChoiceBtn.interactable = false;
                }
                break;
              }
            }
          }
          //if you get this far, anything left has to be a function.

        }
        else
        {
          // The last plain segment wins; with none, the label stays "...".
          newText = lockingStat[0];
        }
      }

      // Starts true so a label without disabled tags stays pressable.
      bool TrySetButtonStatus = true;
      if (DisabledConfirmations != null)
      {
        for (int i = 0; i < DisabledConfirmations.Count; i++)
        {
          if (DisabledConfirmations[i] == false)
          {
            TrySetButtonStatus = false;
            break;
          }
        }
      }

      // An energy cost that Energy doesn't cover has already made the choice unpressable.
      newChoiceBtn.interactable = newChoiceBtn.interactable && TrySetButtonStatus;

      // The lock icon follows disabled tags only; an energy shortfall greys the button without it.
      newLockIcon.gameObject.SetActive(!TrySetButtonStatus);

      // True means visible; every locked tag must be true for the button to stay active.
      bool TryHide = true;
      if (LockedConfirmations != null)
      {
        for (int i = 0; i < LockedConfirmations.Count; i++)
        {
          if (LockedConfirmations[i] == false)
          {
            TryHide = false;
            break;
          }
        }
      }


      myChoiceBtn.gameObject.SetActive(TryHide);

      newChoiceText.text = newText;
      newChoiceText.size = textSize;
      newChoiceText.Rebuild();
    }

    /// <summary>
    /// Returns a copy with the first character upper- or lower-cased, for example hello becomes
    /// Hello; null or empty gives an empty string.
    /// </summary>
    string changeFirstCase(string s, bool uppercase)
    {
      if (string.IsNullOrEmpty(s))
      {
        return string.Empty;
      }

      if (uppercase)
      {
        char[] a = s.ToCharArray();
        a[0] = char.ToUpper(a[0]);
        return new string(a);
      }
      else
      {
        char[] a = s.ToCharArray();
        a[0] = char.ToLower(a[0]);
        return new string(a);
      }
    }
		
		/// <summary>
		/// Receive an "HI" tag to change the name that the other character shows
		/// </summary>
		/// <param name="s"></param>
		public void SetPCName(string s)
		{
			drawstring.pcName = s;
		}
		
    /// <summary>
    /// Set the text displayed to the player.
    /// </summary>
    /// <param name="text"></param>
    public void SetText(string text) 
    {
			// Stat labels are cleared on every line.
			LeftSTAT.text = "";
			RightSTAT.text = "";
      LeftSTAT.Rebuild();
      RightSTAT.Rebuild();

      bool getNewChoices = false;

      // A null, empty or single-space line ends reading without showing any button.
      if (text == null || text == "" || text == " ")
			{
				EndDialogue();
				return;
			}

			if (text.Length > 0)
			{
				// Any ordinary line is shown and the next one pulled at once; only the end marker
				// stops the chain. Example: "Hi" then "Bye" shows Hi, a newline, then Bye.
				if (text != "[ENDOFPASSAGE]")
				{
					// The first line after an end marker replaces the previous passage's text.
					if (ClearUponContinue)
					{
						dialogueText.text = string.Empty;
						ClearUponContinue = false;
					}
					if (dialogueText.text == null || dialogueText.text == "") {
						dialogueText.text = text;
					} else
					{
						dialogueText.text += "\n" + text;
					}

					dialogueText.Rebuild();
					Continue();
				} else
				{
					// Setting the flag here makes the next passage start on a clean text box.
					getNewChoices = true;
					ClearUponContinue = true;
				}
			}

			if (getNewChoices)
			{
				// Fetched here, and fetched again inside DoneReading.
				choicesText = drawstring.GetChoices();
        int choicesLength = choicesText.Length;

				DoneReading();
			}
		}
		
    /// <summary>
    /// Seeing if the player has attempted to advance to the next point in the passage.
    /// </summary>
    /// <param name="makingChoice">True if the player selected an option to advance to a new passage, else false for no choice.</param>
    public void ProgressAttempt(bool makingChoice) 
    {
			drawstring.GetChoices();
			// A press while text is still typing only finishes the text; the next press advances.
			if (dialogueText.reading)
			{
				Debug.Log("skipping");
				dialogueText.SkipToEnd();
				return;
			}else 
			{
                HideThoughts();
				//We should advance to a new passage:
                
				if (makingChoice == true)
				{
                    // The snapshot is saved under the passage being left before advancing;
                    // GoBackToBranch and GoBackOneStep reload it by that name.
                    SaveName(drawstring.passage.name);
          MakeChoice(selectedChoice);
					choices.Clear();
					PlayContinueSound ();
          // drawstring.passage is read after the advance, so the history records the passage
          // reached.
          VisitedPassages.Add(drawstring.passage);
				}
				else
				{
					// Without a choice, a press only advances when the continue button is visible.
					if (showingContinue)
					{
                        SaveName(drawstring.passage.name);
            Continue ();
						PlayContinueSound ();
            VisitedPassages.Add(drawstring.passage);

          }
				}
			}
		}

		/// <summary>
		/// Chooses what waits for the player once a passage has been fully read.
		/// </summary>
		public void DoneReading()
		{
			choicesText = drawstring.GetChoices();

			int choicesLength = choicesText.Length;

			// Shows buttons when there are several choices, or one whose text is a real label (not
			// null, empty, "...", or NO CHOICE TEXT LISTED). A lone placeholder such as ["..."]
			// falls through to the OK button.
			if (choicesLength > 1 || (choicesLength != 0 && choicesText[0] != null && choicesText[0] != "" && choicesText[0] != "..." && choicesText[0] != "NO CHOICE TEXT LISTED"))
			{
				//means there are choices
				ShowChoices();
				return;
			}
            else if(choicesLength == 0){
				//there's either no more choices in the script, or the choicesText is empty, either way, means its a normal skip unless its the end of dialogue
				if(drawstring.passage.links.Count == 0) //this is added specifically for end of dialogues.
                {
                    //we check if links is off here because it should be 0, most likely. its the only option that'll set the end of the dial thats not a choice. its a simple flag.

                    HideContinue();
                    // No choices and no links means the dialogue is over: both boxes are hidden
                    // and the back-to-map button turns green.
                    HideChoices();
                    BackToOvermap.image.color = Color.green;
                    return;
                }
                else
                {
                    continueTxt.text = "OK";
                    continueTxt.Rebuild();
                }
			}
            else
            {
                continueTxt.text = "OK";
                continueTxt.Rebuild();
            }

    // Choice buttons from an earlier passage are removed before OK is offered.
    choices.Clear();
            DestroyAllChildren(choiceParent);

      
            ShowContinue();
    }

    /// <summary>
    /// Handles commands raised from passage text; true means handled, false means the command is
    /// unknown here. Several spellings map to the same action because matching is case-sensitive.
    /// </summary>
    bool RunCommand(string command, string[] args, Parser parser, Passage passage)
    {
			switch (command)
			{
				case "debug":
					Debug.Log(args[0]);
					return true;
				case "left":
					SetPortrait(args, true);
					return true;
				case "Left":
					SetPortrait(args, true);
					return true;
				case "right":
					SetPortrait(args, false);
					return true;
				case "Right":
					SetPortrait(args, false);
					return true;
				case "clear":
				case "Clear":
        case "clearPortraits":
        case "ClearPortraits":
					clearPortraits();
					return true;
				case "Unlock":
				case "unlock":
					unlockDial(args);
					return true;
				case "resetStats":
				case "ResetStats":
				case "resetstats":
				case "Resetstats":
					resetStats();
					return true;
				// Hands the parser to switcheroo, which sets the text inserted in place of the
				// command.
				case "s":
					switcheroo(args, parser);
					return true;
				case "unlocknode":
				case "unlockNode":
					// The last argument is the whole argument text again; it is dropped before the
					// rest are joined into the node name.
					Array.Resize(ref args, args.Length - 1);
					UnlockDialNode(args);
					return true;
				case "leftThoughts":
				case "LeftThoughts":
				case "leftthoughts":
				case "Leftthoughts":
					leftThoughts(args[args.Length-1]);
					return true;
				case "rightThoughts":
				case "RightThoughts":
				case "rightthoughts":
				case "Rightthoughts":
					rightThoughts(args[args.Length - 1]);
					return true;
          
        // Int32.Parse throws on a non-numeric argument.
        case "divineMessage":
          DivineActivate(Int32.Parse(args[0]));
          return true;

        case "BGdark":
          LeftBG.color = new Color(0f, 0f, 0f);
          RightBG.color = new Color(0f, 0f, 0f);
          return true;

        case "BGballroom":
          LeftBG.color = new Color(1f, 1f, 1f);
          RightBG.color = new Color(1f, 1f, 1f);
          LeftBG.sprite = LeftBallroom;
          RightBG.sprite = RightBallroom;
          return true;

        case "BGbedroom":
          LeftBG.color = new Color(1f, 1f, 1f);
          RightBG.color = new Color(1f, 1f, 1f);
          LeftBG.sprite = LeftBedroom;
          RightBG.sprite = RightBedroom;
          return true;

        // The last argument is dropped, as for unlocknode, and the rest are saved as an outcome by
        // SaveCustom.
        case "outcome":
          Array.Resize(ref args, args.Length - 1);
          SaveCustom(args);
          return true;

				default:
					return false;
			}
		}
        /// <summary>
        /// Joins the words back with single spaces and unlocks the first node whose Name matches
        /// exactly; ["The","Garden"] matches The Garden. BackupLocks then makes the unlock survive
        /// later loads.
        /// </summary>
        public void UnlockDialNode(string[] args)
    {
      string completeName = String.Join(" ", args);
      foreach (DefaultParser.NodeData d in parserData.DialogueNodes)
      {
        if (completeName == d.Name)
        {
          d.IsUnlocked = true;
          break;
        }
      }

              BackupLocks();
    }
    /// <summary>
    /// Each argument is a case-insensitive pattern that unlocks only the first locked dialogue it
    /// matches; BackupLocks then records the unlock.
    /// </summary>
    public void unlockDial(string[] arg)
    {

      foreach (string s in arg)
      {
        foreach (DefaultParser.BoolData d in parserData.LockedDialogues)
        {

          if (System.Text.RegularExpressions.Regex.IsMatch(d.name, s, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
          {
            d.data = true;

            break;
          }
        }
      }

              BackupLocks();
    }
    /// <summary>
    /// Clears every plain flag and int; Energy is set to 10000 instead of 0. Locked dialogues,
    /// locked stats and nodes are left alone.
    /// </summary>
    public void resetStats()
    {
      foreach (DefaultParser.BoolData b in parserData.bools)
      {
        b.data = false;


      }

      foreach (DefaultParser.IntData i in parserData.ints)
      {
        i.data = 0;
        if (i.name == "Energy")
        {
          i.data = 10000;
        }
      }
    }
    /// <summary>
    /// Clears everything, including locks and node unlocks, then re-snapshots into parserBackup;
    /// without that, LoadLocks would hand the old unlocks back.
    /// </summary>
    public void HardReset()
    {
      parserData.CurrentDialogueTree = null;

      resetStats();

      foreach (DefaultParser.BoolData b in parserData.LockedDialogues)
      {

        b.data = false;
      }

      foreach (DefaultParser.IntData i in parserData.LockedStats)
      {

        i.data = 0;
      }
      foreach (DefaultParser.NodeData n in parserData.DialogueNodes)
      {

        n.IsUnlocked = false;
      }
      initBackup();
    }
    /// <summary>
    /// Sets the parser's insert text for argument 0 or 1; any other value leaves it as it was.
    /// </summary>
    public void switcheroo(string[] arg, Parser parser)
    {
      string function = (arg[0]);
      switch (function)
      {
        case "0":
          parser.commandInsertString = "result";
          return;

        case "1":
          parser.commandInsertString = "other result"; //no need to put a number cause it won't print the first, this is a condition command
          return;
      }
    }
    /// <summary>
    /// Only shown when LockedStats[0] is 1, which LaunchDialogue sets while basic cheats are on.
    /// </summary>
    public void rightThoughts(string arg)
    {
      if (parserData.LockedStats[0].data == 1)
      {
        RightThoughtBubble.gameObject.SetActive(true);
        RightThoughtText.text = arg;
        // Height comes from the text's bottom bound, which is negative, flipped and reduced by 80;
        // a bound of -200 gives 120.
        RightThoughtBubble.rectTransform.sizeDelta = new Vector2(RightThoughtBubble.rectTransform.sizeDelta.x, (RightThoughtText.rawBottomRightTextBounds.y * -1) - 80);
        RightThoughtText.Rebuild();

      }
    }

    public void leftThoughts(string arg)
    {
      if (parserData.LockedStats[0].data == 1)
      {
        LeftThoughtBubble.gameObject.SetActive(true);

        LeftThoughtText.text = arg;
        LeftThoughtBubble.rectTransform.sizeDelta = new Vector2(LeftThoughtBubble.rectTransform.sizeDelta.x, (LeftThoughtText.rawBottomRightTextBounds.y * -1) - 80);
        LeftThoughtText.Rebuild();
      }
    }

    public void updatePronouns(string[] arg, string target)
    {
      switch (target)
      {
        case "you":
        case "You":
          break;
      }
    }
    /// <summary>
    /// Picks the first flag whose name matches arg[0] as a case-insensitive pattern and inserts one
    /// of two words from arg[1]. Example: "open~shut" inserts open when the flag is true and shut
    /// when false.
    /// </summary>
    public void parseVariable(string[] arg, Parser parser)
    {
      foreach (DefaultParser.BoolData d in parserData.bools)
      {
        if (System.Text.RegularExpressions.Regex.IsMatch(d.name, arg[0], System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
          string[] truefalse = arg[1].Split('~');
          Debug.Log(truefalse.Length);

          // Needs exactly one '~'; otherwise nothing is inserted.
          if (truefalse.Length == 2)
          {
            if (d.data)
            {
              parser.commandInsertString = truefalse[0];
            }
            else
            {
              parser.commandInsertString = truefalse[1];
            }
          }
          else
          {
            Debug.Log("the length of this argument is invalid, and needs to be exactly 2, with one value for true and one for false");
          }

          break;
        }
      }
    }
		
		void PlayContinueSound()
		{
			SFX.PlayOneShot (BtnPressSound);
		}
    
    /// <summary>
    /// Takes exactly one argument, a clip name under Resources/Music_SFX; an unknown name does
    /// nothing.
    /// </summary>
    public void SwitchBGM(string[] args)
    {
      if (args.Length != 1)
      {
        Debug.Log("too many arguments, check the dialogue line");
        return;
      }
      AudioClip tmpClip = Resources.Load<AudioClip>("Music_SFX/" + args[0]);

      if (tmpClip != null)
      {
        StartCoroutine(CrossFadeAudio(tmpClip));
      }
    }

    public void PlayBGM(string arg)
    {
      AudioClip tmpClip = Resources.Load<AudioClip>("Music_SFX/" + arg);

      if (tmpClip != null)
      {
        StartCoroutine(CrossFadeAudio(tmpClip));
      }
    }

    /// <summary>
    /// Fades the playing source down and the other source up with the new song, then swaps their
    /// roles. Example: crossFadeTime 1, bgmVolume 0.6, start volume 0.6 at 60 fps moves each volume
    /// about 0.01 per frame, about 60 frames.
    /// </summary>
    public IEnumerator CrossFadeAudio(AudioClip theSong)
    {
        // The first call makes bgm the heard source and bgm2 the incoming one.
        if (activeBgm == null)
        {
            activeBgm = bgm;
            oldBgm = bgm2;
        }
      if (audioBlendInprogress == false)
      {
        AudioClip theNewSong = theSong;

        float startAudioSource1Volume = activeBgm.volume;
        // Asking for the song already playing does nothing.
        if (theSong != songPlaying)
        {
          songPlaying = theSong;
          //we can do a cross fade
          audioBlendInprogress = true;

          oldBgm.volume = 0;
          oldBgm.clip = theNewSong;
          oldBgm.Play();

          // The loop ends as soon as either volume reaches its bound.
          while (activeBgm.volume > 0 && oldBgm.volume < bgmVolume)
          {
            activeBgm.volume -= startAudioSource1Volume * Time.deltaTime / crossFadeTime;
            oldBgm.volume += bgmVolume * Time.deltaTime / crossFadeTime;
            yield return null;
          }

          // Stopping the faded source and swapping roles makes the source now playing the new song
          // the active one.
          activeBgm.Stop();
          if (activeBgm == bgm)
          {
            activeBgm = bgm2;
            oldBgm = bgm;
          }
          else
          {
            activeBgm = bgm;
            oldBgm = bgm2;
          }
          audioBlendInprogress = false;
          yield break;


        }// else this is the same song as the current song, so we don't need to do anything really
        else
        {
          yield break;

        }
      }
        
    }

		/// <summary>
		/// Switches the visible screen; asking for the current state does nothing, not even the
		/// click sound.
		/// </summary>
		public void OpenMenu(gameState myMenu)
		{
      if(MyGameState == myMenu)
      {
        Debug.Log("already in the right menu, ignoring");
        return;
      }
      CloseTabs();
      // Trees stay visible only for the main menu and credits.
      switch (myMenu)
      {
        case gameState.MainMenu:
          break;
        case gameState.Credits:
          break;
        default:
          foreach (GameObject t in TreeSet)
          {
            t.SetActive(false);
          }
          break;
      }

			switch (myMenu)
			{
				// Returns before the click sound at the end, so opening the main menu is silent.
				case gameState.MainMenu:
					MenuTab.SetActive(true);
					MenuTab.transform.SetAsLastSibling();
          MyGameState = myMenu;

          if (!TreeSet[0].activeInHierarchy)
          {
            TreeFadeStart();
          }
          return;
				case gameState.Options:
          OptionsTab.SetActive (true);
					OptionsTab.transform.SetAsLastSibling();
					break;
				case gameState.Overmap:
					OverMapTab.SetActive(true);
					OverMapTab.transform.SetAsLastSibling();

          // Both start disabled whenever the map opens.
          EnterTimelineBtn.interactable = false;
          ContinueLastBtn.interactable = false;
          //unlock or lock bookmarks button
          CheckBookmarks();
          // The bookmark button is usable only when the active slot has at least one bookmark
          // file.
          if(BookmarkList.Count > 0)
          {
            BookMarkBtn.interactable = true;
          }else
          {
            BookMarkBtn.interactable = false;
          }
          break;

        case gameState.Scene:
					DialogueTab.SetActive(true);
					DialogueTab.transform.SetAsLastSibling();
					BottomTab.SetActive(true);
					BottomTab.transform.SetAsLastSibling();
					break;
				case gameState.LoadSlots:
					SlotTab.SetActive(true);
					SlotTab.transform.SetAsLastSibling();

          // Each delete button is shown only when its slot's data file exists.
          if (SSL.Exists ("slot1/slot1.data"))
          {
            Slot1DelBtn.gameObject.SetActive(true);
          }else
          {
            Slot1DelBtn.gameObject.SetActive(false);
          }

          if (SSL.Exists ("slot2/slot2.data"))
          {
            Slot2DelBtn.gameObject.SetActive(true);
          }else
          {
            Slot2DelBtn.gameObject.SetActive(false);
          }

          if (SSL.Exists ("slot3/slot3.data"))
          {
            Slot3DelBtn.gameObject.SetActive(true);
          }else
          {
            Slot3DelBtn.gameObject.SetActive(false);
          }


					break;

				case gameState.NewGame:
					SlotTab.SetActive(true);
					SlotTab.transform.SetAsLastSibling();
					break;

        case gameState.BookMark:
          //make bookmarks load
          BookmarkTab.SetActive(true);
          LoadBookmarkPage();

          break;
        case gameState.Credits:
          CreditsTab.SetActive (true);
          CreditsTab.transform.SetAsLastSibling();
          if (!TreeSet[0].activeInHierarchy)
          {
            TreeFadeStart();
          }
          break;
			}

			// Recorded last, so a request for the same state made during the switch is not
			// ignored.
			MyGameState = myMenu;
            //and play the sound for it
            PlayContinueSound ();
		}

		/// <summary>
		/// Hides every screen and both dialogue boxes, and disables both outcome buttons, before
		/// OpenMenu shows the one it needs.
		/// </summary>
		public void CloseTabs()
		{
			DialogueTab.SetActive (false);
			MenuTab.SetActive (false);
			OptionsTab.SetActive (false);
			CreditsTab.SetActive (false);
			OverMapTab.SetActive (false);
			BottomTab.SetActive (false);
			choiceBox.SetActive (false);
			ContinueBtn.gameObject.SetActive (false);
			SlotTab.SetActive (false);
      BookmarkTab.SetActive(false);
      BookmarkSaver.SetActive(false);

      Outcome1Btn.interactable = false;
      Outcome2Btn.interactable = false;
		}

		#region Options

		/// <summary>
		/// Initial labels are replaced on the first setOptionsText call from Start.
		/// </summary>
		string TextSizeText = "Text Size: 40 - [45] - 50";
		string SoundLevelText = "Sound Level: 3 - [2] - 1 - 0";
        
		int textSize = 45;
		int soundLevel = 2;
		string UIColorSchemeText = "UI Color Scheme: [LIGHT] - DARK";
		bool ColorScheme = true;
		
		/// <summary>
		/// Rebuilds the options label, applies the text size to three renderers and sets both
		/// volumes. Values outside the listed ones snap back: textSize to 40, soundLevel to 0.
		/// </summary>
		public void setOptionsText()
		{
			switch (textSize)
			{
				case 40:
					TextSizeText = "Text Size: [40] - 45 - 50";
					break;
				case 45:
					TextSizeText = "Text Size: 40 - [45] - 50";
					break;
				case 50:
					TextSizeText = "Text Size: 40 - 45 - [50]";
					break;
				default:
					textSize = 40;
					TextSizeText = "Text Size: [40] - 45 - 50";
					break;
			}

			switch (soundLevel)
			{
				case 0:
					SoundLevelText = "Sound Level: 3 - 2 - 1 - [0]";
					break;
				case 1:
					SoundLevelText = "Sound Level: 3 - 2 - [1] - 0";
					break;
				case 2:
					SoundLevelText = "Sound Level: 3 - [2] - 1 - 0";
					break;
				case 3:
					SoundLevelText = "Sound Level: [3] - 2 - 1 - 0";
					break;
				default:
					soundLevel = 0;
					SoundLevelText = "Sound Level: 3 - 2 - 1 - [0]";
					break;
			}
			 
			// Sound levels map to 0, 0.3, 0.6 and 1; level 0 mutes music and effects.
			bgmVolume = adjustVolume(soundLevel);
			sfxVolume = adjustVolume(soundLevel);
            if(activeBgm != null)
            {
                activeBgm.volume = bgmVolume;
            }

			SFX.volume = sfxVolume;
			
			OptionsText.text = "-OPTIONS-\n\n" +
				TextSizeText + "\n\n" +
				SoundLevelText;
			OptionsText.size = textSize;
			dialogueText.size = textSize;
			continueTxt.size = textSize;
			OptionsText.Rebuild();
			// The first call, from Start, stays silent; every later call clicks.
			if (!Launching)
			{
				PlayContinueSound();
			}else
			{
				Launching = false;
			}
		}
		
		/// <summary>
		/// True until the first setOptionsText call.
		/// </summary>
		bool Launching = true;
		/// <summary>
		/// Cycles 40, 45, 50 and back to 40.
		/// </summary>
		public void OptionsAdjustTextSize()
		{
			switch (textSize)
			{
				case 40:
					textSize = 45;
					break;
				case 45:
					textSize = 50;
					break;
				case 50:
					textSize = 40;
					break;
			}
			setOptionsText();
		}
		
		public void OptionsAdjustColorScheme()
		{
			ColorScheme = !ColorScheme;
			setOptionsText();

		}
		
		public void OptionsAdjustSound()
		{
			// Goes 0 to 3, and the fourth press wraps to 0 through the default case in
			// setOptionsText.
			soundLevel++;
			Debug.Log (soundLevel);
			setOptionsText();
		}
    /// <summary>
    /// Levels other than 1, 2 and 3 give 0.
    /// </summary>
    public float adjustVolume(int VolLevel)
    {
      float newLevel = 0.0f;

      switch (VolLevel)
      {
        case 1:
          newLevel = 0.3f;
          break;
        case 2:
          newLevel = 0.6f;
          break;
        case 3:
          newLevel = 1f;
          break;
      }

      return newLevel;
    }
		#endregion

    /// <summary>
    /// Static, so every engine shares one rewards object, built on first access.
    /// </summary>
    static SupporterRewards _rewards;
    public SupporterRewards Rewards
    {
      get
      {
        // Builds one image-to-name map for the special name buttons; the empty string belongs to
        // the default image.
        if (_rewards == null)
        {
          var list = new List<Dictionary<Image, string>>();
          list.Add(new Dictionary<Image, string>()
          {
            {Instance.SpecialName1Default, ""},
            {Instance.SpecialName1A, "Thomas"}
          });
          _rewards = new SupporterRewards(list, this);
        }
        return _rewards;
      }
    }

    /// <summary>
    /// Reports the code's result in colour, then refreshes the list of active cheats.
    /// </summary>
    public void CheckCheatCode()
    {
      if (Rewards.TryCheatCode(CheatCodeInput.text))
        CheatConfirm.text = "<color=green>Code ACCEPTED! Thanks for your support!";
      else
        CheatConfirm.text = "<color=red>Code didn't work! Retry?";

      RefreshOptionsScreen();
    }

    public void RefreshOptionsScreen()
    {
      var cheat = Rewards.ActiveCheats();
      // An empty string from ActiveCheats hides the panel.
      if (cheat == "")
      {
        ActiveCheatPanel.SetActive(false);
        return;
      }
      ActiveCheatPanel.SetActive(true);

      ActiveCheatList.text = cheat;
    }

    /// <summary>
    /// Keeps Rewards.Waiting true for half a second.
    /// </summary>
    public IEnumerator PreventCheatOverload()
    {
      Rewards.Waiting = true;
      yield return new WaitForSeconds(0.5F);
      Rewards.Waiting = false;
    }

    /// <summary>
    /// Full colour marks the chosen image; every other image Rewards returns is dimmed to half
    /// grey.
    /// </summary>
    public void SpecialNameSet(Image button)
    {
      var allBtns = Rewards.SetSpecialName(button);

      foreach (Image b in allBtns)
      {
        if (b != button)
          b.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        else
          b.color = new Color(1f,1f,1f,1f);
      }
    }

        #region Sprite and Image Loading
        /// <summary>
        /// Takes "Character.Expression", for example Hero.Happy, or "clear". The first character
        /// with that name supplies the exact expression, otherwise its Default portrait; with
        /// neither, later characters of the same name are tried.
        /// </summary>
        public void SetPortrait(string[] args, bool leftPortrait)
        {
            Debug.Log("SetPortrait called with " + args[0]);
            if (args[0] == "clear" || args[0] == "Clear")
            {
                if (leftPortrait)
                {
                    LeftCharacter.sprite = null;
                    LeftCharacter.gameObject.SetActive(false);
                }else
                {
                    RightCharacter.sprite = null;
                    RightCharacter.gameObject.SetActive(false);
                }
                return;
            }


            // The argument needs a dot; without one, portraitWords[1] is out of range.
            string[] portraitWords = args[0].Split('.');
            Sprite argSprite = null;
            Sprite defaultPortraitSprite = null;
            for (int c = 0; c < CharacterPortraitList.Length; c++)
            {
                if (CharacterPortraitList[c].name == portraitWords[0])
                { //first check for character
                    for (int p = 0; p < CharacterPortraitList[c].myPortraits.Length; p++)
                    { //should have set a list of expressions to the Character object
                        // Default is remembered while scanning, so it can serve as the fallback
                        // after the loop.
                        if (CharacterPortraitList[c].myPortraits[p].pName == "Default")
                            defaultPortraitSprite = CharacterPortraitList[c].myPortraits[p].Portrait;

                        if (CharacterPortraitList[c].myPortraits[p].pName == portraitWords[1])
                        { // then check for expression
                            argSprite = CharacterPortraitList[c].myPortraits[p].Portrait;
                            break;
                        }
                    }

                    if (argSprite != null)
                        break;
                    else if (defaultPortraitSprite != null)
                    {
                        argSprite = defaultPortraitSprite;
                        break;
                    }


                }		
			}

      if (argSprite != null)
      { //if valid
                if (leftPortrait)
                {
                    LeftCharacter.sprite = argSprite;
                    LeftCharacter.gameObject.SetActive(true);
                } else
                {
                    RightCharacter.sprite = argSprite;
                    RightCharacter.gameObject.SetActive(true);
                }
            } else
            {
                // Nothing changes when no sprite was found; the current portrait stays.
                Debug.Log("You've entered an invalid Character or portrait name " + portraitWords[0] + " and " + portraitWords[1] + " are not a valid pairing.");
            }
        }

        /// <summary>
        /// Hides both portraits through the clear path of SetPortrait.
        /// </summary>
        public void clearPortraits()
        {
            string[] x = { "clear" };
            SetPortrait(x, true);
            SetPortrait(x, false);
        }

        IEnumerator Delay(float wait)
        {
            yield return new WaitForSeconds(wait);
        }
		#endregion
    
		void Update()
		{
		}
    


		#region OverMap

		//initiates main dialogue nodes as live clickable buttons on overmap
		public void initDialNodes(string nodeName, string destination, bool isActive, bool isBookmark, Transform AttachedParent)
		{
      // Makes one overmap or bookmark button: locked nodes show ??? and cannot be pressed, and the
      // destination string goes to DialToLaunch.
      OvermapBtn newNode = Instantiate(OvermapPrefab);
      newNode.myBtn.interactable = isActive;
      newNode.isBookmark = isBookmark;

      newNode.MM = this;
      newNode.gameObject.transform.SetParent(AttachedParent);
      newNode.DialToLaunch = destination;

      if (isActive == true)
      {
        newNode.myTxt.text = nodeName;
      }
      else
      {
        newNode.myTxt.text = "???";
      }


      // Bookmark buttons are also tracked in ListedBookmarks, which LoadBookmarkPage renews.
      if (isBookmark)
      {
        ListedBookmarks.Add(newNode);
      }

      newNode.myTxt.Rebuild();

    }

		public void quit()
		{
			Debug.Log("Quit was called");
			Application.Quit();
		}

        /// <summary>
        /// Opens the map, saves slot data, then rebuilds one button per dialogue node.
        /// </summary>
        public void tmpLaunchOverMap()
        {
            OpenMenu(gameState.Overmap);
            BackToOvermap.image.color = Color.white;
            SaveOverallData();

        
        
        DestroyAllChildren(OvermapGrid.transform);

            Debug.Log("Found current screen height: " + Screen.height);
        // Screens under 1080 pixels tall get 200x200 cells; taller screens keep the grid's own
        // size.
        if(Screen.height < 1080)
        {
          
          Vector2 newCellSize = new Vector2(200,200);
          OvermapGrid.GetComponent<GridLayoutGroup>().cellSize = newCellSize;
        }

        

          for (int i = 0; i < parserData.DialogueNodes.Length; i++)
            {

            // The first node is always unlocked on screen.
            if(i == 0)
            {
              parserData.DialogueNodes[i].IsUnlocked = true;
            }
                initDialNodes(parserData.DialogueNodes[i].Name, parserData.DialogueNodes[i].FirstNodeName, parserData.DialogueNodes[i].IsUnlocked, false, OvermapGrid.transform);
            }
        }
        #endregion

		#region menu options

			public void tmpLaunchOptions()
			{
				OpenMenu(gameState.Options);
			}

			public void tmpLaunchCredits()
			{
      OpenMenu(gameState.Credits);
			}

			public void tmpLaunchMainMenu()
			{
				OpenMenu(gameState.MainMenu);
			}

			public void tmpLaunchSlotSelect()
			{
				OpenMenu(gameState.LoadSlots);
			}

			public void tmpLaunchBookmark()
			{
				OpenMenu(gameState.BookMark);
			}

    /// <summary>
    /// Name of the dialogue, or the bookmark number, that the launch and bookmark methods act on.
    /// </summary>
    public string queuedDial;
    /// <summary>
    /// Folder name for per-passage snapshots and outcomes; LaunchDialogue sets it after Begin.
    /// </summary>
    public string currentDial;
    /// <summary>
    /// Rebuilt by CheckBookmarks, in number order, on each call.
    /// </summary>
    List<BookmarkData> BookmarkList;
    BookmarkData tmpBookmark;
    List<OvermapBtn> ListedBookmarks;

      /// <summary>
      /// Starts the passage whose name equals queuedDial exactly, first setting the cheat flags;
      /// this needs at least four locked dialogues and one locked stat.
      /// </summary>
      public void LaunchDialogue()
      {
        foreach (Passage d in MyStory.passages)
        {
          if (System.Text.RegularExpressions.Regex.IsMatch(d.name, System.Text.RegularExpressions.Regex.Escape(queuedDial), System.Text.RegularExpressions.RegexOptions.IgnoreCase) && d.name == queuedDial)
          {
            if (Rewards.BasicCheats)
            {
              parserData.LockedStats[0].data = 1;
              parserData.LockedDialogues[2].data = true;
              Debug.Log("Basic Cheats found on!");
            }
            else
            {
              parserData.LockedDialogues[2].data = false;
              Debug.Log("Basic Cheats found off!");
            }

            if (Rewards.SuperCheats)
            {
              parserData.LockedDialogues[3].data = true;
              Debug.Log("Super Cheats found on!");
            }
            else
            {
              parserData.LockedDialogues[3].data = false;
              Debug.Log("Super Cheats found off!");
            }

            //initiate dialogue here, pass along parserdata
            Begin(d, true);
            currentDial = queuedDial;
            break; // this IS triggering ONLY when the name and dial pass. verified.

          }
        }

      }

      /// <summary>
      /// Resumes the queued dialogue at the end of its saved history.
      /// </summary>
      public void LaunchDialLastEntry()
      {
        currentDial = queuedDial;
        SkipToLine(queuedDial);
      }

      /// <summary>
      /// Replays the saved history from index 1: Begin for the first, then drawstring.Begin for
      /// each later entry, so the screen ends on the last passage. Fewer than two entries replay
      /// nothing.
      /// </summary>
      public void SkipToLine(string myDest)
      {
        if (SSL.Exists ("slot" + parserData.MySaveSlot + "/" + myDest + "/VisitedPassages.nav"))
        {
          SSL.LoadJSON<List<Passage>> (ref VisitedPassages, "slot" + parserData.MySaveSlot + "/" + myDest + "/VisitedPassages.nav", true);
          for(int i = 1; i < VisitedPassages.Count; i++)
          {
            if (i == 1)
            {
              Begin(VisitedPassages[1], false);
            }
            else
                          SetText(drawstring.Begin(VisitedPassages[i]));

          }

        }
      }

    /// <summary>
    /// myDest is an outcome number used as the file name, so 1 reads slotN/currentDial/1.nav.
    /// </summary>
    public void SkipToCustom(string myDest)
    {
      if (SSL.Exists("slot" + parserData.MySaveSlot + "/" + currentDial + "/" + myDest + ".nav"))
      {
        // SaveCustom writes the outcome as a BookmarkData, so its saved path is replayed.
        BookmarkData tmp = new BookmarkData();
        SSL.LoadJSON<BookmarkData>(ref tmp, "slot" + parserData.MySaveSlot + "/" + currentDial + "/" + myDest + ".nav", true);
        VisitedPassages = tmp.SavedBookmark;
        for (int i = 1; i < VisitedPassages.Count; i++)
        {
          if (i == 1)
          {
            Begin(VisitedPassages[1], false);
          }
          else
            SetText(drawstring.Begin(VisitedPassages[i]));

        }

      }
    }

    /// <summary>
    /// args[0] must be an integer, since Int32.Parse throws otherwise. Example:
    /// ["2","Happy","ending"] saves the history as Happy ending, number 2, in 2.nav.
    /// </summary>
    public void SaveCustom(string[] args)
    {
      List<string> tmp = new List<string>(args);
      tmp.RemoveAt(0);

      string[] tmpArray = tmp.ToArray();

      string tmpName = String.Join(" ", tmpArray);
      BookmarkData tmpB = new BookmarkData();
      tmpB.CustomName = tmpName; //should return without number
      tmpB.myNumber = Int32.Parse(args[0]);
      tmpB.SavedBookmark = VisitedPassages;

      SSL.SaveJSON<BookmarkData>(tmpB, "slot" + parserData.MySaveSlot + "/" + currentDial + "/" + args[0] + ".nav", true);

    }

      /// <summary>
      /// Checks the twelve bookmark numbers 1 to 12 in the slot's bookmarks folder and loads those
      /// that exist; gaps are skipped.
      /// </summary>
      public void CheckBookmarks()
      {
        BookmarkList = new List<BookmarkData>();
        BookmarkList.Clear();

        for(int i = 1; i < 13; i++)
        {
          if (SSL.Exists("slot" + parserData.MySaveSlot + "/bookmarks/" + i.ToString() + ".nav"))
          {
            BookmarkData tmp = new BookmarkData();
            SSL.LoadJSON<BookmarkData>(ref tmp, "slot" + parserData.MySaveSlot + "/bookmarks/" + i.ToString() + ".nav", true);
            BookmarkList.Add(tmp);
          }

        }
      }

      /// <summary>
      /// With no bookmarks it goes back to the main menu; each bookmark otherwise becomes a button
      /// whose destination is its number.
      /// </summary>
      public void LoadBookmarkPage()
      {
        ListedBookmarks = new List<OvermapBtn>();
        ListedBookmarks.Clear();

        DestroyAllChildren(BookmarkGrid.transform);
        CheckBookmarks();

        if(BookmarkList.Count < 1)
        { //return to title.
          tmpLaunchMainMenu();
        }

        for(int i = 0; i < BookmarkList.Count; i++)
        {
          initDialNodes(BookmarkList[i].CustomName, BookmarkList[i].myNumber.ToString(), true, true, BookmarkGrid.transform);
        }
      }

      /// <summary>
      /// Removing the listener before adding it stops repeated opens from stacking handlers. Save
      /// stays disabled until something is typed.
      /// </summary>
      public void LaunchBookmarkSaver(bool open)
      {
        BookmarkSaver.gameObject.SetActive(open);
        if(open)
        {
          BookmarkNameText.text = String.Empty;
          BookmarkNameText.onValueChanged.RemoveListener(updateBMCustomName);
          BookmarkNameText.onValueChanged.AddListener(updateBMCustomName);
          SaveBMBtn.interactable = false;
        }
      }

      string newBMName;
      /// <summary>
      /// Any non-null value enables Save, including the empty string after clearing the field.
      /// </summary>
      public void updateBMCustomName(string m)
      {
        if(m != null)
        {
          newBMName = m;
          SaveBMBtn.interactable = true;
        } else
        {
          SaveBMBtn.interactable = false;
        }
      }
      /// <summary>
      /// Stores the current history under the lowest free number from 1 to 12 and closes the saver.
      /// When all twelve exist, only a log line results and the saver stays open.
      /// </summary>
      public void SaveBookmark()
      {
        //always 12 internal numbers
        BookmarkData tmp = new BookmarkData();
        tmp.CustomName = newBMName;
        tmp.SavedBookmark = VisitedPassages;

        for (int i = 1; i < 13; i++)
        {
          if(!SSL.Exists("slot" + parserData.MySaveSlot + "/bookmarks/" + i.ToString() + ".nav"))
          {
            tmp.myNumber = i;
            SSL.SaveJSON<BookmarkData>(tmp, "slot" + parserData.MySaveSlot + "/bookmarks/" + i.ToString() + ".nav", true);
            LaunchBookmarkSaver(false);
            return;
          }
        }
        Debug.Log("There are no free bookmark spaces");
    }

    /// <summary>
    /// queuedDial is used as a bookmark number here; the saved history replaces VisitedPassages and
    /// is replayed from index 1.
    /// </summary>
    public void LoadBookMark()
    {
      BookmarkData tmp = new BookmarkData();
      if (SSL.Exists("slot" + parserData.MySaveSlot + "/bookmarks/" + queuedDial + ".nav"))
      {
        
          SSL.LoadJSON<BookmarkData>(ref tmp, "slot" + parserData.MySaveSlot + "/bookmarks/" + queuedDial + ".nav", true);
          VisitedPassages = tmp.SavedBookmark;
          for (int i = 1; i < VisitedPassages.Count; i++)
          {
            if (i == 1)
            {
              Begin(VisitedPassages[1], false);
            }
            else
              SetText(drawstring.Begin(VisitedPassages[i]));
          }
      }
    }

    /// <summary>
    /// After deleting, the page is rebuilt, which goes back to the main menu if no bookmarks
    /// remain.
    /// </summary>
    public void DeleteBookMark()
    {
      BookmarkData tmp = new BookmarkData();
      if (SSL.Exists("slot" + parserData.MySaveSlot + "/bookmarks/" + queuedDial + ".nav"))
      {
        SSL.Delete("slot" + parserData.MySaveSlot + "/bookmarks/" + queuedDial + ".nav");
        LoadBookmarkPage();
      }
    }

    /// <summary>
    /// Both branches start from a full reset so nothing carries over from the previous slot.
    /// </summary>
    public void SelectSlot(int SlotNo)
    {
      if (SSL.Exists ("slot" + SlotNo + "/slot" + SlotNo + ".data"))
      {
        HardReset();
        parserData.MySaveSlot = SlotNo;
        // LoadLocks now merges from the just-reset backup, so only this slot's own unlocks come
        // back.
        LoadOverallData();
        tmpLaunchOverMap();
        Debug.Log("Save data exists in slot " + SlotNo);
      } else
      {
        //do this when there's no data
        HardReset();
        parserData.MySaveSlot = SlotNo;
        // A new slot gets its file written at once, so it counts as existing from then on.
        SaveOverallData();
        tmpLaunchOverMap();
        Debug.Log("NO data exists in slot " + SlotNo);
      }
    }

    /// <summary>
    /// Removes the slot's whole folder, including snapshots and bookmarks. Numbers other than 1 to
    /// 3 delete without changing any button.
    /// </summary>
    public void DeleteSlotData(int SlotNo)
    {
      //delete Slot save here
      SSL.Delete("slot" + SlotNo+"/");

      switch (SlotNo)
      {
        case 1:
          Slot1DelBtn.gameObject.SetActive(false);
          break;
        case 2:
          Slot2DelBtn.gameObject.SetActive(false);
          break;
        case 3:
          Slot3DelBtn.gameObject.SetActive(false);
          break;
      }
    }

        /// <summary>
        /// Reads comma-separated key:value pairs such as theirGender:she. It returns true at the
        /// first pair it applies, so later pairs in the same string are left unapplied.
        /// </summary>
        public bool adjustPronouns(string commandList)
        {
            //we need to split this into listedcommands. for instance, theirGender:male, would only run into the problem of w/o the foreach,
            //it would default to "she" if we already altered yourGender, so we have to split it first before running the switch on each thing

            foreach (string splitCommand in commandList.Split(','))
            {
                // A segment without ':' makes command[1] out of range.
                string[] command = splitCommand.Split(':');

                if(command[0] == "yourGender")
                {
                    switch (command[1])
                    {
                        case "Male":
                        case "male":
                        case "He":
                        case "he":
                            parserData.yourGender = DefaultParser.Gender.Male;
                            return true;

                        case "Female":
                        case "female":
                        case "She":
                        case "she":
                            parserData.yourGender = DefaultParser.Gender.Female;
                            return true;
                        default:
                            break;
                    }
                }

                if (command[0] == "theirGender")
                {
                    
                    switch (command[1])
                    {
                        case "Male":
                        case "male":
                        case "He":
                        case "he":
                            Debug.Log("Setting Mala to male now!");
                            parserData.theirGender = DefaultParser.Gender.Male;
                            return true;

                        case "Female":
                        case "female":
                        case "She":
                        case "she":
                            Debug.Log("Setting Mala to female now!");
                            parserData.theirGender = DefaultParser.Gender.Female;
                            return true;
                        default:
                            break;

                    }
                   
                }

                
            }

            return false;
        }
        #endregion

    /// <summary>
    /// Index 0 and index 1 each run once per save; LockedStats[1] and [2] record that they have
    /// played. Index 0 shows pages 0 to 2; index 1 shows pages 4 to 9.
    /// </summary>
    public void DivineActivate(int ind)
    {
      switch (ind)
      {
        case 0:
          if (parserData.LockedStats[1].data == 1)
          {
            return;
          }
          DivineStart();
          DivinePage = 0;
          DivineSpeak();
          parserData.LockedStats[1].data = 1;
          break;

        case 1:
          if (parserData.LockedStats[2].data == 1)
          {
            return;
          }
          DivineStart();
          DivinePage = 4;
          DivineSpeak();
          parserData.LockedStats[2].data = 1;
          break;

        default:
          Debug.Log("[ERROR]: DivineActivate received an index it doesn't recognize: " + ind);
          break;
      }
    }

    /// <summary>
    /// Page cursor; each DivineSpeak call shows one page and moves to the next.
    /// </summary>
    int DivinePage = 0;
    public void DivineSpeak()
    {
      switch (DivinePage)
      {
        case 0:
          DivineText.text = "Don't worry. What's done can be undone." +
                            "\n\nYou are not bound by time. Once you've walked a path to its end, you can follow it back again.";
          break;

        case 1:
          DivineText.text = "Do not fear failure. You learned about them, and through insight, you gain inspiration." + 
                            "\n\nGo back now, and new forks in the path will open to you.";
          break;

        case 2:
          DivineText.text = "Find another path for them. Guide them. Help them." +
                            "\n\nI know you can do it.";
          break;

        case 4:
          DivineText.text = "Well done. We have answered a prayer, and retrieved something precious." +
                            "\n\nI'm so proud of you.";
          break;

        case 5:
          DivineText.text = "You are my greatest creation: a soul outside of time." +
                            "\n\nThrough words and glimpses, you may influence choice and consequence freely.";
          break;

        case 6:
          DivineText.text = "From chaos, bring order. From uncertainty, bring wisdom." +
                            "\n\nIn this way shall you bless mortals and retrieve the shards of what is lost.";
          break;

        case 7:
          DivineText.text = "This is your holy duty." +
                            "\n\nWe will rebuild, and we will gain strength together.";
          break;

        case 8:
          DivineText.text = "However, I must search out the next shard and coax it into an offering." + 
                            "\n\nFor now, your connection is stronger. Look back, and you may find new insight.";
          break;

        case 9:
          DivineText.text = "When the Creator provides, we shall continue." +
                            "\n\nBut for now, you have little to do but sleep.";

          break;

        // Pages 3 and 10 end the sequences: the overlay fades out and the page is not advanced.
        case 3:
        case 10:
          DivineEnd();
          return;
      }

      DivinePage++;
    }

    /// <summary>
    /// Saved record for a bookmark or an outcome.
    /// </summary>
    [System.Serializable]
    public class BookmarkData
    {
      /// <summary>
      /// Player-typed name for bookmarks, or the outcome text from SaveCustom.
      /// </summary>
      public string CustomName;
      /// <summary>
      /// Bookmark number from 1 to 12, or the outcome number.
      /// </summary>
      public int myNumber;
      /// <summary>
      /// The history replayed from index 1 when this record is loaded.
      /// </summary>
      public List<Passage> SavedBookmark;
    }
  }
