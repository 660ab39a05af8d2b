/*
 * Spins three rotator transforms at a speed that follows the rate of MakeOmniStone work. Each
 * simulation update resets processRate, and a call to ApplyWorkUnitsToRecipe during the base
 * update can set it. The speed then eases toward processRate times 100, speeding up five times
 * faster than it slows down.
 */
using JalleLor.Common;
using UnityEngine;
using static GameManager;

public class Teleporter : Building
{
	public Transform outerRotator;
	public Transform midRotator;
	public Transform innerRotator;
	public MeshRenderer firePillar;
	public MeshRenderer airPillar;
	public MeshRenderer waterPillar;
	public MeshRenderer earthPillar;
	public float targetSpeed = 0f;
	public float actualRotationSpeed = 0f;
	float processRate = 0f;
	public override void UpdateBuildingSimulation()
	{
		// This is reset before the base update so the rate stays 0 on ticks where no MakeOmniStone
		// work is applied.
		processRate = 0f;
		base.UpdateBuildingSimulation();
		targetSpeed = processRate * 100f;
		if (actualRotationSpeed < targetSpeed)
		{
			// The lerp factor is five times the frame delta. For example, a delta of 0.1 closes
			// half the gap in one tick.
			actualRotationSpeed = Mathf.Lerp(actualRotationSpeed, targetSpeed, TimeManager.deltaGameTime * 5f);
		}
		else if (actualRotationSpeed > targetSpeed)
		{
			actualRotationSpeed = Mathf.Lerp(actualRotationSpeed, targetSpeed, TimeManager.deltaGameTime);
		}
		float rotationAmount = actualRotationSpeed * TimeManager.deltaGameTime;
		outerRotator.Rotate(new Vector3(0f, rotationAmount, 0f), Space.Self);
		midRotator.Rotate(new Vector3(rotationAmount, 0f, 0f), Space.Self);
		innerRotator.Rotate(new Vector3(rotationAmount, 0f, rotationAmount), Space.Self);
	}
	protected override bool ApplyWorkUnitsToRecipe(RecipeInstance r, float amount)
	{
		if (r.type == RecipeType.MakeOmniStone && TimeManager.deltaGameTime > 0f)
		{
			// This converts per-tick work into a per-second rate; it is skipped at zero delta to
			// avoid dividing by zero.
			processRate = amount / TimeManager.deltaGameTime;
		}
		return base.ApplyWorkUnitsToRecipe(r, amount);
	}
}
