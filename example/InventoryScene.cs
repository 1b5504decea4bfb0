// The Inventory scene (NGUI's inventory example, cut short): an item database, a hero who equips
// items 0, 2 and an unknown 99 at start, an attachment point per slot, a random-item button, a
// weapon slot and a backpack slot.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds a small inventory setup in code and prints what the hero wears, carries and shows. Build
/// fills an item database with four items and gives the hero an InvEquipment, an EquipItems list
/// and one attachment point for each slot except None. It then wires a random-item button, a weapon
/// slot and a backpack slot to that same equipment and storage. The hero, the backpack and the two
/// slots are kept in static fields, which Show reads, so Show needs Build to have run.
/// </summary>
public static class InventoryScene
{
    public static InvEquipment Hero;
    public static UIItemStorage Backpack;
    static UIItemSlot[] slots;

    static InvBaseItem Item(int id, string name, InvBaseItem.Slot slot, GameObject model = null)
    {
        // The icon name comes from the item name, e.g. Sword gives icon_Sword.
        return new InvBaseItem { id16 = id, name = name, slot = slot, attachment = model, iconName = "icon_" + name };
    }

    static T Slot<T>(string name, GameObject root, float y) where T : UIItemSlot
    {
        // Each slot is a slot sprite with a collider and has an icon sprite and a label as
        // children, which the slot component reaches through its icon and label fields.
        GameObject go = Kit.Sprite(name, root, "slot", 0, y).gameObject;
        go.AddComponent<BoxCollider>();
        T slot = go.AddComponent<T>();
        slot.icon = Kit.Sprite("icon", go);
        slot.label = Kit.Label("label", go);
        return slot;
    }

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        InvDatabase db = Kit.Obj("Database").AddComponent<InvDatabase>();
        // Items are added in id order, so db.items[3] below is the Boots with id 3; only the Sword
        // has an attachment model.
        db.items.Add(Item(0, "Sword", InvBaseItem.Slot.Weapon, Kit.Prefab("SwordModel")));
        db.items.Add(Item(1, "Shield", InvBaseItem.Slot.Shield));
        db.items.Add(Item(2, "Armor", InvBaseItem.Slot.Body));
        db.items.Add(Item(3, "Boots", InvBaseItem.Slot.Boots));

        GameObject hero = Kit.Obj("Hero");
        Hero = hero.AddComponent<InvEquipment>();
        hero.AddComponent<EquipItems>().itemIDs = new[] { 0, 2, 99 };
        // One attachment point for every slot value except None, named after the slot, e.g.
        // WeaponPoint.
        foreach (InvBaseItem.Slot s in Enum.GetValues(typeof(InvBaseItem.Slot)))
            if (s != InvBaseItem.Slot.None) Kit.Obj(s + "Point", hero).AddComponent<InvAttachmentPoint>().slot = s;

        GameObject random = Kit.Sprite("randomBtn", root, "randomBtn", 0, -300).gameObject;
        random.AddComponent<BoxCollider>();
        random.AddComponent<EquipRandomItem>().equipment = Hero;

        UIEquipmentSlot weapon = Slot<UIEquipmentSlot>("weaponSlot", root, 100);
        weapon.equipment = Hero;
        weapon.slot = InvBaseItem.Slot.Weapon;
        Backpack = Kit.Obj("backpack", root).AddComponent<UIItemStorage>();
        // Room for four items; it starts with one game item for the Boots, id 3.
        Backpack.maxItemCount = 4;
        Backpack.items.Add(new InvGameItem(3, db.items[3]));
        UIStorageSlot stored = Slot<UIStorageSlot>("storageSlot", root, -100);
        stored.storage = Backpack;
        slots = new UIItemSlot[] { weapon, stored };
    }

    public static void Show(TextWriter o)
    {
        // The equipped entry at index i is shown as slot value i + 1, e.g. index 0 as the slot
        // whose value is 1; empty entries are dropped.
        o.WriteLine("equipped: " + string.Join(", ", Hero.equippedItems.Select((item, i) => item == null ? null : (InvBaseItem.Slot)(i + 1) + "=" + item.name).Where(s => s != null)));
        o.WriteLine("attached: " + string.Join(", ", Hero.GetComponentsInChildren<InvAttachmentPoint>()
            .SelectMany(p => p.transform.Cast<Transform>().Select(c => p.name + "=" + c.name))));
        // Empty backpack entries print as a dash.
        o.WriteLine("stored: " + string.Join(", ", Backpack.items.Select((item, i) => i + "=" + (item?.name ?? "-"))));
        o.WriteLine("held: " + (UIItemSlot.heldItem?.name ?? "nothing"));
        // A slot with a disabled icon prints as a dash; otherwise its sprite name and label text
        // are shown.
        o.WriteLine("slots show: " + string.Join(", ", slots.Select(s => s.name + "=" + (s.icon.enabled ? s.icon.spriteName + " " + s.label.text : "-"))));
    }
}
