/*
 * Stand-in for the game's own classes that the mod touches: a contract with its payment, the
 * customer whose handover pays it into the money manager's cash, the singletons that hold the
 * money manager and the phone, and the phone itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;

namespace Il2CppScheduleOne.Quests
{
    public class Contract
    {
        private static long _next;

        public float Payment;

        // Stands for the object's native address: distinct for each contract.
        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Increment(ref _next));
    }
}

namespace Il2CppScheduleOne.Economy
{
    public class Customer
    {
        // Not inlined, so that a Harmony patch on it takes.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessHandover(Quests.Contract contract, float satisfaction, bool handoverByPlayer)
        {
            NetworkSingleton<MoneyManager>.Instance.cashBalance += contract.Payment;
        }
    }
}

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager
    {
        public float cashBalance;
    }
}

namespace Il2CppScheduleOne.DevUtilities
{
    // The game sets Instance when the object wakes; here the host sets it.
    public class NetworkSingleton<T>
    {
        public static T Instance { get; set; }
    }

    public class PlayerSingleton<T>
    {
        public static T Instance { get; set; }
    }
}

namespace Il2CppScheduleOne.UI.Phone
{
    public class Phone
    {
        public bool isOpen;

        public void SetIsOpen(bool open)
        {
            isOpen = open;
        }
    }
}
