// The start: the host loads the plugin and plays a scene for each feature, printing what happened.
using System;
using UnityEngine;
using static Scene;

// Joins the lines in Host.Drawn with " | " so that one scene's overlay text prints on a single
// console line.
string Drawn() => string.Join(" | ", Host.Drawn);

Start();
// F7 is pressed in one frame, and a frame with no key follows before Host.Drawn, player input and
// the cursor state are read.
Host.Frame(KeyCode.F7);
Host.Frame();
Console.Write($"{Instance.GetType()} started\nF7: {Host.Drawn.Count} lines, player input {Me.TakeInput()}, cursor {ZCursor.LockState}");
Host.Frame(KeyCode.Escape);
Console.WriteLine($"; Escape: {Host.Drawn.Count} lines");

Start();
var (holder, full) = Deposit();
Inventory pack = Me.GetInventory();
Host.Frame(KeyCode.G);
// Split keeps only the part of the full chest's listing that comes before its first Filler entry.
Console.WriteLine($"G: pack {Show(pack)} (Resin locked, Honey held, Axe equipped, Tar on hotbar); chests {Show(holder.GetInventory())}; {Show(full.GetInventory()).Split(", Filler")[0]} full");
(Gui.m_visible, Gui.m_dragItem) = (true, null);
// The GUI is visible and nothing is dragged, so hovering the new Wood stack's grid slot makes it
// the item LeftAlt + L toggles. The second G then shows whether that Wood stays in the pack.
Gui.m_playerGrid.m_hovered = new InventoryElement { Position = Give(pack, Item("Wood"), 5).m_gridPos };
Host.Held.Add(KeyCode.LeftAlt);
Host.Frame(KeyCode.L);
Host.Frame(KeyCode.G);
Console.WriteLine($"LeftAlt + L: '{MessageHud.m_lastMessage}'; markers on {string.Join(", ", Marked())}; G: pack {Show(pack)}");

Start();
ItemDrop wood = Item("Wood"), resin = Item("Resin");
Give(pack = Me.GetInventory(), wood, 2);
Give(pack, resin, 1);
Container chestA = Chest(2f, (wood, 4)), chestB = Craft(false, Req(wood, 8), Req(resin, 1));
Console.WriteLine($"Wood amount white: {AmountColour(0).Equals(Color.white)}; {Drawn()}");
Console.WriteLine($"crafted: pack {Show(pack)}; chests at 2, 6 m {Show(chestA.GetInventory())}; {Show(chestB.GetInventory())}");
// Setting a station and an item to upgrade makes the next Craft an upgrade of the pack's Club. The
// upgrade item is cleared again before the next recipe.
Me.m_currentStation = Place<CraftingStation>(1f);
Gui.m_craftUpgradeItem = pack.GetItem("Club");
chestB = Craft(false, new Piece.Requirement { m_resItem = wood, m_amountPerLevel = 3 });
Console.WriteLine($"   upgraded at a station: pack {Show(pack)}; new chest at 6 m {Show(chestB.GetInventory())}");
Gui.m_craftUpgradeItem = null;
Give(chestA.GetInventory(), Item("Stone"), 3);
// The 2 m chest is given Stone first, so the Stone side of this recipe, passed true, can be met
// from a chest.
Craft(true, Req(resin, 1), Req(Item("Stone"), 1));
Console.WriteLine($"   Resin or Stone: pack {Show(pack)}; chest at 2 m {Show(chestA.GetInventory())}");
var (grill, pantry) = Grill();
grill.OnInteract(Me);
Console.WriteLine($"cooked: grill holds {grill.m_slots[0]?.m_from.gameObject.name}, pantry {Show(pantry.GetInventory())}");

Start();
var (smelter, c1, c2) = Smelter();
Host.Frame();
Console.WriteLine(Drawn());
// LeftShift is held while ore is added. The printout then sets the smelter's queue and fuel
// against capacities of 10 and 20.
Host.Held.Add(KeyCode.LeftShift);
smelter.OnAddOre(Me, null);
Console.WriteLine($"LeftShift + E: ore {smelter.GetQueueSize()}/10, fuel {smelter.GetFuel()}/20; chests {Show(c1.GetInventory())}; {Show(c2.GetInventory())}");
