/*
 * Two-level preferences panel: category rows list the preference keys for the Video or Interface
 * function and show each key's current value, and the option list shows the choices for the
 * selected key. ShowFunction rebuilds the category rows when the function changes or isStale is
 * set; otherwise it only clears the options and refreshes the value labels. Selecting a category
 * records its key in currentCategory and lists that key's options. Selecting an option writes it
 * to Preferences under that key and then refreshes every value label. Both ShowFunction and Hide
 * set currentCategory to null, so picking the same category after reopening reloads its options.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class VideoPreferencesMenu : MenuCategoryListPanel
{
    public MenuFunction displayedFunction;
    /// <summary>
    /// Key whose options are currently listed, and the key that OnSelectedItem writes to; null when
    /// no category is open.
    /// </summary>
    string currentCategory;
    public Text headerLabel;

    /// <summary>
    /// Set from outside to force a full rebuild on the next ShowFunction even if the function is
    /// unchanged; ShowFunction clears it.
    /// </summary>
    public bool isStale;

    protected new void Awake()
    {
        blocksWorldCursor = true;
    }

    public void ShowFunction( MenuFunction function )
    {
        // Same function and not stale: the category rows are kept, and only the option list and
        // value labels are reset.
        if ( function != displayedFunction || isStale )
        {
            currentCategory = null;
            displayedFunction = function;
            headerLabel.text = TextDisplay.LabelForMenuFunction( function );
            ClearCategoryItems();
            LoadCategories();
        }
        else
        {
            currentCategory = null;
            ClearListItems();
            ResetCategoryItems();
            ResetCategoryValues();
        }

        isStale = false;
        Show();
    }

    public override void Hide()
    {
        currentCategory = null;
        ClearListItems();
        ResetCategoryItems();
        ResetCategoryValues();
        base.Hide();
    }

    // Load category list
    void LoadCategories()
    {
        // Any function other than Video or Interface produces no category rows.
        if ( displayedFunction == MenuFunction.Video )
        {
            foreach( string key in Preferences.VideoPreferenceKeys() )
            {
                // Casts the pooled category row, so the category prefab must carry a
                // PreferenceCategoryItem.
                PreferenceCategoryItem category = (PreferenceCategoryItem)GetCategoryItem();
                category.preferenceKey = key;
                category.loadedObject = key;
                category.buttonText.text = TextDisplay.LabelForPreferenceKey( key );
            }
        }
        else if ( displayedFunction == MenuFunction.Interface )
        {
            foreach( string key in Preferences.InterfacePreferenceKeys() )
            {
                PreferenceCategoryItem category = (PreferenceCategoryItem)GetCategoryItem();
                category.preferenceKey = key;
                category.loadedObject = key;
                category.buttonText.text = TextDisplay.LabelForPreferenceKey( key );
            }
        }

        ResetCategoryValues();
    }
    
    // Update preference values
    void ResetCategoryValues()
    {
        // Rewrites every category's value label from the stored preference, so it is safe to call
        // after any change.
        foreach( PreferenceCategoryItem category in categoryItems )
        {
            string key = category.preferenceKey;
            string value = TextDisplay.LabelForPreferenceOption( key, Preferences.ValueForKey( key ) );

            if ( key == "PrefInterfaceKeyLanguage" )
            {
                // For the language key, text from the opening parenthesis on is dropped, together
                // with the character before it. For example, "Deutsch (German)" has "(" at index
                // 8, so Substring(0, 7) gives "Deutsch". When "(" is missing or at index 0, the
                // whole value is shown.
                int wSign = value.IndexOf( "(" );
                if ( wSign > 0 )
                {
                    category.preferenceValueLabel.text = value.Substring( 0, wSign - 1 );
                }
                else
                {
                    category.preferenceValueLabel.text = value;
                }
            }
            else
            {
                category.preferenceValueLabel.text = value;
            }

            category.RebalanceLabels( category.preferenceValueLabel );
        }
    }

    public override void OnSelectedCategory( ListButton selectedItem )
    {
        PreferenceCategoryItem category = ( PreferenceCategoryItem )selectedItem;
        // Re-clicking the open category returns early, so its option list is not rebuilt.
        if ( category.preferenceKey == currentCategory )
        {
            return;
        }

        base.OnSelectedCategory( selectedItem );

        ClearListItems();
        currentCategory = category.preferenceKey;
        LoadOptionsForPreference( category.preferenceKey );
    }

    void LoadOptionsForPreference( string key )
    {
        // Each option row keeps the raw option string in loadedObject; only its button text is the
        // localized label.
        foreach( string option in Preferences.PreferenceOptionsForKey( key ) )
        {
            ListButton item = GetListItem();
            item.buttonText.text = TextDisplay.LabelForPreferenceOption( key, option );
            item.loadedObject = option;
        }
    }

    protected override void OnSelectedItem( InteractiveMenuElement selectedItem )
    {
        base.OnSelectedItem( selectedItem );

        // Elements that are not ListButtons get only the base handling and write no preference.
        ListButton item = selectedItem as ListButton;

        if ( item != null )
        {
            // Uses currentCategory as the key, so an option is written under whichever category
            // was selected last.
            Preferences.SetValueForKey( currentCategory, (string)item.loadedObject );
            ResetCategoryValues();
        }
    }

    public void OnBackButtonPressed()
    {
        Menu.Instance.basicMenu.ShowMenu( MenuFunction.Options );
        return;
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
