/// <summary>
/// Keeps the water column at its block topped up, adopting an existing column or creating an empty
/// one on first update. Every half game-second it raises the fill to at least 0.9, adding 0.5 so
/// leftover time carries over.
/// </summary>
public class SpringStone : Structure 
{
    WaterColumn waterColumn;

    public float countdown;

    void Update()
    {
        if (null == waterColumn)
        {
            WaterColumn testWater = WaterManager.Instance.GetWater(block.Position);
            // already have water
            if (null != testWater)
            {
                waterColumn = testWater;
            }
            else // still need to feed water
            {
                waterColumn = WaterManager.Instance.CreateWaterColumn(block.Position, 0f, true);
            }
           
        }

        // water spring
        countdown -= TimeManager.deltaGameTime;
        if (countdown <= 0)
        {
            countdown += 0.5f;
            waterColumn.fillAmount = (UnityEngine.Mathf.Max(0.9f, waterColumn.fillAmount));
        }

    }
}
