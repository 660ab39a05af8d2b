using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One hotbar layout: the object in each slot, keyed 1 to 20, and the hotbar group (1 to 4) it
/// is loaded by. Slot objects are what the cursor can take: building, structure, cursor tool,
/// farming action, natural resource and item types, and entity ids.
/// </summary>
public class HotbarConfigRecord
{
	public Dictionary<int, object> items = new Dictionary<int, object>();

	public int assignedSlot;

	public HotbarConfigRecord()
	{
	}

	/// <summary>
	/// The objects fill the slots from 1 in order.
	/// </summary>
	public HotbarConfigRecord(params object[] slotObjects)
	{
		for (int i = 0; i < slotObjects.Length; i++)
		{
			items[i + 1] = slotObjects[i];
		}
	}

	public HotbarConfigData GetData()
	{
		HotbarConfigData data = new HotbarConfigData();
		data.assignedSlot = assignedSlot;
		foreach (KeyValuePair<int, object> kvp in items)
		{
			if (kvp.Value != null)
			{
				data.items[kvp.Key] = Serialized(kvp.Value);
			}
		}
		return data;
	}

	/// <summary>
	/// Slots whose object cannot be read back are left empty, with a warning.
	/// </summary>
	public void LoadFromData(HotbarConfigData data)
	{
		assignedSlot = data.assignedSlot;
		items.Clear();
		if (data.items == null)
		{
			return;
		}
		foreach (KeyValuePair<int, string> kvp in data.items)
		{
			object obj = Deserialized(kvp.Value);
			if (obj != null)
			{
				items[kvp.Key] = obj;
			}
			else
			{
				Debug.LogWarning("Could not read hotbar object " + kvp.Value);
			}
		}
	}

	/// <summary>
	/// "TypeName:Value", the value by enum name: "BuildingType:Lodge", "ItemType:Worker", or
	/// "EntityId:Building:12" for an entity id.
	/// </summary>
	private static string Serialized(object obj)
	{
		if (obj is EntityId entityId)
		{
			return "EntityId:" + entityId.type + ":" + entityId.intId;
		}
		if (obj is ItemType itemType)
		{
			return "ItemType:" + Item.Serialized(itemType);
		}
		return obj.GetType().Name + ":" + obj;
	}

	private static object Deserialized(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return null;
		}
		int colon = s.IndexOf(':');
		if (colon <= 0)
		{
			return null;
		}
		string typeName = s.Substring(0, colon);
		string value = s.Substring(colon + 1);
		if (typeName == "EntityId")
		{
			string[] parts = value.Split(':');
			EntityType entityType;
			int intId;
			if (parts.Length == 2 && Enum.TryParse(parts[0], out entityType) && int.TryParse(parts[1], out intId))
			{
				return new EntityId(intId, entityType);
			}
			return null;
		}
		if (typeName == "ItemType")
		{
			ItemType itemType = Item.Deserialized(value);
			return itemType == ItemType.None ? (object)null : itemType;
		}
		Type type = typeof(HotbarConfigRecord).Assembly.GetType(typeName);
		if (type == null || !type.IsEnum)
		{
			return null;
		}
		try
		{
			return Enum.Parse(type, value);
		}
		catch (ArgumentException)
		{
			return null;
		}
	}
}
