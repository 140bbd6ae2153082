/*
 * xUnit tests that load the plug-in into the stubbed game and check what its patches change: the
 * torch's shared flags, whether repair is offered, which torch a repair click restores, and when a
 * torch leaves the hand. xUnit builds a fresh instance per test, so the constructor redirects the
 * console and loads the plug-in each time, and Dispose unloads it so the next test starts
 * unpatched. The game's private methods are reached through AccessTools reflection, so the calls
 * go through the patched methods.
 */
using System;
using System.IO;
using HarmonyLib;
using NoTorchLeftBehind;
using UnityEngine;
using Xunit;

// One class, so the tests that share the game's statics and the patches never run in parallel.
public class PluginTests : IDisposable
{
    private readonly StringWriter _output = new StringWriter();
    private readonly InventoryGui _gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    private readonly Plugin _plugin;

    public PluginTests()
    {
        // Must come before the plug-in is added, so the load message written from its Awake lands
        // in _output.
        Console.SetOut(_output);
        _plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public void Dispose() => UnityEngine.Object.Destroy(_plugin);

    /// <summary>
    /// The name gets a "$" prefix, so "Torch" becomes "$Torch", the text the repair message is
    /// checked for.
    /// </summary>
    private static ItemDrop.ItemData Item(string prefab, float durability) => new ItemDrop.ItemData
    {
        m_dropPrefab = new GameObject(prefab), m_durability = durability, m_shared = { m_name = "$" + prefab, m_maxDurability = 100 }
    };

    /// <summary>
    /// Each call replaces the static local player that the patches read, so only the latest player
    /// counts.
    /// </summary>
    private static Player PlayerAt(string stationName, string objectName)
    {
        var player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        player.m_currentStation = new GameObject(objectName).AddComponent<CraftingStation>();
        player.m_currentStation.m_name = stationName;
        return player;
    }

    private bool CanRepair(ItemDrop.ItemData item) => (bool)AccessTools.Method(typeof(InventoryGui), "CanRepair").Invoke(_gui, new object[] { item });

    /// <summary>
    /// One second of elapsed time per call.
    /// </summary>
    private static void UpdateDepletion(Player player) => AccessTools.Method(typeof(Humanoid), "UpdateDepletion").Invoke(player, new object[] { 1f });

    [Fact]
    public void LoadLogsAndPatchesUntilDestroyed()
    {
        Assert.Contains("NoTorchLeftBehind v1.0.0 loaded successfully.", _output.ToString());
        Assert.True(Harmony.HasAnyPatches(Plugin.PluginGUID));
        UnityEngine.Object.Destroy(_plugin);
        Assert.False(Harmony.HasAnyPatches(Plugin.PluginGUID));
    }

    [Fact]
    public void TorchDataIsSetWhenDatabaseIsCopiedAndWhenSceneStarts()
    {
        var source = new GameObject("source").AddComponent<ObjectDB>();
        source.m_items.Add(new GameObject("Torch"));
        var shared = source.m_items[0].AddComponent<ItemDrop>().m_itemData.m_shared;
        new GameObject("ObjectDB").AddComponent<ObjectDB>().CopyOtherDB(source);
        // Both flags are read through the source's prefab, which the copied list shares.
        Assert.Equal((false, true), (shared.m_destroyBroken, shared.m_canBeReparied));

        // The flags are reset so the scene start alone has to set them again.
        shared.m_destroyBroken = true;
        shared.m_canBeReparied = false;
        new GameObject("ZNetScene").AddComponent<ZNetScene>();
        Assert.Equal((false, true), (shared.m_destroyBroken, shared.m_canBeReparied));
    }

    /// <summary>
    /// No asserts: the test passes if an empty database, a torch prefab without ItemDrop and a
    /// missing database raise nothing.
    /// </summary>
    [Fact]
    public void TorchDataPassesOverEmptyDatabaseTorchWithoutItemDropAndNoDatabase()
    {
        var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        db.CopyOtherDB(db);
        db.m_items.Add(new GameObject("Torch"));
        db.CopyOtherDB(db);
        ObjectDB.instance = null;
        new GameObject("ZNetScene").AddComponent<ZNetScene>();
    }

    /// <summary>
    /// Either the station's m_name or its object name can match; a cauldron matches neither.
    /// </summary>
    [Theory]
    [InlineData("$piece_workbench", "x", true)]
    [InlineData("$piece_forge", "x", true)]
    [InlineData("x", "piece_workbench(Clone)", true)]
    [InlineData("x", "forge(Clone)", true)]
    [InlineData("$piece_cauldron", "piece_cauldron", false)]
    public void RepairIsOfferedForTorchAtWorkbenchOrForgeOnly(string stationName, string objectName, bool offered)
    {
        PlayerAt(stationName, objectName);
        Assert.Equal(offered, CanRepair(Item("Torch", 50)));
    }

    [Fact]
    public void RepairIsNotOfferedWithoutPlayerOrStationOrForOtherItemsAndGameYesStays()
    {
        var torch = Item("Torch", 50);
        Player.m_localPlayer = null;
        Assert.False(CanRepair(torch));
        // A player without a station.
        PlayerAt("x", "x").m_currentStation = null;
        Assert.False(CanRepair(torch));
        bool gameYes = true;
        // Called straight, with the game's answer already true, the patch leaves it true.
        Plugin.InventoryGui_CanRepair_Patch.Postfix(torch, ref gameYes);
        Assert.True(gameYes);
        PlayerAt("$piece_workbench", "x");
        // The stub's own CanRepair refuses everything, so a club at a workbench stays refused.
        Assert.False(CanRepair(Item("Club", 50)));
    }

    [Fact]
    public void RepairClickRestoresFirstWornTorchOnly()
    {
        var items = PlayerAt("$piece_forge", "forge").GetInventory().GetAllItems();
        items.AddRange(new[] { Item("Torch", 100), Item("Torch", 40), Item("Torch", 70) });
        AccessTools.Method(typeof(InventoryGui), "RepairOneItem").Invoke(_gui, null);
        // 40 is the first worn torch and rises to 100; the full torch before it and the 70 after
        // it are left alone.
        Assert.Equal(new[] { 100f, 100f, 70f }, items.ConvertAll(item => item.m_durability));
        Assert.Contains("repair effect played", _output.ToString());
        Assert.Contains("$Torch repaired", _output.ToString());
    }

    [Fact]
    public void GameRepairRunsAtAnotherStationOrWithNoWornTorch()
    {
        var worn = Item("Torch", 40);
        PlayerAt("$piece_cauldron", "piece_cauldron").GetInventory().GetAllItems().Add(worn);
        // True lets the game's own repair run.
        Assert.True(Plugin.InventoryGui_RepairOneItem_Patch.Prefix(_gui));
        PlayerAt("$piece_workbench", "x").GetInventory().GetAllItems().Add(Item("Torch", 100));
        Assert.True(Plugin.InventoryGui_RepairOneItem_Patch.Prefix(_gui));
        // The second call used a new player, so the worn torch on the cauldron player keeps 40.
        Assert.Equal(40, worn.m_durability);
    }

    [Fact]
    public void BurntOutTorchLeavesHandAndStaysInInventory()
    {
        var player = PlayerAt("x", "x");
        // The same object sits in the hand and in the inventory.
        var torch = player.m_rightItem = Item("Torch", 0);
        player.GetInventory().GetAllItems().Add(torch);
        UpdateDepletion(player);
        Assert.Null(player.m_rightItem);
        Assert.Contains(torch, player.GetInventory().GetAllItems());
    }

    [Fact]
    public void DepletionEmptiesLeftHandButKeepsLitTorchOrOtherItemInHand()
    {
        var player = PlayerAt("x", "x");
        player.m_leftItem = Item("Torch", 0);
        player.m_rightItem = Item("Club", 0);
        UpdateDepletion(player);
        Assert.Null(player.m_leftItem);
        // A burnt-out club stays, and so does the torch at 5 below.
        Assert.NotNull(player.m_rightItem);
        player.m_rightItem = Item("Torch", 5);
        UpdateDepletion(player);
        Assert.NotNull(player.m_rightItem);
    }
}
