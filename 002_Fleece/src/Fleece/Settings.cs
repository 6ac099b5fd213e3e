/*
 * Holds the story editor's configuration as one asset: the active story and parser, inspector and
 * node-view options, drawing sizes and colors, the background grid, CSV switches, regular
 * expressions for inline markup, and an external editor name. Only sidepanelWidth and activeFolder
 * carry logic. activeFolder needs activeStory to be assigned first, because it both falls back to
 * and rebuilds against that story.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Text.RegularExpressions;

namespace Fleece
{
	[CreateAssetMenu (fileName = "Fleece Settings", menuName = "Fleece/Settings", order = 1)]
	public class Settings: ScriptableObject
	{
		[Header ("Main")]
		public Story activeStory;
		/// <summary>
		/// Reports zero while useLeftPanel is off, but the setter still stores the width, so
		/// switching the panel back on restores it.
		/// </summary>
		public float sidepanelWidth 
		{
			get
			{
				if (!useLeftPanel)
					return 0f;
				
				return _sidepanelWidth;
			}
			set
			{
				_sidepanelWidth = value;
			}
		}
		/// <summary>
		/// This field is private and has no SerializeField, so Unity does not save it, and each
		/// loaded instance starts at 250.
		/// </summary>
		private float _sidepanelWidth = 250f; 
		public int idMax = 99999;
		/// <summary>
		/// Also unsaved, and null until activeFolder is first read or assigned.
		/// </summary>
		private Folder _activeFolder;

		public Folder activeFolder
		{
			get
			{
				// Falls back to the first folder of activeStory, which requires activeStory to be
				// set and its folders list to be non-empty; this path does not call Rebuild.
				if (_activeFolder == null)
				{
					_activeFolder = activeStory.folders[0];
				}

				return _activeFolder;
			}
			set
			{
				// The folder is stored before Rebuild runs on it against activeStory, so the
				// assigned folder must be non-null.
				_activeFolder = value;
				_activeFolder.Rebuild(activeStory);
			}
		}
		public Parser parser;
		public VisitedArray visited;
		public bool showLineBreaksInRawText = false;
		public Font editingTextFont;
		public int editingTextSize = 11;
		
		[Header ("Passage Inspector")]
		public bool useLeftPanel = true;
		public bool useWordWrap = true;
		public bool showLineBreaksInParsedText = true;
		public bool showParsedText = true;
		public bool showParsedLinkText = true;
		public bool showLabels = true;
		public bool mainFoldout = true;
		public bool showNotes = true;

		[Tooltip("Sets typing focus to the raw text field when clicking on a new passage, but selects all text in the passage initially.")]
		public bool focusTextOnOpen = true;


		[Tooltip ("If true, new links will have empty names by default. Otherwise, they will be named 'New Link X'.")]
		public bool newLinksHaveEmptyNames = true;

		[Header ("Node View")]
		public bool useAltToPan = false;
		public bool zoomOnCursorPosition = true;
		public bool panToOriginWhenEnteringFolders = false;
		public bool showParentFolderAtOrigin = true;
		public float minZoom = .1f;
		public float maxZoom = 1f;
		public float zoomSpeed = -.025f;
		public float importedPassageOpacityMulti = .5f;
		public Texture2D selectionBoxTexture;
		public Texture2D bannerTexture;
		public Vector2 bannerSize = new  Vector2(32, 32);
		/// <summary>
		/// Unity reads values saved under the name bannerColor into this field.
		/// </summary>
		[FormerlySerializedAs("bannerColor")]public Color overridesBannerColor = Color.red;
		public Color notesBannerColor = Color.blue;
		public float arrowAngle = 70f;
		public float arrowSize = 16f;
		public float arrowLineWidth = 4f;
		[Range (0f, 1f)]public float linkColorInheritance = .8f;
		[Range (0f, 1f)]public float arrowColorInheritance = .2f;
		public bool showControls = true;

		[Header ("Passage/Folder Appearance")]
		public Texture2D passageTexture;
		public Texture2D passageTextureSelected;
		public Texture2D folderTexture;
		public Texture2D folderTextureSelected;
		//The possible colors a passage can be.
		public Color[] passageColors = new Color[] 
		{
			new Color32(229, 229, 229, 255),
			new Color32(255, 126, 126, 255),
			new Color32(255, 192, 129, 255),
			new Color32(255, 248, 163, 255),
			new Color32(101, 208, 119, 255),
			new Color32(125, 246, 246, 255),
			new Color32(141, 165, 255, 255),
			new Color32(236, 177, 236, 255),
		};

		//Text appearance
		public int passageFontSize = 11;
		public int passageHeaderFontSize = 12;
		public Color passageTextColor = Color.black;
		public Font passageFont;

		//Various spacings
		public Vector2 passageSize = new Vector2 (150, 120);
		public Vector2 passagePadding = new Vector2(6, 0);
		public Vector2 passageOverflow = new Vector2 (4, 4);
		public Vector2 linkSize = new Vector2 (0f, 14f);
		public Color linkIndicatorColor = new Color(1f, 0f, 0f, .5f);
		public float linkIndicatorRadius = 24f;
		public float linkIndicatorWidth = 6f;
		public int linkIndicatorTextSize = 32;

		//Folder appearance
		public Vector2 folderSize = new Vector2 (120, 94);
		public Vector2 folderPadding = new Vector2(6, 6);
		public Vector2 folderOverflow = new Vector2 (4, 2);
		
		//Background
		[Header ("Background")]
		public bool radialGrid = false;
		public Color backgroundColor;
		public Color lineColor;
		public Color bigLineColor;
		public float lineSpacing = 20f;
		public float bigLineSpacing = 100f;
		public float radialGridSize = 10000f;

		//CSV import/export settings
		[Header ("CSV Export")]
		public bool csvNotes = true;


		[Tooltip("Changing this variable on a spreadsheet will not effect folder names upon re-import, it exists to increase readibility.")]
		public bool csvFolderName = false;
		public bool csvColorIndex = false;
		public bool csvTitle = false;
		public bool csvLinkIds = false;


		[Tooltip("Changing this variable on a spreadsheet will not effect re-import, this variable exists to increase readability in what passages link to what!")]
		public bool csvLinkTitles = false;


		[Tooltip("Changing this variable on a spreadsheet will not effect titles upon re-import, it exists to increase readibility.")]
		public bool csvOriginalTitle = false;


		[Tooltip("Changing this variable on a spreadsheet will not effect re-import, it exists only to increase CSV readibility.")]
		public bool csvOriginalLinkIds = false;


		[Tooltip("Changing this variable on a spreadsheet will not effect re-import, this variable exists to increase readability in what passages link to what!")]
		public bool csvOriginalLinkTitles = false;

		[Header ("CSV Import")]

		[Tooltip("If an imported passage/link has this string as its text field, it will be deleted upon import.")]
		public string csvDeleteString = "<<DELETE>>";


		[Tooltip("If an imported passage/link has this string as its text field, it will be replaces with an empty string upon import. Used for creating new passages/links in the CSV file.")]
		public string csvEmptyString = "<<EMPTY>>";


		[Tooltip("New passages will be placed in a new folder at this offset from eachother when being imported from CSV.")]
		public Vector2 csvNewPassageOffset = new Vector2(50f, 50f);

		[Header ("Regex (Only change if you know what you're doing!)")]
		public string ifRegex = "<<\\s*if\\s*((?:\\$|#)(?:!|-)?\\w*)\\s*(?:(.*?)\\s*(\\$?(?:!|-)?\\w*))\\s*>>";
		/// <summary>
		/// An extra first group holds else plus its trailing spaces, which shifts the variable,
		/// operator and operand to groups 2 to 4.
		/// </summary>
		public string elseifRegex = "<<\\s*(else\\s*)if\\s*((?:\\$|#)(?:!|-)?\\w*)\\s*(?:(.+?)\\s*(\\$?(?:!|-)?\\w*))?\\s*>>";
		public string elseRegex = "<<\\s*else\\s*>>";
		public string endifRegex = "<<\\s*endif\\s*>>";
		/// <summary>
		/// Uses the same three groups as ifRegex, but with no keyword and only a $ prefix, as in
		/// &lt;&lt;$gold&gt;&gt;.
		/// </summary>
		public string insertRegex = "<<\\s*(\\$(?:!|-)?\\w*)\\s*(?:(.*?)\\s*(\\$?(?:!|-)?\\w*))\\s*>>";
		/// <summary>
		/// Group 2 is the shortest non-space run that lets the rest match, so &lt;&lt;set $gold +=
		/// 5&gt;&gt; gives $gold, += and 5.
		/// </summary>
		public string setRegex = "<<\\s*set\\s*(\\$(?:!|-)?\\w*)\\s*(\\S*?)\\s*(\\$?(?:!|-)?\\w*)\\s*>>";
		/// <summary>
		/// For &lt;&lt;Play(a, b)&gt;&gt; the greedy name backtracks until a parenthesis follows,
		/// which leaves Play in group 1 and a, b in group 2; commandArgRegex then splits that text
		/// on commas, spaces and newlines into a and b.
		/// </summary>
		public string commandRegex = "<<\\s*(\\S*)\\(\\s*((?:\\S|\\s)*?)\\s*\\)\\s*>>";
		public string commandArgRegex = "(?:[^,\\n ])+";
		/// <summary>
		/// &lt;&lt;#12&gt;&gt; matches both this pattern and passageNameRegex, and each gives 12 in
		/// group 1; the digits may be empty.
		/// </summary>
		public string passageIdRegex = "<<\\s*#\\s*(\\d*)\\s*>>";
		public string passageNameRegex = "<<\\s*#\\s*(.*?)\\s*>>";

		[Header ("External Text Editor (Experimental)")]
		public bool showExternalTextEditorButtons = false;
		public string externalTextEditorName = "notepad.exe";

		[Header ("Temporary Fixes")]
		[Tooltip ("Increase this value to adjust the scroll bar's size in the passage inspector.")]
		public float hiResMonitorFix;
	}
}
