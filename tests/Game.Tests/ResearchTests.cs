/*
 * Checks school research in a default game. A helper places a school on the base origin and sets
 * it to woodworking. Each test then delivers paper, advances game time and reads several things:
 * research state, unlock availability, the notification panel, the research panel and the recipe
 * list. The time steps are chosen around the helper's 20 crafts of 10 s each, 200 s in all.
 */
using System.Linq;
using Xunit;

/// <summary>
/// Job 18: a school researches the topic picked in its recipe list from paper; the completed
/// research unlocks what needs it and shows in the research panel.
/// </summary>
public class ResearchTests
{
	/// <summary>New game with a school set to research woodwork: 20 crafts of 10 s, a paper each.</summary>
	static Building SchoolResearchingWoodwork()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Building school = BuildingSteps.Place(BuildingType.School, BlockManager.Instance.baseOrigin);
		BuildingSteps.PickRecipe(school, RecipeType.ResearchWoodworking);
		return school;
	}

	[Fact]
	public void SchoolResearchCompletesAndUnlocksTheBarn()
	{
		Building school = SchoolResearchingWoodwork();
		// The barn starts locked by requirements, so the later Available result shows the research
		// unlocked it.
		Assert.Equal(BuildObjectAvailability.LockedByRequirements, UnlockManager.GetAvailability(BuildingType.Barn));

		BuildingSteps.Deliver(school, ItemType.Paper, 20);
		// 150 s is short of the 200 s the research needs, so it is not complete yet. The extra 55
		// s then brings the total to 205 s.
		BuildingSteps.RunGameSeconds(150f, 60f);
		Assert.False(Research.IsCompleted(RecipeType.ResearchWoodworking));
		BuildingSteps.RunGameSeconds(55f, 60f);

		Assert.True(Research.IsCompleted(RecipeType.ResearchWoodworking));
		Assert.Equal(BuildObjectAvailability.Available, UnlockManager.GetAvailability(BuildingType.Barn));
		Assert.Equal(TextDisplay.ResearchCompletionMessage(RecipeType.ResearchWoodworking), Menu.Instance.notificationPanel.headerLabel.text);
		// The cast to object lets Assert.Contains compare against loadedObject values.
		Assert.Contains((object)BuildingType.Barn, Menu.Instance.notificationPanel.GetComponentsInChildren<NotificationItem>().Select(n => n.dynamicIcon.loadedObject));

		Play.AcceptNotices();
		ResearchPanel panel = Menu.Instance.researchPanel;
		panel.Toggle();
		Assert.Contains(ItemType.KnowledgeWoodwork, panel.completedResearchGroup.GetComponentsInChildren<ResearchItemIcon>().Select(i => i.loadedItem));
		// Completed research leaves the list while other topics, such as stone, remain.
		Assert.DoesNotContain(RecipeType.ResearchWoodworking, panel.listItems.Select(i => i.loadedResearch));
		Assert.Contains(RecipeType.ResearchStone, panel.listItems.Select(i => i.loadedResearch));
	}

	[Fact]
	public void ACompletedResearchLeavesTheSchoolWithItsLeftoverPaper()
	{
		Building school = SchoolResearchingWoodwork();
		BuildingSteps.Deliver(school, ItemType.Paper, 25);
		// 25 papers is 5 more than the 20 crafts use, and 210 s covers the 200 s needed.
		BuildingSteps.RunGameSeconds(210f, 60f);

		Assert.True(Research.IsCompleted(RecipeType.ResearchWoodworking));
		Assert.Empty(school.currentlyAssignedRecipes);
		// The 5 unused papers stay counted under FilterSchoolKnowledge: 25 delivered minus 20
		// used.
		Assert.Equal(5, school.inventory.Count(ItemType.FilterSchoolKnowledge));

		Play.AcceptNotices();
		BuildingSteps.PickRecipe(school, RecipeType.ResearchStone);
		// One frame lets the recipe select panel fill its items before they are read.
		UnityEngine.EngineLoop.RunFrame();
		RecipeSelectItem woodwork = Menu.Instance.recipeSelectPanel.GetComponentsInChildren<RecipeSelectItem>().Single(i => i.recipe.type == RecipeType.ResearchWoodworking);
		Assert.True(woodwork.isDisabled);
		// No more paper is delivered, so the one stonework knowledge gained in 11 s must come from
		// the leftover paper.
		BuildingSteps.RunGameSeconds(11f, 60f);
		Assert.Equal(1, GameManager.Instance.researchInventory.Count(ItemType.KnowledgeStonework));
	}
}
