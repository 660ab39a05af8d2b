//Enumerated list of game self-defined states their uses
public enum GameState
{
    // Default state: shouldn't be used
    None,
    //  Default launch state, loading the game, flash splash, select demo, campaign etc. and tutorials come from this state
    LaunchMenus,
    // Build a custom level using the map editor assets, save and share with community
    MapEditor,
    // Actual in-game state
    InGame
}
