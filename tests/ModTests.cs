using System.IO;
using System.Reflection;
using DealPayoutBoost;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.UI.Phone;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The mod, the loader and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DealPayoutBoost.Tests
{
    public class ModTests
    {
        /// <summary>
        /// Relative to the working folder, the same path the preferences stub reads and writes, so
        /// the tests can set and inspect what the mod saves.
        /// </summary>
        private const string PrefsFile = "UserData/MelonPreferences.cfg";
        /// <summary>
        /// xUnit builds a new instance for each test, so these objects start fresh every time,
        /// while the statics of the mod and host carry over.
        /// </summary>
        private readonly Customer _customer = new Customer();
        private readonly MoneyManager _money = new MoneyManager();
        private readonly Phone _phone = new Phone();
        private readonly Transform _apps = new GameObject("Apps", typeof(RectTransform)).transform;
        private readonly Transform _home = new GameObject("HomeScreen", typeof(RectTransform)).transform;

        // Starts the mod as MelonLoader does, over the given saved lines (none when null).
        private void Load(string saved = null)
        {
            Directory.CreateDirectory("UserData");
            // Overwrites any file an earlier test left, so the load sees just the category header
            // and the given lines; with null the header stands alone and the entries keep their
            // defaults (15 and dealers on).
            File.WriteAllText(PrefsFile, "[DealPayoutBoost]\n" + saved);
            // The total is static and would otherwise carry the previous test's extra into this
            // test's assertions.
            Core.TotalExtra = 0f;
            // The stub handover adds the payment into this singleton's cash, so it has to be set
            // before any Hand call.
            NetworkSingleton<MoneyManager>.Instance = _money;
            PlayerSingleton<Phone>.Instance = _phone;
            new Core().OnInitializeMelon();
        }

        private Contract Hand(float payment, bool byPlayer = true)
        {
            Contract c = new Contract { Payment = payment };
            _customer.ProcessHandover(c, 1f, byPlayer);
            return c;
        }

        // Creates the app as S1API does once the phone is ready, and returns its panel.
        private Transform App()
        {
            new PayoutApp().CreateOnPhone(_apps, _home);
            // The container is named after the app and holds the panel; a wrong path gives null
            // and the test then fails on first use.
            return _apps.Find("DealPayoutBoost_Payout/PayoutPanel");
        }

        private static void Click(Transform panel, string button)
        {
            panel.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        private static string Label(Transform panel, string path)
        {
            return panel.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void Loading_CreatesEntriesReadsSavedValueAndPatchesHandover()
        {
            Load();
            Assert.Equal(15, Core.Percent.Value);
            Assert.True(Core.Dealers.Value);
            Load("BoostPercent = 30");
            Assert.Equal(30, Core.Percent.Value);
            // Loading must have placed a Harmony prefix named Pre on ProcessHandover.
            Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(Customer), "ProcessHandover"));
            Assert.Contains(patches.Prefixes, p => p.PatchMethod.Name == "Pre");
        }

        [Fact]
        public void Handover_PaysBoostedAmountIntoCash()
        {
            Load();
            // 15% of 50 is 7.5, giving 57.5; the test expects a whole 58 paid into cash and 8
            // counted as extra.
            Assert.Equal(58f, Hand(50f).Payment);
            Assert.Equal(58f, _money.cashBalance);
            Assert.Equal(8f, Core.TotalExtra);
        }

        [Fact]
        public void Status_ReportsCashPercentDealersAndExtra()
        {
            Load();
            Hand(50f);
            Assert.Equal("cash $58, boost 15% (dealers too), extra paid this session $8", Core.Status());
        }

        [Fact]
        public void App_BuildsLabelsAndSharedIcon()
        {
            Load();
            Transform panel = App();
            Assert.Equal("+15%", Label(panel, "Value"));
            // At 15%, 200 gives 230 (200 × 1.15), and the bold tags are kept in the text as
            // written.
            Assert.Equal("A $50 deal pays <b>$58</b>\nA $200 deal pays <b>$230</b>", Label(panel, "Example"));
            Assert.Equal("Dealers' deals too: ON", Label(panel, "Dealers/Label"));
            Sprite icon = _home.Find("DealPayoutBoost_Payout").GetComponent<Image>().sprite;
            Assert.Equal(128, icon.texture.width);
            Assert.Equal(128, icon.texture.height);
            Transform otherHome = new GameObject("OtherHome", typeof(RectTransform)).transform;
            new PayoutApp().CreateOnPhone(_apps, otherHome);
            // A second app on another home screen must get the very same Sprite object, so the 128
            // by 128 icon is made once and shared.
            Assert.Same(icon, otherHome.Find("DealPayoutBoost_Payout").GetComponent<Image>().sprite);
        }

        [Fact]
        public void App_PercentControlsSaveAndNextHandoverFollows()
        {
            Load();
            Transform panel = App();
            Slider slider = panel.Find("BoostSlider").GetComponent<Slider>();
            Click(panel, "P25");
            Assert.Equal(25, Core.Percent.Value);
            Assert.Equal(25f, slider.value);
            Click(panel, "Plus");
            Click(panel, "Plus");
            Click(panel, "Minus");
            // P25 sets 25, then two Plus and one Minus leave 26.
            Assert.Equal(26, Core.Percent.Value);
            Assert.Equal("+26%", Label(panel, "Value"));
            // Moving the slider writes through to the percent and the file; 50 at 40% then pays
            // 70.
            slider.value = 40f;
            Assert.Equal(40, Core.Percent.Value);
            Assert.Contains("BoostPercent = 40", File.ReadAllText(PrefsFile));
            Assert.Equal(70f, Hand(50f).Payment);
        }

        [Fact]
        public void App_DealersButtonFlipsSavesAndNextDealerDealFollows()
        {
            Load();
            Transform panel = App();
            Click(panel, "Dealers");
            Assert.False(Core.Dealers.Value);
            Assert.Equal("Dealers' deals too: OFF", Label(panel, "Dealers/Label"));
            Assert.Contains("IncludeDealers = false", File.ReadAllText(PrefsFile));
            // With dealers off, a dealer's 100 stays 100 while the player's is still raised to
            // 115; a second click restores the dealer boost.
            Assert.Equal(100f, Hand(100f, byPlayer: false).Payment);
            Assert.Equal(115f, Hand(100f).Payment);
            Click(panel, "Dealers");
            Assert.Equal(115f, Hand(100f, byPlayer: false).Payment);
        }

        [Fact]
        public void Open_OpensPhoneAndApp()
        {
            Load();
            App();
            Assert.Equal("opened", PayoutApp.Open());
            Assert.True(_phone.isOpen);
            Assert.True(_apps.Find("DealPayoutBoost_Payout").gameObject.activeSelf);
        }

        [Theory]
        [InlineData(250, 200)]
        [InlineData(-5, 0)]
        public void Loading_PullsSavedPercentIntoRange(int saved, int loaded)
        {
            // 250 loads as 200 and -5 as 0, so a saved percent is held to 0 to 200.
            Load("BoostPercent = " + saved);
            Assert.Equal(loaded, Core.Percent.Value);
        }

        [Fact]
        public void Handover_LeavesZeroPercentNoPaymentAndBoostedContractsAlone()
        {
            Load("BoostPercent = 0");
            Assert.Equal(100f, Hand(100f).Payment);
            Core.Percent.Value = 15;
            // At 0% the 100 passed unchanged; here a zero payment stays zero at 15%.
            Assert.Equal(0f, Hand(0f).Payment);
            Contract c = Hand(50f);
            // Handing the same contract over again leaves it at 58 and the extra at 8, so a
            // contract is raised once.
            _customer.ProcessHandover(c, 1f, true);
            Assert.Equal(58f, c.Payment);
            Assert.Equal(8f, Core.TotalExtra);
        }

        [Fact]
        public void Status_ShowsMinusOneCashWithoutMoneyManager()
        {
            Load();
            NetworkSingleton<MoneyManager>.Instance = null;
            // Without a money manager the status reports cash as -1.
            Assert.StartsWith("cash $-1,", Core.Status());
        }

        [Fact]
        public void Open_SaysNoAppBeforeOneExistsAndOpensAppWithoutPhone()
        {
            Load();
            // Clears the private static instance by reflection so Open acts as before any app
            // exists.
            typeof(PayoutApp).GetField("_inst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Equal("no app", PayoutApp.Open());
            App();
            // With no phone, Open still reports opened and shows the app's container.
            PlayerSingleton<Phone>.Instance = null;
            Assert.Equal("opened", PayoutApp.Open());
            Assert.True(_apps.Find("DealPayoutBoost_Payout").gameObject.activeSelf);
        }

        [Fact]
        public void App_MinusAtZeroStaysAtZero()
        {
            Load("BoostPercent = 0");
            // Minus at 0 does not take the percent below 0.
            Click(App(), "Minus");
            Assert.Equal(0, Core.Percent.Value);
        }
    }
}
