// Stand-ins for the game's classes that the plug-in patches and reads; the game's own rules are not rebuilt.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();

    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);

    public void CopyOtherDB(ObjectDB other) { m_items = new List<GameObject>(other.m_items); }
}

public class ZNetScene : MonoBehaviour
{
    private void Awake() { }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public float m_durability;

        public float GetMaxDurability() => m_shared.m_maxDurability;
    }

    public class SharedData
    {
        public string m_name;
        public float m_maxDurability;
        public bool m_destroyBroken = true;
        public bool m_canBeReparied;
    }
}

public class InventoryGui : MonoBehaviour
{
    /// <summary>
    /// Refuses every item in this stub, unlike the game, where the answer depends on the item and
    /// the player's station; RepairOneItem below is likewise empty, where the game repairs a worn
    /// item.
    /// </summary>
    private bool CanRepair(ItemDrop.ItemData item) => false;

    private void RepairOneItem() { }
}

public class Humanoid : MonoBehaviour
{
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;

    private void UpdateDepletion(float dt) { }

    // Empties the hand that holds the item.
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects)
    {
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public CraftingStation m_currentStation;
    private readonly Inventory m_inventory = new();

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public Inventory GetInventory() => m_inventory;

    // Writes to standard output, in place of the screen.
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
    public EffectList m_repairItemDoneEffects = new();
}

public class EffectList
{
    // Writes to standard output, in place of the effect's sound and picture.
    public void Create(Vector3 basePos, Quaternion baseRot) => Console.WriteLine("repair effect played");
}

public class MessageHud
{
    public enum MessageType { Center }
}
