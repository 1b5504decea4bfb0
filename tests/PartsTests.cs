// P2, P3, P5 and the NGUI inventory scripts (N1-N4, through the example's Inventory scene).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Added to a scene object by the test, so the singleton has an existing instance to find.
/// </summary>
public class SingletonPlaced : MonoBehaviour { }
/// <summary>
/// Never placed in any scene, so the singleton must create an object for it.
/// </summary>
public class SingletonMade : MonoBehaviour { }
/// <summary>
/// Stands in for the receiver of the boomBlock message and keeps the block that EffectScript1
/// sends.
/// </summary>
public class BoomCatcher : MonoBehaviour
{
    public Block_BG got;
    void boomBlock(Block_BG block) { got = block; }
}

public class PartsTests
{
    static InvEquipment Hero { get { return InventoryScene.Hero; } }

    [Fact]
    public void SingletonFindsTheObjectInTheSceneOrMakesOneLastingObject()
    {
        Scene.Load("Inventory");
        SingletonPlaced placed = Kit.Obj("placed").AddComponent<SingletonPlaced>();
        // Instance must return the component already in the scene rather than make another.
        Assert.Same(placed, Singleton<SingletonPlaced>.Instance);
        SingletonMade made = Singleton<SingletonMade>.Instance;
        // A created singleton's object is named after its type.
        Assert.Equal("SingletonMade", made.name);
        // After another scene loads, the made object still exists and is still the only one.
        Scene.Load("More");
        Assert.True(made);
        Assert.Same(made, Singleton<SingletonMade>.Instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(SingletonMade)));
    }

    [Fact]
    public void SoundSourceMapsEachNameToItsClipAndUnknownNamesToTheButtonSound()
    {
        Scene.Load("Inventory");
        SoundSource s = UnityEngine.Object.FindObjectOfType<SoundSource>();
        // For every public AudioClip field, getSnd with the field's name returns that exact clip.
        foreach (FieldInfo f in typeof(SoundSource).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            Assert.Same(f.GetValue(s), s.getSnd(f.Name));
        // A name matching no field falls back to snd_btn.
        Assert.Same(s.snd_btn, s.getSnd("SND_BGM"));
    }

    [Theory]
    [InlineData(typeof(T_Effect), 0.4f)]
    [InlineData(typeof(ClearEffect), 1f)]
    [InlineData(typeof(scoreEff), 0.7f)]
    [InlineData(typeof(breakChine), 0.8f)]
    public void EffectsRemoveThemselvesOnTime(Type type, float seconds)
    {
        Scene.Load("Inventory");
        GameObject go = Kit.Obj("effect");
        Animation anim = go.AddComponent<Animation>();
        UISprite img = go.AddComponent<UISprite>();
        // breakChine changes frames on its img field, so the test sprite must be set there.
        if (go.AddComponent(type) is breakChine chain) chain.img = img;
        List<string> frames = new List<string>();
        // Steps at most 120 frames and stops early once the object is destroyed.
        for (int i = 0; go && i < 120; i++)
        {
            Host.Steps(1);
            // Only sprite changes are recorded, so the frames list is the order of distinct
            // frames.
            if (img.spriteName != null && img.spriteName != frames.LastOrDefault()) frames.Add(img.spriteName);
            // At 60 steps a second, 0.4 s gives 24. The object must exist after each of the first
            // 24 steps and be gone after the 25th.
            Assert.Equal(i < Math.Round(seconds * 60), (bool)go);
        }
        Assert.False(go);
        if (type == typeof(scoreEff)) Assert.Equal("ScoreEff", anim.lastPlayed);
        if (type == typeof(breakChine)) Assert.Equal(new[] { "chain01_01", "chain01_02", "chain01_03", "chain01_04" }, frames);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>Steps until the object is gone: where it stopped, the frame it stopped and the frame it went.</summary>
    static (Vector3 last, int stopped, int gone) Fly(GameObject go)
    {
        Vector3 last = go.transform.localPosition;
        int stopped = 0, i = 0;
        // stopped is the last step that moved the object, gone is the step count when it vanished,
        // and the loop is capped at 300 steps.
        while (go && i++ < 300)
        {
            Host.Steps(1);
            if (go.transform.localPosition != last) stopped = i;
            last = go.transform.localPosition;
        }
        Assert.False(go);
        return (last, stopped, i);
    }

    [Fact]
    public void EffectScriptFliesToTheScoreCornerThenGoes()
    {
        Scene.Load("Inventory");
        GameObject go = Kit.Obj("fly", null, -300, 300);
        go.AddComponent<EffectScript>().lifeTime = 1;
        var (last, stopped, gone) = Fly(go);
        // The effect ends within 20 units of (249, -200).
        Assert.True((last - new Vector3(249, -200, 0)).magnitude < 20);
        // The effect rests 18 frames between arriving and being removed.
        Assert.Equal(18, gone - stopped);
    }

    [Fact]
    public void EffectScript1FliesToTheBlockThenSendsItToTheManager()
    {
        Scene.Load("Inventory");
        Block_BG block = Kit.Obj("target", null, 100, -150).AddComponent<Block_BG>();
        BoomCatcher catcher = Kit.Obj("catcher").AddComponent<BoomCatcher>();
        GameObject go = Kit.Obj("fly1", null, -200, 300);
        EffectScript1 e = go.AddComponent<EffectScript1>();
        e.lifeTime = 1;
        // The block is the flight target, and the catcher's object receives the block on arrival.
        e.setTarget(block, catcher.gameObject);
        Host.Steps(10);
        // Ten frames in, the effect is still flying and nothing has been delivered.
        Assert.Null(catcher.got);
        var (last, stopped, gone) = Fly(go);
        // On arrival the same block is passed to the catcher.
        Assert.Same(block, catcher.got);
        Assert.True((last - block.transform.localPosition).magnitude < 20);
        Assert.Equal(18, gone - stopped);
        Assert.Empty(EngineHost.Errors);
    }

    static string Attached(InvBaseItem.Slot slot)
    {
        // Attachment points are children named after the slot plus "Point", such as WeaponPoint.
        // This returns the names of what hangs there.
        Transform point = Hero.transform.Find(slot + "Point");
        return string.Join(",", point.Cast<Transform>().Select(c => c.name));
    }

    [Fact]
    public void EquipItemsEquipsKnownIdsWarnsOfUnknownOnesAndRemovesItself()
    {
        EngineHost.Errors.Clear();
        // The scene is started directly, without Scene.Load's first step, so EquipItems' first
        // frame runs while the console is captured.
        Host.Start("Inventory");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        EngineHost.Quiet = false;
        // Quiet is turned off for this one frame only and restored in finally, even if the step
        // throws, so other tests stay silent.
        try { Host.Steps(1); }
        finally { EngineHost.Quiet = true; Console.SetOut(console); }
        // The unknown id 99 gives a single warning and nothing else.
        Assert.Equal("[warning] Can't resolve the item ID of 99", log.ToString().Trim());
        Assert.Equal(new[] { "Sword", "Armor" }, Hero.equippedItems.Where(i => i != null).Select(i => i.baseItem.name));
        Assert.Equal("SwordModel(Clone)", Attached(InvBaseItem.Slot.Weapon));
        // EquipItems removes itself after equipping.
        Assert.Null(Hero.GetComponent<EquipItems>());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void EquipRandomItemEquipsAnItemOfTheDatabaseOnClick()
    {
        Scene.Load("Inventory");
        List<InvBaseItem> items = InvDatabase.list[0].items;
        for (int n = 0; n < 8; n++)
        {
            // Clone keeps the old references, so Except finds the one item the click added.
            InvGameItem[] before = (InvGameItem[])Hero.equippedItems.Clone();
            Scene.Do("click randomBtn");
            InvGameItem item = Hero.equippedItems.Except(before).Single();
            // An item's baseItemID is its index in the first database's list.
            Assert.Equal(items.IndexOf(item.baseItem), item.baseItemID);
            Assert.Same(item, Hero.GetItem(item.baseItem.slot));
        }
    }

    [Fact]
    public void AttachmentPointHoldsOneCopyOfItsPrefab()
    {
        Scene.Load("Inventory");
        InvAttachmentPoint point = Hero.transform.Find("ShieldPoint").GetComponent<InvAttachmentPoint>();
        GameObject a = Kit.Prefab("ShieldA"), b = Kit.Prefab("ShieldB");
        GameObject first = point.Attach(a);
        // Attaching the same prefab again returns the copy already there.
        Assert.Same(first, point.Attach(a));
        point.Attach(b);
        // A frame passes so the replaced copy is destroyed; only ShieldB's copy remains.
        Host.Steps(1);
        Assert.Equal("ShieldB(Clone)", Attached(InvBaseItem.Slot.Shield));
        Assert.False(first);
        // Attaching null leaves the point empty.
        point.Attach(null);
        Host.Steps(1);
        Assert.Equal("", Attached(InvBaseItem.Slot.Shield));
    }

    [Fact]
    public void SlotsShowAndSwapTheirItems()
    {
        Scene.Load("Inventory");
        InvGameItem sword = Hero.GetItem(InvBaseItem.Slot.Weapon), boots = InventoryScene.Backpack.GetItem(0);
        // show lists each slot's icon and item name.
        Assert.Contains("weaponSlot=icon_Sword " + sword.name + ", storageSlot=icon_Boots " + boots.name, Scene.Do("show"));
        // Clicking the weapon slot picks the sword up, leaving the slot and its model empty.
        Scene.Do("click weaponSlot");
        Assert.Same(sword, UIItemSlot.heldItem);
        Assert.Null(Hero.GetItem(InvBaseItem.Slot.Weapon));
        Assert.Equal("", Attached(InvBaseItem.Slot.Weapon));
        // The storage click swaps the held sword for the boots. The weapon click that follows
        // leaves the weapon slot empty, and the boots stay held.
        Scene.Do("click storageSlot", "click weaponSlot");
        Assert.Same(sword, InventoryScene.Backpack.GetItem(0));
        Assert.Same(boots, UIItemSlot.heldItem);
        Assert.Null(Hero.GetItem(InvBaseItem.Slot.Weapon));
        // Reversing the swap restores both slots, empties the hand and brings the sword model
        // back.
        Scene.Do("click storageSlot", "click weaponSlot");
        Assert.Same(sword, Hero.GetItem(InvBaseItem.Slot.Weapon));
        Assert.Same(boots, InventoryScene.Backpack.GetItem(0));
        Assert.Null(UIItemSlot.heldItem);
        Assert.Equal("SwordModel(Clone)", Attached(InvBaseItem.Slot.Weapon));
    }
}
