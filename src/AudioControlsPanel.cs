/*
 * Options panel that links five volume sliders to their preference keys in Awake; the back button
 * returns to the Options menu.
 */
using UnityEngine;

public class AudioControlsPanel : MenuPanel
{
	public BasicSlider masterVolume;
	public BasicSlider musicVolume;
	public BasicSlider ambientSoundVolume;
	public BasicSlider soundEffectVolume;
	public BasicSlider interfaceVolume;

	protected void Awake()
	{
		masterVolume.LinkPreference("PrefAudioMasterVolume");
		musicVolume.LinkPreference("PrefAudioMusicVolume");
		ambientSoundVolume.LinkPreference("PrefAudioAmbientSoundVolume");
		soundEffectVolume.LinkPreference("PrefAudioSoundEffectVolume");
		interfaceVolume.LinkPreference("PrefAudioInterfaceVolume");
		blocksWorldCursor = true;
	}

	public void OnBackButtonPressed()
	{
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Options);
	}

	/// <summary>
	/// Reports the panel as ModalExclusivePermanent.
	/// </summary>
	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusivePermanent;
	}
}
