// Plays the host's part: the loader starts and stops the plug-in; the game calls what the plug-in patches.
#:project ../src/NoTorchLeftBehind.csproj
#:property PublishAot=false
using System;
using HarmonyLib;
using NoTorchLeftBehind;
using UnityEngine;

// Builds a torch item whose maximum durability is 100, so Torch(40) is 40% worn and Torch(0) is
// burnt out; each call gets its own drop prefab named "Torch".
ItemDrop.ItemData Torch(float durability) => new ItemDrop.ItemData
{
    m_dropPrefab = new GameObject("Torch"), m_durability = durability, m_shared = { m_name = "Torch", m_maxDurability = 100 }
};

// AddComponent sends Awake, as the loader would, so the plug-in loads and patches here.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

var source = new GameObject("source").AddComponent<ObjectDB>();
source.m_items.Add(new GameObject("Torch"));
var shared = source.m_items[0].AddComponent<ItemDrop>().m_itemData.m_shared;
// CopyOtherDB copies the list of prefab references, not the prefabs, so the flags printed below
// are read from the same shared data the copy exposes; the ZNetScene's Awake is a second point
// where they are set.
new GameObject("ObjectDB").AddComponent<ObjectDB>().CopyOtherDB(source);
new GameObject("ZNetScene").AddComponent<ZNetScene>();
Console.WriteLine($"Torch m_destroyBroken: {shared.m_destroyBroken}, m_canBeReparied: {shared.m_canBeReparied}");

// The patched code reads this static player, so it must be set before the calls below.
var player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
player.m_currentStation = new GameObject("piece_workbench(Clone)").AddComponent<CraftingStation>();
player.m_currentStation.m_name = "$piece_workbench";
var burnt = player.m_rightItem = Torch(0);
var torches = player.GetInventory().GetAllItems();
torches.AddRange(new[] { Torch(100), Torch(40), Torch(70), burnt });

// UpdateDepletion is private, so reflection is the way in; its stub body is empty, so any change
// to the hands comes from a patch.
AccessTools.Method(typeof(Humanoid), "UpdateDepletion").Invoke(player, new object[] { 0.1f });
Console.WriteLine($"Burnt-out torch in hand: {player.m_rightItem != null}, in inventory: {torches.Contains(burnt)}");

var gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
var canRepair = AccessTools.Method(typeof(InventoryGui), "CanRepair");
Console.WriteLine($"Repair offered for a torch: {canRepair.Invoke(gui, new object[] { torches[1] })}");
// The list is 100, 40, 70, 0, so the tests expect 100, 100, 70, 0: only the first worn torch is
// restored.
AccessTools.Method(typeof(InventoryGui), "RepairOneItem").Invoke(gui, null);
Console.WriteLine($"Torch durabilities: {string.Join(", ", torches.ConvertAll(t => t.m_durability))}");

// Destroy sends OnDestroy, after which the stub's own CanRepair answers false again.
UnityEngine.Object.Destroy(plugin);
Console.WriteLine($"Repair offered after unloading: {canRepair.Invoke(gui, new object[] { torches[1] })}");
