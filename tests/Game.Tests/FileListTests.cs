/*
 * Tests run the load list of the file menu against saves written on disk. SaveThreeGames clears
 * the saves, writes three games and backdates two of them so their order by modification time
 * differs from their order by name, then opens the list. ClickPopupButton clicks the popup button
 * with the given label and runs a frame so the result appears. One test sorts, selects and
 * confirms a delete; the other cancels a delete started from a right-click.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 6: the file menu's list of saves: sort, select and delete.</summary>
public class FileListTests
{
	private static void SaveThreeGames()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameFiles.ClearSaves();
		GameFiles.SaveAs("Bravo");
		GameFiles.SaveAs("Alpha");
		GameFiles.SaveAs("Charlie");
		// Charlie stays newest, Bravo is an hour old and Alpha two hours, so newest first is
		// Charlie, Bravo, Alpha, the reverse of name order.
		File.SetLastWriteTime(Path.Combine(GameFiles.SaveFolder, "Bravo.sav"), DateTime.Now.AddHours(-1));
		File.SetLastWriteTime(Path.Combine(GameFiles.SaveFolder, "Alpha.sav"), DateTime.Now.AddHours(-2));
		// The list opens after the times are set, so it reads the backdated values.
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Load);
		EngineLoop.RunFrame();
	}

	private static void ClickPopupButton(string label)
	{
		EventSystem.Click(Menu.Instance.cursorPopupMenu.GetComponentsInChildren<LabelButton>().First(b => b.label.text == label).gameObject);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void FileListSortsSelectsAndDeletesSaves()
	{
		SaveThreeGames();
		FileMenu fileMenu = Menu.Instance.fileMenu;
		fileMenu.OnSortButtonPressed();
		ClickPopupButton("Modified Descending");
		Assert.Equal(new[] { "Charlie", "Bravo", "Alpha" }, GameFiles.RowNames());

		fileMenu.OnSortButtonPressed();
		ClickPopupButton("Alphabetical Ascending");
		Assert.Equal(new[] { "Alpha", "Bravo", "Charlie" }, GameFiles.RowNames());
		Assert.Equal("Alphabetical Ascending", fileMenu.sortButtonText.text);

		EventSystem.Click(GameFiles.Row("Bravo").gameObject);
		Assert.True(GameFiles.Row("Bravo").isSelected);
		Assert.Equal("Bravo", fileMenu.fileNameInputField.text);
		Assert.True(fileMenu.actionButton.interactable);
		Assert.True(fileMenu.deleteButton.interactable);

		fileMenu.OnDeleteButtonPressed();
		ModalMessagePanel message = Menu.Instance.modalMessagePanel;
		// The confirmation names the file with its extension.
		Assert.Equal("Confirm Delete 'Bravo.sav'?", message.messageLabel.text);
		EventSystem.Click(message.GetComponentsInChildren<BasicMenuListItem>().First(b => b.buttonText.text == "OK").gameObject);
		EngineLoop.RunFrame();

		Assert.Equal(new[] { "Alpha", "Charlie" }, GameFiles.RowNames());
		Assert.False(File.Exists(Path.Combine(GameFiles.SaveFolder, "Bravo.sav")));
		Assert.False(message.IsVisible());
		// Once the file is deleted the selection is cleared: the action button is disabled and the
		// name field is empty.
		Assert.False(fileMenu.actionButton.interactable);
		Assert.Equal("", fileMenu.fileNameInputField.text);

		// The sort is kept for the next time the list opens.
		fileMenu.OnCancelButtonPressed();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Load);
		EngineLoop.RunFrame();
		Assert.Equal(new[] { "Alpha", "Charlie" }, GameFiles.RowNames());
		// Returns the list to the recent-first sort, since the chosen sort carries over to later
		// openings.
		fileMenu.SortRecent(null);
	}

	[Fact]
	public void RightClickDeleteCanBeCancelledAndKeepsTheFile()
	{
		SaveThreeGames();
		ListButton alpha = GameFiles.Row("Alpha");

		// Calls the row's secondary-click handler directly, as a right-click would; it selects the
		// row and opens the popup that holds Delete....
		alpha.secondaryClickStateDelegate(alpha, true);
		Assert.True(alpha.isSelected);
		ClickPopupButton("Delete...");
		ModalMessagePanel message = Menu.Instance.modalMessagePanel;
		Assert.True(message.IsVisible());
		EventSystem.Click(message.GetComponentsInChildren<BasicMenuListItem>().First(b => b.buttonText.text == "Cancel").gameObject);

		Assert.False(message.IsVisible());
		// Cancelling closes the panel and leaves both the file and its row in place.
		Assert.True(File.Exists(Path.Combine(GameFiles.SaveFolder, "Alpha.sav")));
		Assert.Contains("Alpha", GameFiles.RowNames());
	}
}
