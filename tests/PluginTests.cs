/*
 * Xunit tests that drive the plugin through the Scene helpers. Each test's constructor calls New,
 * which restarts the scene and caches a Wood item and the player's inventory. A test then changes
 * Plugin settings, holds or presses keys, queues clicks on Host, runs frames and asserts on
 * Host.Drawn, inventories and chests. The assembly attribute turns off parallel runs, because
 * every test works on the same static Host, Plugin and Scene state.
 */
using System;
using System.IO;
using System.Linq;
using ChestLink;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Scene;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    private ItemDrop _wood;
    private Inventory _pack;

    public PluginTests() => New();

    private void New()
    {
        Start();
        // If ConfigWindow still reports open after Start, Toggle closes it before the test begins.
        if (ConfigWindow.IsOpen) ConfigWindow.Toggle();
        (_wood, _pack) = (Item("Wood"), Me.GetInventory());
    }

    /// <summary>
    /// If no quality is given, -1 is passed straight to CountItems. The Trophy test passes 2 and 1
    /// to count each quality on its own.
    /// </summary>
    private static int Count(Container c, string name, int quality = -1) => c.GetInventory().CountItems(name, quality);

    [Fact]
    public void Start_WritesDefaults_ReadsChangedFile_PatchesOnce_AttachesWindowAndPanels()
    {
        Assert.Contains("DepositRange = 15", File.ReadAllText(ConfigPath));
        // The default file is edited on disk, and Start(keepConfig: true) must then read
        // SkipHotbar back as False.
        File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("SkipHotbar = True", "SkipHotbar = False"));
        Start(keepConfig: true);
        Assert.False(Plugin.SkipHotbar.Value);
        // A single postfix on Container.Awake shows that starting twice did not patch it twice.
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Container), "Awake")).Postfixes);
        Assert.True(Instance.GetComponent<ConfigWindow>() && Instance.GetComponent<RequirementPanel>() && Instance.GetComponent<SmelterPanel>());
    }

    [Fact]
    public void Window_OpensWithModOff_ControlsWork_BlocksInput_EscapeAndCloseClose()
    {
        Plugin.ModEnabled.Value = false;
        // The range starts at 30 so that the slider text "1 <30> 50" can be checked, and "Reset
        // ranges" must bring it back to 15.
        Plugin.DepositRange.Value = 30f;
        Host.Frame(KeyCode.F7);
        Host.Clicks.AddRange(new[] { "Include carts", "Reset ranges" });
        Host.Frame();
        Assert.Contains("1 <30> 50", Host.Drawn);
        Assert.True(Plugin.IncludeCartsAndShips.Value && Plugin.DepositRange.Value == 15f && !Me.TakeInput() && ZCursor.LockState == CursorLockMode.None);
        Host.Frame(KeyCode.Escape);
        Assert.True(Host.Drawn.Count == 0 && Me.TakeInput());
        Host.Clicks.Add("Close");
        // "Close" is queued, F7 reopens the window, and after the next frame nothing is drawn.
        Host.Frame(KeyCode.F7);
        Host.Frame();
        Assert.Empty(Host.Drawn);
    }

    [Fact]
    public void Deposit_FillsChestsHoldingTheItem_KeepsLockedDraggedEquippedHotbar_PartOfAStackStays()
    {
        var (a, b) = Deposit();
        Host.Frame(KeyCode.G);
        Assert.Equal("Resin x3, Honey x2, Axe x1, Tar x4, Stone x13", Show(_pack));
        // Wood ends up in a (31) and Stone in b (20), while 13 Stone stay in the pack.
        Assert.Equal((31, 20), (Count(a, "Wood"), Count(b, "Stone")));
    }

    [Fact]
    public void Lock_TogglesHoveredOrHeldItem_WithMessage_MarkersOnLockedSlotsOnly()
    {
        Gui.m_visible = true;
        ItemDrop.ItemData resin = Give(_pack, Item("Resin"), 3), held = Give(_pack, _wood, 2);
        Gui.m_playerGrid.m_hovered = new InventoryElement { Position = resin.m_gridPos };
        Host.Held.Add(KeyCode.LeftAlt);
        Host.Frame(KeyCode.L);
        Host.Frame();
        Assert.Equal(("Resin locked", "Resin"), (MessageHud.m_lastMessage, Marked().Single()));
        Plugin.ShowLockMarkers.Value = false;
        (Gui.m_dragItem, Gui.m_dragInventory) = (held, _pack);
        Host.Frame(KeyCode.L);
        Assert.True(ItemLock.IsLocked(held) && ItemLock.IsLocked(resin) && Marked().Length == 0);
        Gui.m_dragItem = null;
        // With the drag cleared, L falls back to the hovered Resin and unlocks it.
        Host.Frame(KeyCode.L);
        Assert.Equal("Resin unlocked", MessageHud.m_lastMessage);
    }

    [Fact]
    public void Chests_NearestFirstInRange_LeaveBusyTombstoneCartShipForeignAndWardedAlone()
    {
        // Worked case at range 15: 16 m is out of range; 2 m is in use; 5 m is also in use but is
        // the open container, so it counts. 3 m belongs to another owner whose ZDO says in use; 4
        // m is a tombstone; 6 m and 7 m are a cart and a ship; 8 m has owner 2; 10 m lies inside
        // the 1.5 m ward at 11 m made by 2. That leaves 1, 5 and 9 m, nearest first.
        Container far = Chest(9f), near = Chest(1f), open = Chest(5f), cart = Chest(6f), boat = Chest(7f), remote = Chest(3f);
        Chest(16f);
        Chest(2f).m_inUse = open.m_inUse = true;
        Gui.m_currentContainer = open;
        (remote.m_nview.m_owner, remote.m_nview.m_zdo.m_ints[ZDOVars.s_inUse]) = (false, 1);
        Chest(4f).gameObject.AddComponent<TombStone>();
        cart.m_wagon = cart.gameObject.AddComponent<Vagon>();
        boat.transform.SetParent(new GameObject("Karve").AddComponent<Ship>().transform);
        Chest(8f).m_owner = 2;
        Chest(10f);
        PrivateArea ward = Place<PrivateArea>(11f);
        (ward.m_creator, ward.m_radius) = (2, 1.5f);
        Assert.Equal(new[] { near, open, far }, Chests.InRange(new Vector3(), 15f));
        Plugin.IncludeCartsAndShips.Value = true;
        Assert.Equal(new[] { near, open, cart, boat, far }, Chests.InRange(new Vector3(), 15f));
    }

    [Fact]
    public void Craft_TakesPackFirstThenNearestChests_EachKeepsItsLastCopy_AmountShownAvailable()
    {
        Give(_pack, _wood, 2);
        Container near = Chest(2f, (_wood, 4)), far = Craft(false, Req(_wood, 8));
        Assert.Equal(Color.white, AmountColour(0));
        // 8 Wood are needed: 2 come from the pack, then 3 from the near chest, which keeps 1. The
        // far chest gives the other 3 and ends with 7.
        Assert.Equal(("Club x1", 1, 7), (Show(_pack), Count(near, "Wood"), Count(far, "Wood")));
    }

    [Fact]
    public void Craft_OneIngredientRecipe_TakesItFromAChest_OfTheQualityFound()
    {
        ItemDrop trophy = Item("Trophy", 10, 2);
        Container chest = Chest(2f);
        Give(chest.GetInventory(), trophy, 2, quality: 2);
        Give(chest.GetInventory(), trophy, 2);
        Craft(true, Req(Item("Resin"), 1), Req(trophy, 2));
        // Resin is nowhere, so the Trophy requirement is used. Both quality-1 copies are taken and
        // the quality-2 pair stays.
        Assert.Equal(("Club x1", 2, 0), (Show(_pack), Count(chest, "Trophy", 2), Count(chest, "Trophy", 1)));
    }

    [Fact]
    public void Craft_WithRequiredStation_OnlyThere_AndAtAnUpgraderOnlyUpgraderRequirementsApply()
    {
        Plugin.RequireStation.Value = true;
        Craft(false, new Piece.Requirement { m_resItem = _wood, m_amount = 2, m_upgraderResource = true }, Req(Item("Stone"), 5));
        // Without a station nothing is crafted and the amount shows red.
        Assert.Equal(("", Color.red), (Show(_pack), AmountColour(0)));
        Me.m_currentStation = Place<CraftingStation>(1f);
        Me.m_currentStation.m_upgrader = true;
        // At an upgrader only the Wood requirement marked m_upgraderResource applies, so the
        // missing Stone does not block the craft.
        Gui.DoCrafting(Me);
        Assert.Equal("Club x1", Show(_pack));
    }

    [Fact]
    public void CraftAndCook_TakeNothingFromChests_WhenOff()
    {
        // The two ways of switching off are the whole mod, or both the craft and the cook options.
        // Each case starts from a fresh scene.
        foreach (Action off in new Action[] { () => Plugin.ModEnabled.Value = false, () => Plugin.CraftFromChests.Value = Plugin.CookFromChests.Value = false })
        {
            New();
            off();
            Craft(false, Req(_wood, 3));
            Assert.False(Grill().Item1.OnInteract(Me));
            Assert.Equal(("", Color.red), (Show(_pack), AmountColour(0)));
        }
    }

    [Fact]
    public void Cook_MovesOneRawItemFromAChest_StationTakesIt()
    {
        var (grill, pantry) = Grill();
        Assert.True(grill.OnInteract(Me));
        // The RawMeat goes from the pantry straight into the grill's slot, leaving 1 in the pantry
        // and the pack empty.
        Assert.Equal(("RawMeat", 1, ""), (grill.m_slots[0].m_from.m_itemData.m_shared.m_name, Count(pantry, "RawMeat"), Show(_pack)));
    }

    [Fact]
    public void RequirementPanel_ListsNeededPackAndChestAmounts_GoesWhenOffOrOld()
    {
        Give(_pack, _wood, 2);
        Craft(false, Req(_wood, 20), Req(Item("Stone"), 2));
        // Skip(1) drops the first drawn line. Each requirement row gives the needed amount, the
        // pack count and the chest total.
        Assert.Equal(new[] { "Wood: need 20, pack 2, chests 9", "Stone: need 2, pack 0, chests 0" }, Host.Drawn.Skip(1));
        Gui.m_visible = false;
        for (int i = 0; i < 6; i++) Host.Frame();
        Assert.Empty(Host.Drawn);
        Gui.m_visible = true;
        Plugin.ShowRequirementPanel.Value = false;
        Host.Frame();
        Assert.Empty(Host.Drawn);
    }

    [Fact]
    public void SmelterFill_WithModifierOnly_OreAndFuelUpToCapacity_ChestsKeepTheirLastCopy()
    {
        var (smelter, a, b) = Smelter();
        // Without the modifier key, adding ore returns false.
        Assert.False(smelter.OnAddOre(Me, null));
        Host.Held.Add(KeyCode.LeftShift);
        Assert.True(smelter.OnAddFuel(Me, null));
        // The queue stops at 10 and fuel at 20. Chest a keeps one CopperOre and one Coal; b is
        // left with 3 TinOre and 13 Coal.
        Assert.Equal((10, 20f, 1, 1, 3, 13), (smelter.GetQueueSize(), smelter.GetFuel(), Count(a, "CopperOre"), Count(a, "Coal"), Count(b, "TinOre"), Count(b, "Coal")));
    }

    [Fact]
    public void SmelterPanel_ListsFuelAndOresWithChestStock()
    {
        Smelter();
        Host.Frame();
        // After one frame the panel lists the fuel first, then each ore, each with its total in
        // chests.
        Assert.Equal(new[] { "Fuel Coal: 22 in chests", "Ore CopperOre: 2 in chests", "Ore TinOre: 5 in chests" }, Host.Drawn.Skip(1));
    }
}
