/*
 * Hooks the game's handover of a finished delivery with a Harmony prefix and raises the contract's
 * payment just before the payout is worked out from it. OnInitializeMelon creates or reuses the
 * preference category, loads the percent and the dealers switch, pulls the percent into range and
 * installs the patch; Pre then reads those same entries on every handover. The phone app writes to
 * the same static entries, so a change applies from the next deal on. TotalExtra and the set of
 * boosted contracts last only for the session, and Status reports them together with the current
 * cash.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Quests;
using MelonLoader;
using UnityEngine;

// MelonLoader loads only an assembly that names its mod type here.
[assembly: MelonInfo(typeof(DealPayoutBoost.Core), "Deal Payout Boost", "1.0.0", "DealPayoutBoost")]

namespace DealPayoutBoost
{
    public sealed class Core : MelonMod
    {
        /// <summary>
        /// Saved percent, shared with the phone app; Factor clamps it again to 0–200 and treats an
        /// entry that doesn't exist yet as 0.
        /// </summary>
        internal static MelonPreferences_Entry<int> Percent;
        internal static MelonPreferences_Entry<bool> Dealers;
        internal static MelonLogger.Instance Log;
        /// <summary>
        /// Running sum of the dollars added this session (rounded amount minus original payment);
        /// it is never saved.
        /// </summary>
        internal static float TotalExtra;

        // Contract instances already boosted, so a contract is only ever boosted once. Each is held
        // while its pointer is kept, so its address can't pass to a later contract.
        private static readonly Dictionary<IntPtr, Contract> Boosted = new Dictionary<IntPtr, Contract>();

        /// <summary>
        /// Turns the percent into a multiplier: 15 gives 1.15, 0 gives exactly 1, 200 gives 3.
        /// </summary>
        internal static float Factor =>
            1f + Mathf.Clamp(Percent?.Value ?? 0, 0, 200) / 100f;

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            // Reuses the category if it already exists, so the entries are not registered under a
            // second category.
            MelonPreferences_Category cat =
                MelonPreferences.GetCategory("DealPayoutBoost")
                ?? MelonPreferences.CreateCategory("DealPayoutBoost", "Deal Payout Boost");
            Percent = cat.CreateEntry(
                "BoostPercent", 15,
                "Payout boost (%)",
                "How much more every completed deal pays, in percent (0 to 200). 15 = a $50 deal pays $58.");
            Dealers = cat.CreateEntry(
                "IncludeDealers", true,
                "Dealers' deals too",
                "Also boost the deals your dealers complete (their cut is taken from the boosted amount).");
            // A saved value outside 0–200 is written back into range before the app or the patch
            // reads it.
            if (Percent.Value < 0)
            {
                Percent.Value = 0;
            }
            if (Percent.Value > 200)
            {
                Percent.Value = 200;
            }

            // Customer.ProcessHandover pays the delivery. Bump the contract's payment just before
            // it runs, so the payout is worked out from the boosted amount.
            try
            {
                MethodInfo m = AccessTools.Method(typeof(Customer), "ProcessHandover");
                // If the method can't be found or patched, only a warning is logged and deals pay
                // normally; the preferences and the app still work.
                HarmonyInstance.Patch(m, prefix: new HarmonyMethod(typeof(Core), nameof(Pre)));
                Log.Msg("Deal Payout Boost on: deals pay " + Percent.Value + "% more" +
                    (Dealers.Value ? " (dealers too)" : "") + ". Change it in the Payout app on your phone.");
            }
            catch (Exception e)
            {
                Log.Warning("Couldn't hook deal payments: " + e.Message);
            }
        }

        public static string Status()
        {
            return "cash $" + SafeCash() + ", boost " + (Percent?.Value ?? 0) + "%" +
                ((Dealers != null && Dealers.Value) ? " (dealers too)" : "") +
                ", extra paid this session $" + TotalExtra;
        }

        private static float SafeCash()
        {
            try
            {
                return NetworkSingleton<MoneyManager>.Instance.cashBalance;
            }
            catch
            {
                // -1 shows that the money manager couldn't be reached, so Status still returns a
                // line.
                return -1f;
            }
        }

        // Runs just before the customer processes a handover. Bump the contract's payment so a
        // $50 deal pays 50 * Factor, rounded to whole dollars.
        private static void Pre(Contract __0, bool __2)
        {
            // Harmony fills __0 and __2 with the patched method's first and third arguments by
            // position; the third is treated as whether the player made the handover.
            Contract c = __0;
            bool byPlayer = __2;
            try
            {
                if (c == null)
                {
                    return;
                }
                if (!byPlayer && !Dealers.Value)
                {
                    return;
                }
                float f = Factor;
                // Only a 0% setting gives a factor this close to 1, since 1% already gives 1.01.
                if (f <= 1.0001f)
                {
                    return;
                }
                // Keyed by the contract's native pointer; the pointer is added before the payment
                // check, so a contract with no payment is also marked.
                if (!Boosted.TryAdd(c.Pointer, c))
                {
                    return;
                }
                // Once the set holds more than 2000 pointers it is emptied, which keeps its size
                // bounded.
                if (Boosted.Count > 2000)
                {
                    Boosted.Clear();
                }
                float orig = c.Payment;
                if (orig <= 0f)
                {
                    return;
                }
                // Rounded to whole dollars: a $200 payment at 15% becomes 230, and 30 is added to
                // TotalExtra.
                float bumped = Mathf.Round(orig * f);
                c.Payment = bumped;
                TotalExtra += bumped - orig;
                Log?.Msg((byPlayer ? "Your deal" : "Dealer's deal") + " pays $" + bumped + " instead of $" + orig + " (+" + Percent.Value + "%).");
            }
            catch (Exception e)
            {
                Log?.Warning("Deal payout: " + e.Message);
            }
        }
    }
}
