/*
 * Water column snapshot: the fill amount plus active and source flags, each stored as "y" when set
 * and left null otherwise.
 */
using System;

[Serializable]
public class WaterData : PropertyList
{
    public float fill;
    public string activeFlag;
    public string sourceFlag;

    public WaterData()
    {
    }

    public WaterData(WaterColumn w)
    {
        this.fill = w.fillAmount;

        if (w.isActive)
            this.activeFlag = "y";
        if (w.isSource)
            this.sourceFlag = "y";
    }
}
