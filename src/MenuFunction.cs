/// <summary>
/// Actions and screens a menu entry can stand for: game creation, saving and loading, quitting,
/// option pages, map editing and the workshop; None is zero.
/// </summary>
public enum MenuFunction
{
	None,
	Welcome,
	CreateGameTopLevel,
	CreateDefault,
	CreateSandbox,
	CreateAdvanced,
	NewGame,
	ReturnToGame,
	ResumeLastGame,
	Save,
	SaveAs,
	Load,
	Options,
	Quit,
	QuitToMain,
	Exit,
	Editor,
	GameMenu,
	Help,
	Audio,
	Video,
	Interface,
	Controls,
	Root,
	SavePrompt,
	QuitWithoutSaving,
	ExitWithoutSaving,
	ShowOutputLogLocation,
	MapEditorBase,
	MapEditorBiomes,
	MapEditorResources,
	MapEditorRules,
	ResetMap,
	EditWorld,
	EditRules,
	ViewWorkshop
}
