/*
 * Tests exercise the engine helpers on objects created directly, with no game started. The
 * constructor resets the EngineLoop, and since xUnit builds a new instance for each test, every
 * test starts from a reset loop. The tests cover pool reuse and growth, the capped log, animator
 * rates and clamping, and preview line geometry.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the game's own engine helpers that compile on their own: pooling, logs, animators and
/// preview lines.
/// </summary>
public class EngineUtilityTests
{
	public EngineUtilityTests()
	{
		EngineLoop.Reset();
	}

	[Fact]
	public void PoolReusesInactiveObjectsAndGrowsWhenAllAreTaken()
	{
		GameObject prefab = EngineLoop.CreatePrefab("Item");
		Transform parent = new GameObject().transform;
		// The pool creates two inactive objects under the given parent.
		GameObjectPool pool = new GameObjectPool(prefab, 2, parent);
		Assert.Equal(2, pool.pooledObjects.Count);
		Assert.All(pool.pooledObjects, o => Assert.False(o.activeSelf));

		GameObject first = pool.PooledObject();
		GameObject second = pool.PooledObject();
		// Free objects are handed out in list order.
		Assert.Same(pool.pooledObjects[0], first);
		Assert.Same(pool.pooledObjects[1], second);
		Assert.Same(parent, first.transform.parent);

		// With both objects taken, a third request grows the list to three and returns an active
		// object.
		GameObject third = pool.PooledObject();
		Assert.Equal(3, pool.pooledObjects.Count);
		Assert.True(third.activeInHierarchy);

		pool.ReturnToPool(0);
		// An index past the three pooled objects is also passed, and the test only requires that
		// it not throw; the object returned next is the first one, freed by index 0.
		pool.ReturnToPool(7);
		Assert.Same(first, pool.PooledObject());

		pool.Reset();
		Assert.All(pool.pooledObjects, o => Assert.False(o.activeSelf));
	}

	[Fact]
	public void DataLogKeepsTheNewestHundredEntriesFirst()
	{
		DataLog log = new GameObject().AddComponent<DataLog>();
		// 105 entries with a cap of 100, newest first: index 0 holds entry 104, index 99 holds
		// entry 5, and entries 0 to 4 are dropped.
		for (int i = 0; i < 105; i++)
		{
			log.Log("entry " + i);
		}
		Assert.Equal(100, log.dataLog.Count);
		Assert.Equal("entry 104", log.dataLog[0]);
		Assert.Equal("entry 5", log.dataLog[99]);
	}

	[Fact]
	public void ProgressAnimatorMovesTowardItsTargetAndClamps()
	{
		// Rising, 0.1 s moves progress 0.2, so it rises 2 per second. Falling, 1 s moves it from 1
		// to 0.5, so it falls 0.5 per second. 1 s at 0.2 clamps to 1, and the next second changes
		// nothing.
		ProgressAnimator animator = new ProgressAnimator(2f, 0.5f);
		animator.targetState = true;
		animator.UpdateWithTime(0.1f);
		Assert.Equal(0.2f, animator.progress, 4);
		Assert.True(animator.didChange);
		animator.UpdateWithTime(1f);
		Assert.Equal(1f, animator.progress);
		animator.UpdateWithTime(1f);
		Assert.False(animator.didChange);

		animator.targetState = false;
		animator.UpdateWithTime(1f);
		Assert.Equal(0.5f, animator.progress, 4);
		animator.UpdateWithTime(5f);
		// Five seconds at 0.5 per second would go well below zero, so progress clamps to 0.
		Assert.Equal(0f, animator.progress);
	}

	[Fact]
	public void PreviewLineMidpointAndClosestVertex()
	{
		PreviewLine line = new GameObject().AddComponent<PreviewLine>();
		line.lineRenderer = line.gameObject.AddComponent<LineRenderer>();
		line.SetThinPointer(Vector3.zero, new Vector3(4f, 0f, 0f));
		Assert.Equal(new Vector3(2f, 0f, 0f), line.Midpoint());
		// The closest point to (3,1,0) is the end vertex (4,0,0), not the foot of the
		// perpendicular (3,0,0), so ClosestPointTo picks among the vertices.
		Assert.Equal(new Vector3(4f, 0f, 0f), line.ClosestPointTo(new Vector3(3f, 1f, 0f)));

		line.SetArc(Vector3.zero, new Vector3(10f, 0f, 0f));
		Assert.Equal(25, line.lineRenderer.positionCount);
		// An arc of 25 positions has indices 0 to 24, so its midpoint is position 12.
		Assert.Equal(line.lineRenderer.GetPosition(12), line.Midpoint());
	}
}
