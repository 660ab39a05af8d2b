/*
 * Collects buildings created since the last Process call in a set, so a building queued twice is
 * held once. Queuing a House marks BlockManager's house-market road network and BuildingManager's
 * house network metadata as stale. Process then runs BlockManager's metadata queue and empties the
 * set, and Clear empties it without processing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ProcessQueue {
    private static readonly HashSet<Building> createdBuildings = new HashSet<Building>();

    public static void QueueCreatedBuilding(Building b) {
        createdBuildings.Add(b);
        if (b is House) {
            BlockManager.Instance.isHouseMarketRoadNetworkStale = true;
            BuildingManager.isHouseNetworkMetadataStale = true;
        }
    }

    public static void Process() {
        foreach (var building in createdBuildings) {
        }
        BlockManager.Instance.ProcessMetadataQueue();

        Clear();
    }

    public static void Clear() {
        createdBuildings.Clear();
    }
}
