/*
 * Keeps torches from being destroyed when they break and lets them be repaired at a workbench or
 * forge, through Harmony patches applied in Awake. Two postfixes clear the torch's
 * destroy-on-break flag and enable repair on its prefab data, once when the item database is
 * copied and again when the network scene wakes. A CanRepair postfix and a RepairOneItem prefix
 * then let the local player restore damaged torches at either station. An UpdateDepletion postfix
 * unequips a torch from either hand once its durability runs out.
 */
using BepInEx;
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace NoTorchLeftBehind
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.evrivel.valheim.notorchleftbehind";
        public const string PluginName = "NoTorchLeftBehind";
        public const string PluginVersion = "1.0.0";

        private Harmony _harmony;

        private void Awake()
        {
            _harmony = new Harmony(PluginGUID);
            // PatchAll scans this assembly for HarmonyPatch-attributed classes, so every nested
            // patch class below is applied here.
            _harmony.PatchAll();
            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded successfully.");
        }

        private void OnDestroy()
        {
            // The null-conditional skips unpatching if Awake never created the instance.
            _harmony?.UnpatchSelf();
        }

        private static void UpdateTorchSettings(ObjectDB db)
        {
            // An empty item list means the database is not filled yet, so this call does nothing
            // and a later hook must set the flags.
            if (db == null || db.m_items == null || db.m_items.Count == 0)
                return;

            GameObject torchPrefab = db.GetItemPrefab("Torch");
            if (torchPrefab == null)
                return;

            var itemDrop = torchPrefab.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData?.m_shared == null)
                return;

            // The values are fixed, so running this from both hooks, or more than once, gives the
            // same result.
            itemDrop.m_itemData.m_shared.m_destroyBroken = false;
            itemDrop.m_itemData.m_shared.m_canBeReparied = true;
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        public static class ObjectDB_CopyOtherDB_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(ObjectDB __instance)
            {
                UpdateTorchSettings(__instance);
            }
        }

        /// <summary>
        /// Repeats the same update when the scene wakes, so the flags are set by whichever hook
        /// first sees a filled database.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch
        {
            [HarmonyPostfix]
            public static void Postfix()
            {
                if (ObjectDB.instance != null)
                {
                    UpdateTorchSettings(ObjectDB.instance);
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "CanRepair", new System.Type[] { typeof(ItemDrop.ItemData) })]
        public static class InventoryGui_CanRepair_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(ItemDrop.ItemData item, ref bool __result)
            {
                // This postfix only ever turns false into true, so items the game already accepts,
                // and all non-torch items, keep the original answer.
                if (__result)
                    return;

                if (item == null || item.m_dropPrefab == null || item.m_dropPrefab.name != "Torch")
                    return;

                Player player = Player.m_localPlayer;
                if (player == null)
                    return;

                var station = player.GetCurrentCraftingStation();
                if (station == null)
                    return;

                // A station matches either by its localized name token or by its object name
                // prefix, so an object named "forge(Clone)" passes through StartsWith even if its
                // token differs.
                if (station.m_name == "$piece_workbench" || station.m_name == "$piece_forge"
                    || station.name.StartsWith("piece_workbench") || station.name.StartsWith("forge"))
                {
                    __result = true;
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "RepairOneItem")]
        public static class InventoryGui_RepairOneItem_Patch
        {
            /// <summary>
            /// Returning false skips the original RepairOneItem; returning true lets the game run
            /// its normal repair.
            /// </summary>
            [HarmonyPrefix]
            public static bool Prefix(InventoryGui __instance)
            {
                Player player = Player.m_localPlayer;
                if (player == null) return true;

                var station = player.GetCurrentCraftingStation();
                if (station == null) return true;

                // This uses the same station test as the CanRepair patch, so the two must be kept
                // in step.
                if (!(station.m_name == "$piece_workbench" || station.m_name == "$piece_forge"
                    || station.name.StartsWith("piece_workbench") || station.name.StartsWith("forge")))
                {
                    return true;
                }

                // Only the first damaged torch found is repaired, and the method then returns
                // false so the original method does not also repair an item on the same call.
                foreach (ItemDrop.ItemData itemData in player.GetInventory().GetAllItems())
                {
                    if (itemData.m_dropPrefab != null && itemData.m_dropPrefab.name == "Torch" && itemData.m_durability < itemData.GetMaxDurability())
                    {
                        itemData.m_durability = itemData.GetMaxDurability();
                        station.m_repairItemDoneEffects?.Create(player.transform.position, Quaternion.identity);
                        player.Message(MessageHud.MessageType.Center, itemData.m_shared.m_name + " repaired");
                        return false;
                    }
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UpdateDepletion")]
        public static class Humanoid_UpdateDepletion_Patch
        {
            /// <summary>
            /// The held items are read by reflection from the named fields; if a field is not
            /// found, the null-conditional below yields null and that hand is skipped.
            /// </summary>
            private static readonly FieldInfo RightItemField = AccessTools.Field(typeof(Humanoid), "m_rightItem");
            private static readonly FieldInfo LeftItemField = AccessTools.Field(typeof(Humanoid), "m_leftItem");

            [HarmonyPostfix]
            public static void Postfix(Humanoid __instance)
            {
                if (__instance == null) return;

                // Check right hand
                var rightItem = RightItemField?.GetValue(__instance) as ItemDrop.ItemData;
                if (rightItem != null && rightItem.m_dropPrefab != null && rightItem.m_dropPrefab.name == "Torch")
                {
                    // Using <= catches durability that dropped below zero within one update rather
                    // than landing exactly on zero.
                    if (rightItem.m_durability <= 0f)
                    {
                        __instance.UnequipItem(rightItem, true);
                    }
                }

                // Check left hand
                var leftItem = LeftItemField?.GetValue(__instance) as ItemDrop.ItemData;
                // The left hand is checked the same way as the right, so a torch held in either
                // hand is unequipped once it is depleted.
                if (leftItem != null && leftItem.m_dropPrefab != null && leftItem.m_dropPrefab.name == "Torch")
                {
                    if (leftItem.m_durability <= 0f)
                    {
                        __instance.UnequipItem(leftItem, true);
                    }
                }
            }
        }
    }
}
