/*
 * Serializable wrappers that hold arrays of localization rows: simple key/value pairs, and master
 * rows with one string field per supported language. LocalizationMasterRow.GetValue picks the
 * field that matches a UserLanguage.
 */
using System;

[Serializable]
public class LocalizationItems
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string Key;
    public string Value;

    public string GetValue()
    {
        return Value;
    }
}

[Serializable]
public class LocalizationMasterRows
{
    public LocalizationMasterRow[] items;
}

[Serializable]
public class LocalizationMasterRow
{
    public string Key;
    public string en;
    public string es;
    public string fr;
    public string zhCN;
    public string ru;
    public string pt;
    public string nl;
    public string sv;
    public string de;

    public string GetValue(UserLanguage userLanguage)
    {
        string result = null;
        switch (userLanguage)
        {
            case (UserLanguage.Spanish):
                result = es;
                break;
            case (UserLanguage.SimplifiedChinese):
                result = zhCN;
                break;
            case (UserLanguage.DefaultEnglish):
                result = en;
                break;
            case (UserLanguage.French):
                result = fr;
                break;
            case (UserLanguage.PortugueseEuropean):
                result = pt;
                break;
            case (UserLanguage.Russian):
                result = ru;
                break;
            case (UserLanguage.Dutch):
                result = nl;
                break;
            case (UserLanguage.Swedish):
                result = sv;
                break;
            case (UserLanguage.German):
                result = de;
                break;
            default:
                // Languages without their own column log a warning and fall back to English.
                UnityEngine.Debug.LogWarning("! DID NOT SPECIFY LANGUAGE PREFIX FOR USER LANGUAGE " + userLanguage);
                result = en;
                break;
        }
        // A missing translation returns the English text prefixed with [X]; for example, with es
        // null and en "Wood", Spanish yields "[X]Wood", and if en is also null the result is just
        // "[X]".
        if (result == null)
        {
            result = "[X]" + en;
        }
        return result;
    }
}
