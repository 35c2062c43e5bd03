/*
 * Pins down the rules the gameplay rests on, inside a full scene session: when the carrier mutates
 * rather than infects, how corpses pay out, when reproduction is refused, what a tap costs, when
 * the dead share ends a run, and how the summary formats time. Each test starts with ten cells and
 * a win fraction of 1, so deaths alone don't end the run unless a test lowers it. Most tests keep
 * the carrier switched off except during their own touches, so contact happens only where the test
 * places it.
 */
using System;
using Nositel.Gameplay;
using Nositel.UI;
using UnityEngine;
using Xunit;

namespace Nositel.Tests
{
    /// <summary>Rules the jobs rest on, in the host's scene.</summary>
    public class GameRuleTests : SceneTest
    {
        public GameRuleTests()
        {
            // These settings are made before any run starts, and a test can still change them
            // before calling StartFullRun.
            Config.cellCount = 10;
            Config.deadFractionToWin = 1f;
        }

        [Fact]
        public void CarrierMutatesOnlyCellsItDidNotInfectItself()
        {
            // A chance of 1 means any contact that can mutate will mutate, so an unmutated result
            // shows the rule forbade it.
            Config.mutationChance = 1f;
            StartFullRun(carrier: false);
            Cell own = Cells[0], other = Cells[1];
            Carrier carrier = Game.Carrier;

            carrier.gameObject.SetActive(true);
            // The carrier's own contact with a healthy cell infects it without mutating, despite
            // the certain chance.
            Touch(carrier, own);
            Do("wait 0.1");
            Assert.Equal(CellType.Infected, own.Type);
            carrier.gameObject.SetActive(false);

            // This cell was infected by something other than the carrier, so carrier contact turns
            // it Mutated and marks it as infected by the carrier.
            other.Infect(5f, mutated: false, infectedByCarrier: false);
            int mutations = Game.Mutations;
            carrier.gameObject.SetActive(true);
            Touch(carrier, other);
            Assert.Equal(CellType.Mutated, other.Type);
            Assert.True(other.InfectedByCarrier);
            Assert.Equal(mutations + 1, Game.Mutations);

            // One roll a contact: a carrier that stays on a cell does not roll again each step.
            Cell held = Cells[2];
            carrier.gameObject.SetActive(false);
            held.Infect(5f, mutated: false, infectedByCarrier: false);
            carrier.gameObject.SetActive(true);
            // A chance of 0 on entering contact makes this contact's single roll a miss. Raising
            // the chance back to 1 then tests whether staying on the cell rolls again.
            Config.mutationChance = 0f;
            Touch(carrier, held);
            Config.mutationChance = 1f;
            for (int i = 0; i < 5; i++)
            {
                carrier.transform.position = held.transform.position;
                EngineHost.Frame();
            }
            Assert.Equal(CellType.Infected, held.Type);
        }

        [Fact]
        public void CorpsePaysOnceWhetherTheCarrierOrAMutantTakesIt()
        {
            StartFullRun(carrier: false);
            Cell eaten = Cells[0], mutant = Cells[1], collected = Cells[2], late = Cells[3];
            int total = Game.TotalCount;

            eaten.Kill();
            mutant.Infect(5f, mutated: true, infectedByCarrier: false);
            // A mutant that eats a corpse removes it, recovers to Healthy and raises the total by
            // one.
            Touch(mutant, eaten);
            Assert.False(eaten.gameObject.activeSelf);
            Assert.Equal(CellType.Healthy, mutant.Type);
            Assert.Equal(total + 1, Game.TotalCount);
            // Collecting a corpse that has already been eaten pays nothing.
            Game.TryCollectCorpse(eaten);
            Assert.Equal(0, Game.Biomass);

            collected.Kill();
            Game.Carrier.gameObject.SetActive(true);
            Touch(Game.Carrier, collected);
            Do("wait 0.1");
            // The carrier's collection pays biomassPerCorpse once. A mutant arriving afterwards
            // gets nothing: it stays Mutated and adds no cell.
            Assert.Equal(Config.biomassPerCorpse, Game.Biomass);
            late.Infect(5f, mutated: true, infectedByCarrier: false);
            Game.TryMutantEatCorpse(late, collected);
            Assert.Equal(CellType.Mutated, late.Type);
            Assert.Equal(total + 1, Game.TotalCount);
        }

        [Fact]
        public void ReproductionIsRefusedUnderTheMinimumSizeOrAtTheCellCap()
        {
            // A size of 0.9 is under the minimum for splitting, so the touch does nothing.
            var (a, b) = TwoCellRun(0.9f, 1f);
            int total = Game.TotalCount;
            Touch(a, b);
            Assert.Equal(total, Game.TotalCount);

            a.transform.position = new Vector3(-8f, 4f, 0f);
            EngineHost.Frame();
            Grow(a, 1f);
            Grow(b, 1f);
            // With the cap set to the current total, a split is refused even though both cells are
            // full-grown, and a keeps its size.
            Config.maxCells = total;
            Touch(a, b);
            Assert.Equal(total, Game.TotalCount);
            Assert.Equal(1f, a.Size);
        }

        [Fact]
        public void TapIsRefusedWithoutEnoughBiomass()
        {
            StartFullRun(carrier: false);
            Cell cell = Cells[0];
            cell.Infect(5f, mutated: false, infectedByCarrier: false);
            // This is one below the 15 a tap costs, so neither the biomass nor the timer changes.
            Game.SetBiomass(14);
            float before = (float)Get(cell, "_stateTimer");
            Do(PointAt(cell.transform.position), "press", "release");
            Assert.Equal(14, Game.Biomass);
            Assert.Equal(before, (float)Get(cell, "_stateTimer"));
        }

        [Fact]
        public void RunEndsOnlyOnceTheDeadShareReachesTheWinFraction()
        {
            Config.deadFractionToWin = 0.5f;
            StartFullRun(carrier: false);
            // With 10 cells this is ceil(5) − 1 = 4 kills, a dead share of 0.4, below the 0.5
            // needed.
            int total = Game.TotalCount, belowWin = (int)Math.Ceiling(total * 0.5) - 1;
            for (int i = 0; i < belowWin; i++) Cells[i].Kill();
            Do("wait 0.1");
            Assert.True(Game.IsRunning);

            // One more death brings the share up to the fraction (for example, 5 of 10), and the
            // run ends within a frame.
            Array.Find(Cells, c => c.Type != CellType.Dead).Kill();
            Do("wait 0.02");
            Assert.False(Game.IsRunning);
        }

        [Fact]
        public void SummaryTimeIsMinutesAndSecondsUncappedAndNeverNegative()
        {
            var view = Find<GameOverView>();
            // 125.7 s drops the fraction and shows as 02:05. Minutes are not capped at 99, and
            // negative time shows as 00:00.
            foreach (var (seconds, shown) in new[] { (125.7f, "02:05"), (6000f, "100:00"), (-3f, "00:00") })
            {
                view.Show(0, seconds, 0, 0, 0, 0);
                Assert.Equal("ResultTime: " + shown, Line("ResultTime"));
            }
        }
    }
}
