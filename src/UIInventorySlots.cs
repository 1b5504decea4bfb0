/*
 * Two item slots tie the shared slot behaviour to a backing store: an equipment slot uses an
 * InvBaseItem.Slot, and a storage slot uses an integer index.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
public class UIEquipmentSlot : UIItemSlot
{
	public InvEquipment equipment;
	public InvBaseItem.Slot slot;

	protected override InvGameItem observedItem { get { return (equipment != null) ? equipment.GetItem(slot) : null; } }

	protected override InvGameItem Replace (InvGameItem item) 
	{
		// With no equipment assigned, the observed item is null and Replace hands the item back
		// unchanged.
		return (equipment != null) ? equipment.Replace(slot, item) : item;
	}
}

[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
public class UIStorageSlot : UIItemSlot
{
	public UIItemStorage storage;
	public int slot;
	
	protected override InvGameItem observedItem { get { return (storage != null) ? storage.GetItem(slot) : null; } }
	
	protected override InvGameItem Replace (InvGameItem item) 
	{
		return (storage != null) ? storage.Replace(slot, item) : item;
	}
}
