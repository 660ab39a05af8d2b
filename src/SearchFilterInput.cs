/*
 * Wraps a text input used as a search filter. Callers test strings against the current query with
 * Matches, and onSearchAction reports edits, Enter and Escape as SearchFieldAction values. Clear
 * empties the query without reporting a change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SearchFilterInput : MonoBehaviour
{
	public delegate void OnSearchAction(SearchFieldAction action);

	public InputField searchInputField;

	public Text placeholderText;

	public Image searchButtonImage;

	public Text searchPlaceholderText;

	public OnSearchAction onSearchAction;

	private bool isClearing;

	public bool IsSearching()
	{
		return searchInputField.text != null && searchInputField.text.Length > 0;
	}

	public void Clear()
	{
		// OnSearchTextChanged reads this flag, so emptying the field here raises no Changed
		// action.
		isClearing = true;
		searchInputField.text = string.Empty;
		isClearing = false;
	}

	public void SetFocus()
	{
		Menu.SetFocusOnInputField(searchInputField);
	}

	public bool Matches(string testedText)
	{
		return Matches(testedText, false);
	}

	public bool Matches(string testedText, bool useFuzzy)
	{
		// An empty tested string, or an empty query below, counts as a match, so everything passes
		// while no search is entered.
		if (testedText == null || testedText.Length == 0)
		{
			return true;
		}
		if (searchInputField.text == null || searchInputField.text.Length == 0)
		{
			return true;
		}
		return LocalizationManager.Contains(testedText, searchInputField.text);
	}

	public void OnSearchConfirmed()
	{
		if (Input.GetKeyDown(KeyCode.Return) && onSearchAction != null)
		{
			onSearchAction(SearchFieldAction.Submitted);
		}
		if (Input.GetKeyDown(KeyCode.Escape) && onSearchAction != null)
		{
			onSearchAction(SearchFieldAction.Escaped);
		}
	}

	public void OnSearchTextChanged()
	{
		if (onSearchAction != null && !isClearing)
		{
			onSearchAction(SearchFieldAction.Changed);
		}
	}
}
