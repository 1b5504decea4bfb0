// Stand-in for NGUI's inventory example (item database, game items, equipment, item slots and
// storage) that the game's equipment scripts build on, written for this port.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>An item as the database describes it.</summary>
[System.Serializable]
public class InvBaseItem
{
    public enum Slot
    {
        None,
        Weapon,
        Shield,
        Body,
        Shoulders,
        Bracers,
        Boots,
        Trinket,
    }

    /// <summary>The item's number within its database (the low 16 bits of a full item ID).</summary>
    public int id16;
    public string name;
    public Slot slot = Slot.None;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
    /// <summary>The model attached to the wearer when the item is equipped.</summary>
    public GameObject attachment;
    public string iconName;
}

/// <summary>One item in play: a base item with a quality and a level.</summary>
[System.Serializable]
public class InvGameItem
{
    public enum Quality
    {
        Broken,
        Damaged,
        Worn,
        Plain,
        Sturdy,
        Polished,
        Fine,
        Superior,
        Masterwork,
        Enchanted,
        Epic,
        Legendary,
    }

    int mBaseItemID;
    InvBaseItem mBaseItem;

    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;

    public InvGameItem(int id, InvBaseItem baseItem)
    {
        mBaseItemID = id;
        mBaseItem = baseItem;
    }

    public int baseItemID { get { return mBaseItemID; } }

    public InvBaseItem baseItem { get { return mBaseItem; } }

    /// <summary>The quality followed by the base item's name, as "Epic Sword".</summary>
    public string name
    {
        get
        {
            if (mBaseItem == null) return null;
            return quality + " " + mBaseItem.name;
        }
    }
}

/// <summary>A list of base items; the scene may hold several, told apart by databaseID.</summary>
public class InvDatabase : MonoBehaviour
{
    public int databaseID;
    public List<InvBaseItem> items = new List<InvBaseItem>();

    /// <summary>The databases in the scene.</summary>
    public static InvDatabase[] list
    {
        get
        {
            Object[] found = Object.FindObjectsOfType(typeof(InvDatabase));
            InvDatabase[] result = new InvDatabase[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (InvDatabase)found[i];
            return result;
        }
    }

    InvBaseItem GetItem(int id16)
    {
        if (items == null) return null;
        foreach (InvBaseItem item in items)
            if (item != null && item.id16 == id16) return item;
        return null;
    }

    /// <summary>The database ID is in the high 16 bits, the item's id16 in the low 16; null when unknown.</summary>
    public static InvBaseItem FindByID(int id)
    {
        int databaseID = (id >> 16) & 0xFFFF;
        int id16 = id & 0xFFFF;
        foreach (InvDatabase db in list)
        {
            if (db.databaseID != databaseID) continue;
            InvBaseItem item = db.GetItem(id16);
            if (item != null) return item;
        }
        return null;
    }
}

/// <summary>
/// What a character wears, one item per slot. Each change attaches the item's model to the
/// matching attachment point among the object's children.
/// </summary>
public class InvEquipment : MonoBehaviour
{
    /// <summary>Indexed by slot - 1 (Weapon first); null where nothing is worn.</summary>
    public InvGameItem[] equippedItems = new InvGameItem[(int)InvBaseItem.Slot.Trinket];

    /// <summary>Wears the item in its own slot; returns what was there (or the item itself if it cannot be worn).</summary>
    public InvGameItem Equip(InvGameItem item)
    {
        if (item == null) return null;
        InvBaseItem baseItem = item.baseItem;
        if (baseItem == null || baseItem.slot == InvBaseItem.Slot.None)
        {
            Debug.LogWarning("Can't equip \"" + item.name + "\": it has no slot");
            return item;
        }
        return Replace(baseItem.slot, item);
    }

    /// <summary>
    /// Puts the item in the slot and returns what was there; a null item empties the slot. An
    /// item made for another slot is refused and handed back, leaving the slot as it was.
    /// </summary>
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
    {
        if (slot == InvBaseItem.Slot.None) return item;
        if (item != null && (item.baseItem == null || item.baseItem.slot != slot)) return item;
        int index = (int)slot - 1;
        if (equippedItems == null || equippedItems.Length < (int)InvBaseItem.Slot.Trinket)
        {
            InvGameItem[] grown = new InvGameItem[(int)InvBaseItem.Slot.Trinket];
            if (equippedItems != null) System.Array.Copy(equippedItems, grown, equippedItems.Length);
            equippedItems = grown;
        }
        InvGameItem previous = equippedItems[index];
        equippedItems[index] = item;
        Attach(slot, item != null ? item.baseItem.attachment : null);
        return previous;
    }

    public InvGameItem GetItem(InvBaseItem.Slot slot)
    {
        int index = (int)slot - 1;
        if (equippedItems == null || index < 0 || index >= equippedItems.Length) return null;
        return equippedItems[index];
    }

    /// <summary>
    /// InvAttachmentPoint is the game's own class, out of this assembly's sight, so its slot field
    /// and Attach method are reached by name.
    /// </summary>
    void Attach(InvBaseItem.Slot slot, GameObject model)
    {
        foreach (MonoBehaviour point in GetComponentsInChildren<MonoBehaviour>(true))
        {
            System.Type type = point.GetType();
            if (type.Name != "InvAttachmentPoint") continue;
            FieldInfo slotField = type.GetField("slot", BindingFlags.Instance | BindingFlags.Public);
            if (slotField == null || !(slotField.GetValue(point) is InvBaseItem.Slot pointSlot) || pointSlot != slot) continue;
            MethodInfo attach = type.GetMethod("Attach", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(GameObject) }, null);
            if (attach == null) continue;
            try
            {
                attach.Invoke(point, new object[] { model });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}

/// <summary>
/// A clickable slot showing an item. A click picks the slot's item up, or puts the held item down
/// and picks up whatever it replaced; one item is held at a time across all slots.
/// </summary>
public abstract class UIItemSlot : MonoBehaviour
{
    static InvGameItem mHeldItem;

    public UISprite icon;
    public UILabel label;

    /// <summary>The item picked up by a click and not yet put down.</summary>
    public static InvGameItem heldItem { get { return mHeldItem; } }

    protected abstract InvGameItem observedItem { get; }

    /// <summary>Puts the item (or nothing) in the slot and returns what was there.</summary>
    protected abstract InvGameItem Replace(InvGameItem item);

    void OnClick()
    {
        if (mHeldItem != null)
        {
            mHeldItem = Replace(mHeldItem);
        }
        else if (observedItem != null)
        {
            mHeldItem = Replace(null);
        }
    }

    void Update()
    {
        InvGameItem item = observedItem;
        if (icon != null)
        {
            icon.spriteName = item != null && item.baseItem != null ? item.baseItem.iconName : null;
            icon.enabled = item != null;
        }
        if (label != null) label.text = item != null ? item.name : "";
    }
}

/// <summary>A numbered store of items, such as a backpack.</summary>
public class UIItemStorage : MonoBehaviour
{
    public int maxItemCount = 8;
    public List<InvGameItem> items = new List<InvGameItem>();

    /// <summary>The item in that slot; null for an empty slot or one out of range.</summary>
    public InvGameItem GetItem(int slot)
    {
        if (items == null || slot < 0 || slot >= maxItemCount || slot >= items.Count) return null;
        return items[slot];
    }

    /// <summary>Puts the item in the slot and returns what was there; out of range, the item comes back.</summary>
    public InvGameItem Replace(int slot, InvGameItem item)
    {
        if (slot < 0 || slot >= maxItemCount) return item;
        if (items == null) items = new List<InvGameItem>();
        while (items.Count <= slot) items.Add(null);
        InvGameItem previous = items[slot];
        items[slot] = item;
        return previous;
    }
}
