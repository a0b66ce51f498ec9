/*
 * Runs the mod as the hosts would: MelonLoader loads it, the game sets up the money manager, the
 * phone and a customer, and S1API creates its phone apps. Each argument is then one handover:
 * "50" is a $50 deal that the player hands over, "dealer:200" a $200 deal that a dealer hands over.
 */
using System;
using System.Globalization;
using System.Reflection;
using DealPayoutBoost;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.UI.Phone;
using MelonLoader;
using S1API.PhoneApp;
using UnityEngine;

// As MelonLoader: the assembly's MelonInfo names the mod type to start.
Assembly mod = Assembly.Load("DealPayoutBoost");
MelonInfoAttribute info = mod.GetCustomAttribute<MelonInfoAttribute>();
((MelonMod)Activator.CreateInstance(info.SystemType)).OnInitializeMelon();

// As the game.
NetworkSingleton<MoneyManager>.Instance = new MoneyManager();
PlayerSingleton<Phone>.Instance = new Phone();
Customer customer = new Customer();

// As S1API: every phone app in the mod, once the phone is ready.
GameObject apps = new GameObject("Apps", typeof(RectTransform));
GameObject home = new GameObject("HomeScreen", typeof(RectTransform));
foreach (Type type in mod.GetTypes())
{
    if (type.IsSubclassOf(typeof(PhoneApp)) && !type.IsAbstract)
    {
        ((PhoneApp)Activator.CreateInstance(type)).CreateOnPhone(apps.transform, home.transform);
    }
}

foreach (string arg in args)
{
    bool byDealer = arg.StartsWith("dealer:");
    float payment = float.Parse(byDealer ? arg.Substring(7) : arg, CultureInfo.InvariantCulture);
    customer.ProcessHandover(new Contract { Payment = payment }, 1f, !byDealer);
}
Console.WriteLine(Core.Status());
Console.WriteLine(PayoutApp.Open());
