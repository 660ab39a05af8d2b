/*
 * Builds the text-button menus for the welcome, new game, in-game, options and editor screens and
 * carries out their choices. ShowMenu clears the list and adds buttons that each carry a
 * linkedFunction; OnSelectedItem passes it to ExecuteFunction, which either acts or, by default,
 * calls ShowMenu to open another layout. queuedMenuFunction is state shared by both: quitting or
 * exiting with unsaved changes stores a without-saving function and shows SavePrompt, whose third
 * button runs it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicMenu : MenuListPanel
{
	public GameObject headerPrefab;
	public GameObject labelPrefab;
	public GameObject spacerPrefab;
	public RectTransform rectTransform;
	/// <summary>
	/// Set just before SavePrompt is shown; that prompt's third button is linked to it.
	/// </summary>
	public MenuFunction queuedMenuFunction;

	private Menu menu { get { return Menu.Instance; } }

	protected void Awake()
	{
		blocksWorldCursor = true;
	}

	/// <summary>
	/// ForceUpdateRectTransforms applies the new position immediately instead of waiting for the
	/// next layout pass.
	/// </summary>
	private void SetOffset( float yOffset)
	{
		rectTransform.localPosition = new Vector3(0,yOffset,0);
		rectTransform.ForceUpdateRectTransforms();
	}

	public void ShowMenu( MenuFunction type )
	{
		Show();
		// get rid of old buttons
		ClearListItems();

		switch( type )
		{
			case MenuFunction.Welcome: // default welcome screen
			{
				AddBasicButton(MenuFunction.NewGame);
				AddBasicButton(MenuFunction.ResumeLastGame);
				AddBasicButton(MenuFunction.Load);
				AddBasicButton(MenuFunction.Options);
				AddBasicButton(MenuFunction.Exit);

				// Player did not play last game, option should be disabled
				ButtonWithFunction(MenuFunction.ResumeLastGame).SetDisabledState(!PlayerPrefs.HasKey("LastSavedGame"));

				SetOffset(-100);
				break;
			}
			case MenuFunction.CreateGameTopLevel: // first step of creating a new game
			{
				AddBasicButton(MenuFunction.CreateDefault);
				AddBasicButton(MenuFunction.CreateSandbox);
				AddBasicButton(MenuFunction.CreateAdvanced);
				AddSpacer();
				AddBackButton(MenuFunction.Root);

				SetOffset(-100);
				break;
			}
			// No SetOffset here, so the offset from the previous layout is kept.
			case MenuFunction.MapEditorBase: // parent for sub menus
			{
				AddBasicButton(MenuFunction.MapEditorBiomes);
				AddBasicButton(MenuFunction.MapEditorResources);
				AddBasicButton(MenuFunction.MapEditorRules);
				AddSpacer();
				AddBackButton(MenuFunction.CreateAdvanced);
				break;
			}
			case MenuFunction.GameMenu: // Surfaced via Esc key
			{
				AddBasicButton(MenuFunction.Save);
				AddBasicButton(MenuFunction.Load);
				AddBasicButton(MenuFunction.Help);
				AddBasicButton(MenuFunction.Options);
				AddBasicButton(MenuFunction.Editor);
				AddBasicButton(MenuFunction.Quit);
				AddSpacer();
				AddBasicButton(MenuFunction.ReturnToGame);
				SetOffset(0);
				break;
			}
			case MenuFunction.Editor:
			{
				AddBasicButton(MenuFunction.ResetMap);
				// The workshop button is added only when Platform.Instance is a PlatformSteam.
				if(Platform.Instance is PlatformSteam){
					AddBasicButton(MenuFunction.ViewWorkshop);
				}
				AddBasicButton(MenuFunction.EditRules);
				AddSpacer();
				AddBackButton(MenuFunction.GameMenu);
				break;
			}
			case MenuFunction.Options:
			{
				AddHeader(MenuFunction.Options);
				AddBasicButton(MenuFunction.Audio);
				AddBasicButton(MenuFunction.Video);
				AddBasicButton(MenuFunction.Interface);
				AddBasicButton(MenuFunction.Controls);
				AddSpacer();
				AddBackButton(MenuFunction.Root);
				SetOffset(0);
				break;
			}
			// Example: Quit with a stale save queues QuitWithoutSaving, so the third button clears
			// the stale flag and returns to the welcome screen.
			case MenuFunction.SavePrompt:
			{
				AddLabel(TextDisplay.LabelForMenuFunction(MenuFunction.SavePrompt));
				AddBasicButton(MenuFunction.Save);
				AddBasicButton(MenuFunction.Root, "Cancel");
				AddBasicButton(queuedMenuFunction);
				break;
			}
			// Unknown layouts only log; the panel is still shown with an empty list.
			default:
			{
				Debug.Log("No menu layout specified for " + type);
				break;
			}
		}

		// The home panel accompanies only the welcome and new game layouts.
		if(type == MenuFunction.Welcome ||
		   type == MenuFunction.CreateGameTopLevel){
			Menu.Instance.homePanel.Show();
		}else {
			Menu.Instance.homePanel.Hide();
		}
	}

	private void AddHeader( MenuFunction function)
	{
		GameObject oHeader = Instantiate(headerPrefab, listItemGrid.transform);
		var headerScript = oHeader.GetComponent<BasicHeader>();
		headerScript.headerLabel.text = TextDisplay.LabelForMenuFunction(function);
	}

	private void AddLabel( string labelText)
	{
		GameObject oLabel = Instantiate(labelPrefab, listItemGrid.transform);
		var labelScript = oLabel.GetComponent<Text>();
		labelScript.text = labelText;
	}

	private void AddSpacer()
	{
		GameObject oSpacer = Instantiate(spacerPrefab, listItemGrid.transform);
	}

	/// <summary>
	/// Always labelled with the Back text, while linking to whichever function is passed.
	/// </summary>
	private void AddBackButton( MenuFunction linkedMenuType)
	{
		var menuItem = (BasicMenuListItem)GetListItem();
		menuItem.buttonText.text = TextDisplay.Text("Back"); // could be specialized
		menuItem.gameObject.name = linkedMenuType.ToString();
		menuItem.linkedFunction = linkedMenuType;
	}

	private void AddBasicButton( MenuFunction linkedMenuType)
	{
		var menuItem = (BasicMenuListItem)GetListItem();
		menuItem.buttonText.text = TextDisplay.LabelForMenuFunction(linkedMenuType);
		menuItem.gameObject.name = linkedMenuType.ToString();
		menuItem.linkedFunction = linkedMenuType;
	}

	private void AddBasicButton( MenuFunction linkedMenuType, string overrideLocalizationKey)
	{
		var menuItem = (BasicMenuListItem)GetListItem();
		menuItem.buttonText.text = TextDisplay.Text(overrideLocalizationKey);
		menuItem.gameObject.name = linkedMenuType.ToString();
		menuItem.linkedFunction = linkedMenuType;
	}

	/// <summary>
	/// Returns the first match or null; the cast assumes every list item is a BasicMenuListItem.
	/// </summary>
	private BasicMenuListItem ButtonWithFunction( MenuFunction function )
	{
		foreach(ListItem li in listItems){
			var bmli = (BasicMenuListItem)li;
			if(bmli.linkedFunction == function){
				return bmli;
			}
		}
		return null;
	}

	protected override void OnSelectedItem( InteractiveMenuElement selectedItem )
	{
		base.OnSelectedItem( selectedItem );
		var node = (BasicMenuListItem)selectedItem;
		// Items linked to MenuFunction.None are ignored.
		if(node.linkedFunction != MenuFunction.None){
			ExecuteFunction(node.linkedFunction);
		}
	}

	public void ExecuteFunction( MenuFunction function )
	{
		switch (function)
		{
			// Hide then ShowMenu leaves the panel shown with the new game layout.
			case MenuFunction.NewGame:
			{
				menu.homePanel.Hide();
				Hide();
				ShowMenu(MenuFunction.CreateGameTopLevel);
				break;
			}
			case MenuFunction.CreateDefault:
			{
				Hide();
				gm.CreateAndLoadDefaultStartingMap(false);
				break;
			}
			case MenuFunction.CreateSandbox:
			{
				Hide();
				gm.CreateAndLoadDefaultStartingMap(true);
				break;
			}
			case MenuFunction.CreateAdvanced:
			{
				menu.homePanel.Hide();
				Hide();
				gm.ShowCreateScreen();
				break;
			}
			case MenuFunction.ResumeLastGame:
			{
				Debug.Log("Trying to load: '" + PlayerPrefs.GetString("LastSavedGame") + "'");
				Hide();
				gm.LoadDefault(GameManager.Instance.OnLoadResultSaveFile);
				break;
			}
			case MenuFunction.Save:
			{
				menu.fileMenu.ShowSave(GameManager.Instance.currentFileName, GameManager.Instance.currentFileType, Menu.BackToRoot, null);
				break;
			}
			case MenuFunction.Load:
			{
				menu.homePanel.Hide();
				menu.fileMenu.ShowLoad(FileType.SaveFile, Menu.BackToRoot, menu.fileMenu.OnSelectedFileToLoad);
				break;
			}
			case MenuFunction.Controls:
			{
				menu.controlsMenu.Show();
				break;
			}
			case MenuFunction.Video:
			{
				menu.videoPreferencesMenu.ShowFunction(MenuFunction.Video);
				break;
			}
			case MenuFunction.Interface:
			{
				menu.videoPreferencesMenu.ShowFunction(MenuFunction.Interface);
				break;
			}
			case MenuFunction.Audio:
			{
				Menu.Instance.audioControlsPanel.Show();
				break;
			}
			case MenuFunction.Root: // back button from next level options
			{
				Menu.BackToRoot();
				break;
			}
			case MenuFunction.Help:
			{
				menu.guideMenu.Show();
				break;
			}
			case MenuFunction.ReturnToGame:
			{
				Hide();
				CustomCursor.Instance.RevertToSelect();
				SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CloseMenu);
				break;
			}
			case MenuFunction.QuitWithoutSaving:
			{
				// Clearing the flag first keeps QuitToMain from showing the save prompt again.
				GameManager.Instance.isSaveFileStale  = false;
				ExecuteFunction(MenuFunction.QuitToMain);
				break;
			}
			case MenuFunction.ExitWithoutSaving:
			{
				GameManager.Instance.isSaveFileStale  = false;
				ExecuteFunction(MenuFunction.Exit);
				break;
			}
			case MenuFunction.MapEditorResources:
			{
				menu.resourceGenMenu.Show();
				menu.resourceGenMenu.Show();
				break;
			}
			// With unsaved changes the prompt is shown and nothing is cleared; otherwise a loading
			// message is shown and the terrain settings and map are cleared before the welcome
			// screen.
			case MenuFunction.Quit:
			case MenuFunction.QuitToMain:
			{
				if(GameManager.Instance.isSaveFileStale){
					queuedMenuFunction = MenuFunction.QuitWithoutSaving;
					ShowMenu(MenuFunction.SavePrompt);
					break;
				}
				Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
				BlockManager.Instance.ClearTerrainGeneratorProperties();
				GameManager.ClearMap();
				Menu.Instance.ShowWelcome();
				break;
			}
			case MenuFunction.Exit:
			{
				// The prompt appears only in game with unsaved changes; anywhere else the
				// application quits at once.
				if(GameManager.Instance.gameState == GameState.InGame && 
				   GameManager.Instance.isSaveFileStale){
					queuedMenuFunction = MenuFunction.ExitWithoutSaving;
					ShowMenu(MenuFunction.SavePrompt);
					break;
				}
				Application.Quit();
				break;
			}
			case MenuFunction.Welcome:
			{
				Menu.Instance.ShowWelcome();
				break;
			}
			case MenuFunction.ResetMap:
			{
				gm.ResetToDefault();
				break;
			}
			case MenuFunction.EditWorld:
			{
				gm.SetWorldEditingMode(true);
				break;
			}
			case MenuFunction.EditRules:
			{
				Hide();
				Menu.Instance.editRulesMenu.ShowWithDelegate(Menu.Instance.ShowEditorFunctions, null);
				break;
			}
			case MenuFunction.ShowOutputLogLocation:
			{
				// Hide all panels because we're headed for Finder
				Menu.Instance.HideAllModalPanels();
				Platform.OpenOutputLogFolder();
				break;
			}
			case MenuFunction.ViewWorkshop:
			{
				Application.OpenURL("https://steamcommunity.com/app/860890/workshop/");
				break;
			}
			case MenuFunction.MapEditorRules:
			{
				break;
			}
			case MenuFunction.MapEditorBiomes:
			{
				break;
			}
			// Any function without its own case is treated as a menu layout, such as GameMenu,
			// Options or Editor.
			default:
			{
				ShowMenu(function);
				break;
			}
		}
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusivePermanent;
	}
}
