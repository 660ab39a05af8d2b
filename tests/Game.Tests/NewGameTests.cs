using Xunit;

/// <summary>Job 2: a new game from the welcome menu creates the world and its base.</summary>
public class NewGameTests
{
	[Fact]
	public void DefaultNewGameCreatesTheWorldWithItsBase()
	{
		NewGame.Create(MenuFunction.CreateDefault);

		Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
		Assert.Equal(1, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base));
		Assert.NotEmpty(BlockManager.Instance.blocks);
	}
}
