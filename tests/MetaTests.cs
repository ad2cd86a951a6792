/*
 * Plays through the meta screens as a newly registered player, Meta, or as the seeded Pilot, and
 * compares the screen text with the player's JSON in the server state. It covers the daily bonus
 * and its week, profile bars and rating, mail, premium and artifact purchases, and moving items to
 * and from corporation storage. After Enter the daily window is still open, so most tests first
 * close it with dailyClose. Until polls a condition for up to 120 steps of Game.Frames(0.25f) and
 * returns its last result, leaving the assert to the caller.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Player;

// J20–J24: daily bonus, profile and rating, mail, premium and artifact shops, corporation storage, as a player runs them.
public class MetaTests
{
    static JObject Me => Game.Server.State.Find("user.name", "Meta");

    // registers and waits for the station, where the daily bonus window opens by itself
    static void Enter()
    {
        Player.Register("Meta", "[button] door1");
        Shell.Run("click closeWarning");
    }

    static bool Until(System.Func<bool> done)
    {
        for (int i = 0; i < 120 && !done(); i++) Game.Frames(0.25f);
        return done();
    }

    [Fact]
    public void TodaysBonusIsCreditedOnceAndCompletesAnAchievement()
    {
        Player.Play(null, () =>
        {
            Enter();
            Shell.Run("click door1");
            // The two spaces in the expected text must match the bonus text exactly. The first
            // day's 300 credits take 1500 to 1800 and complete the Regular achievement.
            Assert.True(Shell.Until("[text] bonusText: Received  Credits x300", 10));
            string shown = Shell.Show();
            Assert.Contains("New achievement: Regular", shown);
            Assert.Contains("[text] credits: 1800", shown);
            Assert.DoesNotContain("rewardsButton", shown);
            Click("closeWarning", "door1");
            // A second try the same day is refused, and the server keeps 1800 credits and a
            // days_count of 1.
            Assert.True(Shell.Until("The bonus has already been collected today", 10));
            Assert.Equal(1800, (int)Me["station"]["credits"]);
            Assert.Equal(1, (int)Me["user"]["days_count"]);
        });
    }

    [Fact]
    public void TheWeekShowsEarlierDaysOpenedAndGivesTheDaysOwnBonus()
    {
        Player.Play(null, () =>
        {
            Player.Agree();
            var user = Game.Server.State.Find("user.name", "Pilot")["user"];
            // Pilot is given two counted days and two collected bonuses, so door3 is the next to
            // open and earlier doors no longer appear as buttons.
            user["days_count"] = 2;
            user["bonuses"] = JArray.Parse("[{type:'credits',amount:300},{type:'energy',amount:200}]");
            // LogIn signs in as Pilot from settings and waits for the station's 1500 credits and
            // for the tip field to go away; it runs twice.
            void LogIn()
            {
                Shell.Run("click settingsButton");
                Shell.Run("type enterLogin pilot@example.com");
                Shell.Run("type enterPassword secret");
                Shell.Run("click login");
                Assert.True(Shell.Until("credits: 1500", 60) && Shell.Until("tipField", 60, false));
            }
            LogIn();
            string shown = Click("rewardsButton");
            Assert.DoesNotContain("door1", shown);
            Assert.Contains("[button] door3: Open", shown);
            Assert.DoesNotContain("door4", shown);
            Shell.Run("click door3");
            Assert.True(Shell.Until("[text] technology: 400", 10));
            // a day after that collection, the next sign-in opens the next day's door
            Game.Server.State.Find("user.name", "Pilot")["bonus_day"] = StandIn.State.Time(-24).Substring(0, 10);
            LogIn();
            Assert.True(Shell.Until("[button] rewardsButton", 60) && Shell.Until("tipField", 60, false));
            Assert.Contains("[button] door4: Open", Click("rewardsButton"));
            Shell.Run("click door4");
            Assert.True(Shell.Until("[text] artifacts: 55", 10));
            // Opening door3 and then door4 takes days_count from 2 to 4.
            Assert.Equal(4, (int)user["days_count"]);
        });
    }

    [Fact]
    public void ProfileShowsStatisticsBarsAchievementsAndRating()
    {
        Player.Play(null, () =>
        {
            Enter();
            Click("dailyClose", "profileButton");
            Assert.True(Shell.Until("placeText", 10));
            Click("achievementsTab");
            Assert.True(Shell.Until("[text] title: Regular", 10));
            string shown = Shell.Show();
            Assert.Contains("[text] nameText: Meta - Private", shown);
            Assert.Contains("[text] wins: 75%", shown);
            Assert.Contains("[bar] rankInd: 0.5/1", shown);
            Assert.Contains("[text] value: 50/100", shown);
            Assert.Contains("[bar] levelInd: 0.4/1", shown);
            Assert.Contains("[bar] rankSlider: 0.5/1", shown);
            Assert.Contains("[text] title: First win", shown);
            Assert.Contains("[text] placeText: 2\n[text] rankText: 50\n[text] nameText: Meta", shown);
            // a level past the table's last: the bar ends at the last level's
            Me["user"]["level_id"] = 4;
            Click("profileClose", "profileButton");
            Assert.True(Shell.Until("[text] value: 40/500", 10));
        });
    }

    [Fact]
    public void AchievementsAreListedOnceAfterTheStationLoadsAgain()
    {
        Player.Play(null, () =>
        {
            Enter();
            // Logging out and registering again as Meta2 reloads the station; OK stays disabled
            // until a name is typed.
            Click("dailyClose", "settingsButton", "logout", "confirmButton");
            Assert.True(Shell.Until("regConfButton", 60));
            Shell.Run("type nameField Meta2");
            Assert.True(Shell.Until("OK (disabled)", 10, false));
            Shell.Run("click regConfButton");
            Assert.True(Shell.Until("Continue the tutorial?", 60)); Shell.Run("click rejectButton");
            Assert.True(Shell.Until("[button] door1", 60));
            Click("closeWarning", "dailyClose", "profileButton");
            Assert.True(Shell.Until("placeText", 10));
            Click("achievementsTab");
            Assert.True(Shell.Until("[text] title: Regular", 10));
            // After the reload, exactly two reward lines must appear, so achievements are not
            // listed a second time.
            Assert.Equal(2, Shell.Show().Split('\n').Count(l => l.StartsWith("[text] reward:")));
        });
    }

    [Fact]
    public void ReadingMailLowersTheUnreadCountOnceAndDeletingRemovesIt()
    {
        Player.Play(null, () =>
        {
            Enter();
            Click("dailyClose", "mailButton");
            Assert.True(Shell.Until("[button] mail: Important message", 10));
            // Opening a message lowers the unread count from 2 to 1, and opening messages again
            // leaves it at 1.
            Assert.Contains("[text] unReadCount: 2", Shell.Show());
            Shell.Run("click mail");
            Assert.True(Shell.Until("[text] text: Welcome to the station, commander!", 10));
            Assert.Contains("[text] unReadCount: 1", Shell.Show());
            Assert.Contains("[text] unReadCount: 1", Click("mail#3", "mail"));
            Assert.True((bool)Me["mail"][0]["is_read"]);
            // The read message's image alpha is 100 and mail#3's is 255.
            Assert.Equal(100, Shell.Find<Button>("mail").GetComponent<Image>().color.a);
            Assert.Equal(255, Shell.Find<Button>("mail#3").GetComponent<Image>().color.a);
            Shell.Run("click deleteMail");
            Assert.True(Shell.Until("[button] mail:", 10, false));
            Assert.Empty(Me["mail"]);
            // more messages than the window's rows: each unread one is counted
            Me["mail"] = new JArray(Enumerable.Range(4, 6).Select(i => new JObject { ["id"] = i, ["date"] = "2024-05-04 10:00:00", ["is_read"] = false, ["content"] = new JObject { ["en"] = "News" } }));
            Shell.Run("click mailButton");
            Assert.True(Shell.Until("[text] unReadCount: 6", 10));
        });
    }

    [Fact]
    public void PremiumItemsAreBoughtWithArtifacts()
    {
        Player.Play(null, () =>
        {
            Enter();
            Click("dailyClose", "premiumShopButton");
            Assert.True(Shell.Until("[text] title: Engineer", 10));
            Assert.DoesNotContain("Second engineer", Shell.Show());
            // The second item costs 20 artifacts (50 to 30) and gives a third engineer. Its card
            // then replaces the Engineer card, and a repeat purchase is refused for lack of
            // artifacts, leaving 30 on the server.
            Click("buy#2", "confirmButton");
            Assert.True(Shell.Until("Purchase was successful!", 10));
            string shown = Shell.Show();
            Assert.Contains("[text] artifacts: 30", shown);
            Assert.Contains("[text] engineers: 3/3", shown);
            Assert.Contains("[text] title: Second engineer", shown);
            Assert.DoesNotContain("[text] title: Engineer", shown);
            Assert.Contains("Not enough artifacts", Click("closeWarning", "buy#2"));
            Assert.Equal(30, (int)Me["station"]["hard_credits"]);
        });
    }

    [Fact]
    public void ArtifactsBoughtForMoneyAreCreditedOnlyWhenPaid()
    {
        Player.Play(null, () =>
        {
            Enter();
            Click("dailyClose", "artifactShopButton");
            // Clicking a pack while the store has not paid credits nothing, and the server keeps
            // 50 artifacts.
            string shown = Click("pack1");
            Assert.DoesNotContain("Purchase was successful!", shown);
            Assert.Contains("[button] pack1: Handful of artifacts", shown);
            Assert.Equal(50, (int)Me["station"]["hard_credits"]);
            // a purchase the store never paid, reported to the server, is refused and a retry offered
            Shell.Find<Button>("pack1").GetComponentInParent<DonateShopManager>().OnPurchasingSuccess(new Product { transactionID = "unpaid" });
            Assert.True(Shell.Until("Do you want to retry?", 10));
            Assert.Contains("The payment was not received", Shell.Show());
            Click("closeWarning", "confirmButton");
            Assert.Equal(50, (int)Me["station"]["hard_credits"]);
            // Once Paid is set, the pack adds 100 (50 to 150), and Paid must be false again after
            // it is used.
            IAPButton.Paid = true;
            Click("pack1");
            Assert.True(Shell.Until("[text] artifacts: 150", 10));
            Assert.Contains("Purchase was successful!", Shell.Show());
            Assert.False(IAPButton.Paid);
        });
    }

    [Fact]
    public void ItemsMoveBetweenTheInventoryAndTheCorporationsStorage()
    {
        Player.Play(null, () =>
        {
            Enter();
            Click("dailyClose", "openStation");
            Shell.Run("hex 12");
            Click("enter");
            Assert.True(Shell.Until("Corporation storage", 10));
            Click("Laser turret", "confirmButton");
            // Moving the Laser turret into the storage leaves two buttons with its name and lowers
            // module 46 in the inventory to 1.
            Assert.True(Until(() => Shell.Show().Split('\n').Count(l => l == "[button] item: Laser turret") == 2));
            Assert.Equal(1, (int)Me["inventory"]["modules"].Single(m => (int)m["id"] == 46)["amount"]);
            // another member takes the storage's only locator before the player does
            var pilot = Game.Server.State.Find("user.name", "Pilot");
            // The take handler is called directly with Pilot's token, so the storage is empty of
            // item 11 before the player's own request, which must then report no such item and add
            // nothing.
            Game.Server.Handlers["/api/corporation/storage/take"](new JObject { ["token"] = pilot["token"], ["type"] = "module", ["item_id"] = 11 });
            Click("Eagle Eye locator Mk1", "confirmButton");
            Assert.True(Shell.Until("The storage holds no such item", 10));
            Assert.DoesNotContain(Me["inventory"]["modules"], m => (int)m["id"] == 11);
        });
    }
}
