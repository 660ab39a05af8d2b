using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups the power structures into networks: drive shafts that touch, above, below or beside each
/// other, make one network, and the producers and consumers touching its shafts join it. The
/// consumers of a network are powered while one of its producers turns. GameManager creates it;
/// the networks are rebuilt as a whole by RecalcAllPowerNetworks.
/// </summary>
public class PowerNetworkManager : MonoBehaviour
{
	private static PowerNetworkManager instance;

	public List<PowerProducer> producers;
	public List<PowerConsumer> consumers;

	private void Awake() {
		instance = this;
		producers = new List<PowerProducer>();
		consumers = new List<PowerConsumer>();
	}

	public void Clear() {
		producers.Clear();
		consumers.Clear();
	}

	public static void RecalcAllPowerNetworks() {
		instance.Clear();
		HashSet<Structure> conduits = BuildingManager.Instance.structures.GetList(StructureType.DriveShaft);
		if (conduits == null) {
			return;
		}
		HashSet<Structure> assigned = new HashSet<Structure>();
		foreach (Structure conduit in conduits) {
			if (!assigned.Contains(conduit)) {
				instance.BuildNetwork(conduit, assigned);
			}
		}
	}

	/// <summary>
	/// Walks the shafts connected to the first one, gathering what touches them; each structure
	/// joins one network only.
	/// </summary>
	private void BuildNetwork(Structure firstConduit, HashSet<Structure> assigned) {
		int firstProducer = producers.Count;
		int firstConsumer = consumers.Count;
		Queue<Structure> open = new Queue<Structure>();
		assigned.Add(firstConduit);
		open.Enqueue(firstConduit);
		while (open.Count > 0) {
			Structure conduit = open.Dequeue();
			foreach (int dir in GridData.faceDirections) {
				Block b = BlockManager.Instance.GetBlock(conduit.block.Position.Offset(dir));
				if (b == null) {
					continue;
				}
				TryAddToNetwork(b.structure, firstConduit.type, assigned, open);
				TryAddToNetwork(b.pathStructure, firstConduit.type, assigned, open);
				TryAddToNetwork(b.overlayStructure, firstConduit.type, assigned, open);
			}
		}
		bool isPowered = false;
		for (int i = firstProducer; i < producers.Count; i++) {
			if (producers[i].IsProducing()) {
				isPowered = true;
				break;
			}
		}
		for (int i = firstConsumer; i < consumers.Count; i++) {
			consumers[i].isPowered = isPowered;
		}
	}

	private void TryAddToNetwork(Structure s, StructureType conduitType, HashSet<Structure> assigned, Queue<Structure> open) {
		if (s == null || assigned.Contains(s)) {
			return;
		}
		if (s.type == conduitType) {
			assigned.Add(s);
			open.Enqueue(s);
		} else if (s.IsPowerProducerForConduitType(conduitType)) {
			assigned.Add(s);
			producers.Add(new PowerProducer(s));
		} else if (Structure.PowerConsumed(s.type) > 0) {
			assigned.Add(s);
			consumers.Add(new PowerConsumer(s));
		}
	}
}
