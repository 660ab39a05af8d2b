/*
 * These tests work the options menus the way a player would. ClickMenu, OpenPreference and
 * ChooseOption each find one button by its linked function, preference key or option string, click
 * it through the event system, and run one frame so the menu can react. A category must be opened
 * with OpenPreference before ChooseOption can find its options. Both helpers search the video
 * preferences menu's grids, and the interface options are reached through those same grids.
 * GameStart.ToWelcomeMenu is called a second time to check which choices survive a restart. Tests
 * that change a stored preference set it back at the end.
 */
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 7: the options menus (audio, video, interface, controls, language).</summary>
public class OptionsTests
{
	static void ClickMenu(MenuFunction function)
	{
		// First throws when no shown button has this function, so the wanted menu must already be
		// open.
		BasicMenuListItem button = Menu.Instance.basicMenu.GetComponentsInChildren<BasicMenuListItem>().First(b => b.linkedFunction == function);
		EventSystem.Click(button.gameObject);
		EngineLoop.RunFrame();
	}

	static PreferenceCategoryItem OpenPreference(string key)
	{
		VideoPreferencesMenu menu = Menu.Instance.videoPreferencesMenu;
		// The category row is found by its preference key. Clicking it fills the option grid that
		// ChooseOption searches.
		PreferenceCategoryItem category = menu.categoryItemGrid.GetComponentsInChildren<PreferenceCategoryItem>().First(c => c.preferenceKey == key);
		EventSystem.Click(category.gameObject);
		EngineLoop.RunFrame();
		return category;
	}

	static void ChooseOption(string option)
	{
		// Each option button carries its preference option string as its loaded object, so the
		// cast to string and the string comparison identify it.
		ListButton button = Menu.Instance.videoPreferencesMenu.listItemGrid.GetComponentsInChildren<ListButton>().First(b => (string)b.loadedObject == option);
		EventSystem.Click(button.gameObject);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void AudioAndVideoChoicesApplyAndAreKeptForTheNextStart()
	{
		GameStart.ToWelcomeMenu();
		ClickMenu(MenuFunction.Options);
		ClickMenu(MenuFunction.Audio);
		// The slider works on a 0 to 100 scale: 40 is expected to be stored as a master volume of
		// 0.4.
		Menu.Instance.audioControlsPanel.masterVolume.slider.value = 40f;
		Menu.Instance.audioControlsPanel.OnBackButtonPressed();
		EngineLoop.RunFrame();
		ClickMenu(MenuFunction.Video);
		PreferenceCategoryItem shadows = OpenPreference(Preferences.PrefVideoKeyShadows);
		ChooseOption(Preferences.PrefGenericOptionLow);

		Assert.Equal(0.4f, Preferences.masterVolume, 3);
		Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
		Assert.Equal(TextDisplay.Text("Low"), shadows.preferenceValueLabel.text);
		// Preferences are expected in PlayerPrefs.txt under the persistent data path, with one
		// line holding the shadows key and ending in the chosen value, Low.
		string[] stored = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
		Assert.Contains(stored, line => line.Contains(Preferences.PrefVideoKeyShadows) && line.EndsWith("Low"));

		// A new process starts from the engine's own quality settings.
		QualitySettings.shadows = ShadowQuality.All;
		GameStart.ToWelcomeMenu();
		Assert.Equal(0.4f, Preferences.masterVolume, 3);
		Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
		ClickMenu(MenuFunction.Options);
		ClickMenu(MenuFunction.Audio);
		// The reopened audio panel is expected to show the stored volume on its slider again, 40.
		Assert.Equal(40f, Menu.Instance.audioControlsPanel.masterVolume.slider.value);
	}

	[Fact]
	public void InterfaceScalingAndAutosaveChoicesTakeEffect()
	{
		GameStart.ToWelcomeMenu();
		ClickMenu(MenuFunction.Options);
		ClickMenu(MenuFunction.Interface);
		OpenPreference(Preferences.PrefInterfaceKeyScaling);
		// The 1.50x option is expected to give constant pixel size at a scale factor of 1.5. Auto
		// is expected to switch back to scaling with screen size.
		ChooseOption(Preferences.PrefInterfaceOptionScaling1_50x);
		Assert.Equal(UnityEngine.UI.CanvasScaler.ScaleMode.ConstantPixelSize, Menu.Instance.canvasScaler.uiScaleMode);
		Assert.Equal(1.5f, Menu.Instance.canvasScaler.scaleFactor);
		ChooseOption(Preferences.PrefInterfaceOptionScalingAuto);
		Assert.Equal(UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize, Menu.Instance.canvasScaler.uiScaleMode);

		OpenPreference(Preferences.PrefInterfaceKeyAutosave);
		// Interval option 3 is expected to give 180 seconds between autosaves, and Off is expected
		// to give 0.
		ChooseOption(Preferences.PrefInterfaceOptionAutosaveInterval3);
		Assert.Equal(180f, TimeManager.autosaveIntervalSeconds);
		ChooseOption(Preferences.PrefGenericOptionOff);
		Assert.Equal(0f, TimeManager.autosaveIntervalSeconds);
		// The autosave preference is reset to its default so later tests don't inherit Off.
		Preferences.SetValueForKey(Preferences.PrefInterfaceKeyAutosave, Preferences.DefaultForKey(Preferences.PrefInterfaceKeyAutosave));
	}

	[Fact]
	public void ARebindFromTheControlsMenuIsKeptForTheNextStartUntilReset()
	{
		GameStart.ToWelcomeMenu();
		ClickMenu(MenuFunction.Options);
		ClickMenu(MenuFunction.Controls);
		ControlsMenu controls = Menu.Instance.controlsMenu;
		GameActionSet actions = CustomCursor.Instance.userInput.gameActionSet;
		ControlsListItem helpRow = controls.listItemGrid.GetComponentsInChildren<ControlsListItem>().First(r => r.loadedObject == actions.Help);
		// Clicking the Help row is expected to start listening for a key: its label shows "..."
		// and the interrupt overlay appears.
		EventSystem.Click(helpRow.gameObject);
		Assert.Equal("...", helpRow.keyLabel.text);
		Assert.True(controls.listenInterruptOverlay.activeSelf);

		// Listening finds the pressed key: the plug-in binds it and reports it to the set.
		KeyBindingSource pressed = new KeyBindingSource(Key.N);
		actions.Help.StopListeningForBinding();
		actions.Help.AddBinding(pressed);
		// Calling OnBindingAdded directly is the step the menu reacts to. It is expected to close
		// the overlay and replace the "..." label with the new key.
		actions.ListenOptions.OnBindingAdded(actions.Help, pressed);
		Assert.False(controls.listenInterruptOverlay.activeSelf);
		Assert.NotEqual("...", helpRow.keyLabel.text);

		GameStart.ToWelcomeMenu();
		// The restart builds a new action set, so it is fetched again before the stored N binding
		// is checked.
		actions = CustomCursor.Instance.userInput.gameActionSet;
		Assert.True(actions.Help.Bindings.Contains(pressed));
		ClickMenu(MenuFunction.Options);
		ClickMenu(MenuFunction.Controls);
		// Reset is expected to remove the binding from the live set at once, and from the stored
		// bindings as well. The second restart below checks the stored side.
		Menu.Instance.controlsMenu.OnResetButtonPressed();
		Assert.False(actions.Help.Bindings.Contains(pressed));
		GameStart.ToWelcomeMenu();
		Assert.False(CustomCursor.Instance.userInput.gameActionSet.Help.Bindings.Contains(pressed));
	}

	[Fact]
	public void CancellingAListenLeavesTheBindingsAsTheyWere()
	{
		GameStart.ToWelcomeMenu();
		ClickMenu(MenuFunction.Options);
		ClickMenu(MenuFunction.Controls);
		ControlsMenu controls = Menu.Instance.controlsMenu;
		GameActionSet actions = CustomCursor.Instance.userInput.gameActionSet;
		ControlsListItem pauseRow = controls.listItemGrid.GetComponentsInChildren<ControlsListItem>().First(r => r.loadedObject == actions.TogglePause);
		string keyShown = pauseRow.keyLabel.text;
		EventSystem.Click(pauseRow.gameObject);

		// Cancelling is expected to stop listening, hide the overlay and restore the label shown
		// before the click. TogglePause must end with exactly one binding.
		controls.CancelListen();

		Assert.False(actions.IsListeningForBinding);
		Assert.False(controls.listenInterruptOverlay.activeSelf);
		Assert.Equal(keyShown, pauseRow.keyLabel.text);
		Assert.Single(actions.TogglePause.Bindings);
	}

	[Fact]
	public void ChoosingALanguageReloadsTheTextsOfTheMenus()
	{
		GameStart.ToWelcomeMenu();
		// finally sets the language back to English even if an assertion fails, so later tests see
		// English text.
		try
		{
			ClickMenu(MenuFunction.Options);
			ClickMenu(MenuFunction.Interface);
			OpenPreference(Preferences.PrefInterfaceKeyLanguage);
			ChooseOption(Preferences.PrefInterfaceOptionLanguageGerman);

			// The game has no German text: English shows, marked as untranslated.
			Assert.Equal("de", Preferences.ValueForKey(Preferences.PrefInterfaceKeyLanguage));
			PreferenceCategoryItem language = Menu.Instance.videoPreferencesMenu.categoryItemGrid.GetComponentsInChildren<PreferenceCategoryItem>().First(c => c.preferenceKey == Preferences.PrefInterfaceKeyLanguage);
			// Going back to the basic menu shows that the other menus' texts were reloaded too,
			// not only the language row.
			Assert.Equal("*Language*", language.buttonText.text);
			Menu.Instance.videoPreferencesMenu.OnBackButtonPressed();
			EngineLoop.RunFrame();
			Assert.Contains(Menu.Instance.basicMenu.GetComponentsInChildren<BasicMenuListItem>(), b => b.buttonText.text == "*Audio*");

			ClickMenu(MenuFunction.Interface);
			OpenPreference(Preferences.PrefInterfaceKeyLanguage);
			ChooseOption(Preferences.PrefInterfaceOptionLanguageDefaultEnglish);
			// Choosing English again is expected to take effect at once: Text("Back") returns the
			// plain word, without asterisks.
			Assert.Equal("Back", TextDisplay.Text("Back"));
		}
		finally
		{
			Preferences.SetValueForKey(Preferences.PrefInterfaceKeyLanguage, Preferences.PrefInterfaceOptionLanguageDefaultEnglish);
		}
	}
}
