using UnityEngine;

/// <summary>
/// Simple script that randomly picks an item to equip from the database.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick ()
	{
		if (equipment == null) return;

		// Don't equip items if there is no database
		if (InvDatabase.list.Length == 0) return;
		var items = InvDatabase.list[0].items;
		if (items.Count == 0) return;
		int qualityLevels = 12;

		int index = Random.Range(0, items.Count);
		InvBaseItem baseItem = items[index];
		// The game item's ID is the index within that first database.
		InvGameItem gameItem = new InvGameItem(index, baseItem);
		gameItem.quality = (InvGameItem.Quality)Random.Range(0, qualityLevels);
		gameItem.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);
		equipment.Equip(gameItem);
	}
}
