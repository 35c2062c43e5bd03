/*
 * Follows a run past its end: the HUD counters, the win condition and summary screen, buying
 * upgrades on the summary cards, restarting with upgrades kept, quitting, music and sound
 * switching, and pooled particle effects. Tests finish runs quickly with EndRun, which kills every
 * cell, then set the wallet with SetBiomass before clicking cards. Bought effects live in the
 * RuntimeConfig, which the tests compare field by field through Values to see whether a purchase
 * changed it and whether a scene reload kept it.
 */
using System.Linq;
using Nositel.Gameplay;
using Nositel.Upgrades;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Nositel.Tests
{
    /// <summary>The HUD, the end of a run, its summary and upgrades, restart, quit, audio and effects.</summary>
    public class SummaryJobTests : SceneTest
    {
        [Fact]
        public void HudShowsCountersBiomassPunchAntibodiesAndDeathBar()
        {
            StartFullRun(carrier: false);
            Cells[0].Kill();
            // Waits one frame so the death reaches the counters before the biomass changes.
            Do("wait 0.02");
            Game.SetBiomass(30);
            Do("wait 0.06");

            Assert.Equal($"Healthy: {Game.HealthyCount}", Line("Healthy"));
            Assert.Equal($"Infected: {Game.InfectedCount}", Line("Infected"));
            Assert.Equal($"Mutated: {Game.MutatedCount}", Line("Mutated"));
            Assert.Equal($"Dead: 1", Line("Dead"));
            // Right after the biomass changes, the line also shows a multiplier in parentheses.
            // 0.3 s later it is back to the bare number.
            Assert.StartsWith("Biomass: 30  (x1.", Line("Biomass"));
            Assert.Equal("Antibodies: SAFE", Line("Antibodies"));
            Assert.Equal($"DeathText: 1/{Game.TotalCount}", Line("DeathText"));
            // The fill is the dead share divided by the win fraction. For example, 1 dead of 100
            // with a fraction of 0.5 gives 0.02, so the bar is full when the run is won.
            float fill = 1f / Game.TotalCount / Config.deadFractionToWin;
            Assert.Equal($"DeathFill: fill {fill:0.00}", Line("DeathFill"));
            Do("wait 0.3");
            Assert.Equal("Biomass: 30", Line("Biomass"));
        }

        [Fact]
        public void RunEndsWhenTheDeadShareReachesTheWinFractionAndTheSummaryShowsIt()
        {
            StartRun();
            int dead = 0, total = 0, infections = 0, biomass = 0;
            float time = 0f;
            // The values are captured in the GameEnded handler, at the moment the run ends, so
            // later changes can't skew the comparison.
            Game.GameEnded += () => (dead, total, infections, biomass, time) = (Game.DeadCount, Game.TotalCount, Game.Infections, Game.Biomass, Game.GameTime);
            // Waits in one-second steps for up to two minutes of game time, stopping as soon as
            // the run ends on its own.
            for (int i = 0; i < 120 && Game.IsRunning; i++) Do("wait 1");

            Assert.False(Game.IsRunning);
            Assert.True((float)dead / total >= Config.deadFractionToWin);
            Assert.Equal($"ResultDead: {dead}/{total}", Line("ResultDead"));
            Assert.Equal($"ResultInfections: {infections}", Line("ResultInfections"));
            Assert.Equal($"ResultBiomass: {biomass}", Line("ResultBiomass"));
            // The summary time shows whole minutes and seconds; for example, 125 s shows as 02:05.
            Assert.Equal($"ResultTime: {(int)time / 60:00}:{(int)time % 60:00}", Line("ResultTime"));
            Assert.NotNull(Line("ResultMutations"));
            // No cells remain in the scene once the run is over.
            Assert.Empty(Cells);
        }

        [Fact]
        public void SummaryCardsBuyUpgradesUntilMaxedAndRefuseWhatCannotBePaid()
        {
            StartFullRun();
            EndRun();
            Game.SetBiomass(1000);
            Assert.Equal("Wallet: 1000", Line("Wallet"));
            // The first card's upgrade is found by matching its title against every defined
            // upgrade.
            UpgradeDefinition def = S.Assets.Upgrades.First(u => Line("Card1Title") == "Card1Title: " + u.title);
            Assert.Equal("Card1Tier: 0/3", Line("Card1Tier"));
            // The price line reads "Card1Price: N", so the second space-separated word is the
            // price.
            int price = int.Parse(Line("Card1Price").Split(' ')[1]);

            Do("click Buy1");
            Assert.Equal($"Wallet: {1000 - price}", Line("Wallet"));
            Assert.Equal("Card1Tier: 1/3", Line("Card1Tier"));
            Assert.Equal(1, Find<UpgradeShop>().GetTier(def.id));
            // A fresh RuntimeConfig holds the defaults, so any difference proves the purchase
            // changed an effect.
            Assert.NotEqual(Values(ScriptableObject.CreateInstance<RuntimeConfig>()), Values(Runtime));

            Do("click Buy1", "click Buy1");
            // At the third tier the tier line shows the max label instead of a count, and the next
            // click is refused.
            Assert.Equal("Card1Tier: МАКС", Line("Card1Tier"));
            Do("click Buy1");
            Assert.EndsWith("Buy1 can't be clicked now.\n", Out.ToString().Replace("\r", ""));

            Game.SetBiomass(0);
            // With no biomass, the second card's button can't be clicked.
            Do("click Buy2");
            Assert.EndsWith("Buy2 can't be clicked now.\n", Out.ToString().Replace("\r", ""));
        }

        [Fact]
        public void RestartReloadsTheSceneAndKeepsBoughtUpgrades()
        {
            StartFullRun();
            EndRun();
            Game.SetBiomass(1000);
            Do("click Buy1");
            string bought = Values(Runtime);
            GameController old = Game;

            Do("click Restart", "wait 0.02");
            // A destroyed Unity object compares equal to null, so this shows the old controller is
            // gone after the reload.
            Assert.True(old == null);
            Assert.False(Game.IsRunning);
            Assert.Contains("Buttons: Start Quit", S.Screen());
            Assert.Null(Line("Wallet"));
            // The reload brings back the menu without the wallet, but the RuntimeConfig keeps the
            // bought values.
            Assert.Equal(bought, Values(Runtime));
            StartRun();
        }

        [Fact]
        public void StartBiomassBoughtOnTheSummaryIsTheNextRunsBiomass()
        {
            int bonus = 0;
            Config.cellCount = 10;
            // Retries for up to 12 runs until a Head start card appears among the three and is
            // bought.
            for (int round = 0; round < 12 && bonus == 0; round++)
            {
                StartFullRun();
                EndRun();
                Game.SetBiomass(1000);
                for (int card = 1; card <= 3 && bonus == 0; card++)
                    if (Line($"Card{card}Title") == "Card" + card + "Title: Head start")
                    {
                        Do($"click Buy{card}");
                        bonus = Runtime.startBiomassBonus;
                    }
                Do("click Restart", "wait 0.02");
            }
            Assert.Equal(50, bonus);

            StartRun();
            // The next run starts with the bought bonus as its biomass.
            Assert.Equal(bonus, Game.Biomass);
            Assert.StartsWith($"Biomass: {bonus}", Line("Biomass"));
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            Do("click Quit");
            Assert.True(S.Quit);
        }

        [Fact]
        public void MusicSwitchesFromMenuToGameToResultsAndEventsPlaySounds()
        {
            Do("wait 1");
            // In the menu, both music tracks are listed at 0.35.
            Assert.Contains("Music: game 0.35, menu 0.35", S.Screen());
            StartFullRun();
            string screen = S.Screen();
            Assert.Contains("Music: game 0.35\n", screen.Replace("\r", ""));
            // After the start, only the game track plays, and one click sound and one
            // antibodies-off sound have played.
            Assert.Contains("Sounds: click x1, antibodies-off x1", screen);

            Cells[0].Kill();
            EndRun();
            screen = S.Screen();
            Assert.Contains("Music: results", screen);
            Assert.Contains("death x", screen);
            // Ending the run switches to the results track and plays death and collapse sounds.
            Assert.Contains("collapse x1", screen);
        }

        [Fact]
        public void InfectionAndDeathPlayPooledEffects()
        {
            Config.cellCount = 2;
            StartFullRun(carrier: false);
            // Reads the screen before the events, so the effect counts asserted next cover only
            // the infection and the death.
            S.Screen();
            Game.Carrier.gameObject.SetActive(true);
            Touch(Game.Carrier, Cells[0]);
            Game.Carrier.gameObject.SetActive(false);
            Cells[1].Kill();
            Do("wait 0.02");
            Assert.Contains("Effects: Infect x1, Death x1", S.Screen());
            Do("wait 1.1");
            // After 1.1 s, no particle system is found in the scene, so the effects have finished
            // and been put away.
            Assert.Empty(UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None));
        }
    }
}
