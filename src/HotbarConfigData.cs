using System;
using System.Collections.Generic;

/// <summary>
/// A hotbar layout as saved: the group it belongs to and each filled slot's object written as
/// text (see HotbarConfigRecord).
/// </summary>
[Serializable]
public class HotbarConfigData
{
	public int assignedSlot;

	public Dictionary<int, string> items = new Dictionary<int, string>();
}
