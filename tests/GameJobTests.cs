/*
 * Exercises each player-facing part of a run from end to end: the menu intro, cell spawning and
 * wandering, infection spread and death, reproduction, antibody waves and pointer input. Each test
 * drives a fresh scene session with typed commands such as click, wait, press and point, then
 * reads the rendered screen lines or inspects components found in the scene. Config values are
 * changed before a run starts to shrink the population or fix timers. The carrier is switched off
 * between scripted touches so it cannot touch cells on its own.
 */
using System;
using System.Linq;
using Nositel.Gameplay;
using Nositel.UI;
using Nositel.Upgrades;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Nositel.Tests
{
    /// <summary>One test per job of the game, through the scene host/ builds and typed commands.</summary>
    public class GameJobTests : SceneTest
    {
        [Fact]
        public void MainMenuIntroFadesMusicAndStartsARun()
        {
            var menuMusic = Find<AudioSource>("MenuMusic");
            // By 0.6 s into the intro, the dim overlay has reached 0.60 alpha and the intro text
            // is showing.
            Do("click Start", "wait 0.6");
            Assert.Equal("Dim: alpha 0.60", Line("Dim"));
            Assert.StartsWith("IntroText: ТЫ — НОСИТЕЛЬ", Line("IntroText"));
            // The intro waits for input: two more seconds without a press still leave the run
            // unstarted.
            Do("wait 2");
            Assert.False(Game.IsRunning);

            Do("press", "release", "wait 0.6");
            Assert.True(Game.IsRunning);
            Assert.False(menuMusic.isPlaying);
            Assert.Null(Line("IntroText"));
            // The Buttons line is empty once a run starts, so no menu buttons remain.
            Assert.Contains("Buttons: \n", S.Screen().Replace("\r", ""));
        }

        [Fact]
        public void RunSpawnsCellsOverThreeSecondsThatWanderGrowAndStayInBounds()
        {
            StartRun();
            Assert.NotNull(Game.Carrier);
            Do("wait 1.5");
            int halfway = Cells.Length;
            // Halfway through the three-second spawn, only part of the population exists, roughly
            // 40 to 110 cells.
            Assert.InRange(halfway, 40, 110);
            Do("wait 1.6");
            // The upper bound allows up to 20 cells above cellCount, leaving room for cells born
            // after spawning.
            Assert.InRange(Cells.Length, Config.cellCount, Config.cellCount + 20);

            // A cell under 0.8 in size still has room to grow, so a second later its size should
            // have risen.
            Cell small = Cells.First(c => c.Type == CellType.Healthy && c.Size < 0.8f);
            float size = small.Size;
            Vector3 start = small.transform.position;
            Do("wait 1");
            // The growth check is waived if the cell has been infected in the meantime.
            Assert.True(small.Size > size || small.Type != CellType.Healthy);
            Assert.NotEqual(start, small.transform.position);
            Do("wait 4");

            Rect bounds = Find<WorldBounds>().Bounds;
            // The carrier is checked along with the cells: after several seconds of wandering,
            // each must stay within 0.1 units of the world bounds.
            foreach (Component c in Cells.Cast<Component>().Append(Game.Carrier))
            {
                Vector3 p = c.transform.position;
                Assert.InRange(p.x, bounds.xMin - 0.1f, bounds.xMax + 0.1f);
                Assert.InRange(p.y, bounds.yMin - 0.1f, bounds.yMax + 0.1f);
            }
            foreach (Cell cell in Cells)
                Assert.Equal(cell.Type.ToString(), cell.GetComponent<SpriteRenderer>().sprite.name);
            // The text map sits between the "Map:" and "Music:" labels and must contain a "C" and
            // the first letter of a cell's type.
            string map = S.Screen().Split("Map:")[1].Split("Music:")[0];
            Assert.Contains("C", map);
            Assert.Contains(Cells[0].Type.ToString().Substring(0, 1), map);
        }

        [Fact]
        public void CarrierInfectsCellsSpreadItInfectedDieAndCorpsesPayBiomass()
        {
            // Four cells keep the scene small, a win fraction of 1 keeps the run going as cells
            // die, and a fixed 0.5 s infected lifetime makes the death time exact.
            Config.cellCount = 4;
            Config.deadFractionToWin = 1f;
            Config.infectedLifetime = new Vector2(0.5f, 0.5f);
            StartFullRun(carrier: false);
            Cell a = Cells[0], b = Cells[1];
            Carrier carrier = Game.Carrier;

            carrier.gameObject.SetActive(true);
            Touch(carrier, a);
            carrier.gameObject.SetActive(false);
            Assert.Equal(CellType.Infected, a.Type);
            Assert.True(a.InfectedByCarrier);

            // a is already infected, so moving b onto it spreads the infection from cell to cell,
            // and this infection is not marked as coming from the carrier.
            Touch(b, a);
            Assert.Equal(CellType.Infected, b.Type);
            Assert.False(b.InfectedByCarrier);
            Assert.Equal(2, Game.Infections);

            // Waiting 0.6 s outlasts the 0.5 s lifetime, so a dies of natural causes.
            Do("wait 0.6");
            Assert.Equal(CellType.Dead, a.Type);
            Assert.Equal(DeathCause.Natural, a.LastDeathCause);
            carrier.gameObject.SetActive(true);
            Touch(carrier, a);
            // b was moved onto a and has also outlived its timer, so the carrier at that spot may
            // collect b's corpse as well. If b's object is inactive, it was collected and the pay
            // doubles.
            Assert.Equal(Config.biomassPerCorpse * (b.gameObject.activeSelf ? 1 : 2), Game.Biomass);
            Assert.False(a.gameObject.activeSelf);
        }

        [Fact]
        public void TwoGrownHealthyCellsThatTouchSplitIntoAThird()
        {
            // Both cells are at full size, so both are grown enough to split.
            var (a, b) = TwoCellRun(1f, 1f);

            Touch(a, b);
            Assert.Equal(3, Game.TotalCount);
            Assert.Equal(3, Cells.Length);
            // After the split, the parent keeps half its size (1 becomes 0.5), compared to one
            // decimal place.
            Assert.Equal(0.5f, a.Size, 1);
            Assert.Contains("Reproduce x1", S.Screen());
        }

        [Fact]
        public void AntibodyWavesComeEveryIntervalAndKillOnlyInfectedOrMutatedCells()
        {
            // Ten cells and a kill rate of 50 per second let one wave finish off the infected cell
            // within 0.3 s.
            Config.cellCount = 10;
            Config.antibodiesKillRatePerSecond = 50f;
            Config.deadFractionToWin = 1f;
            StartFullRun(carrier: false);
            // At this point no wave is active, and the next one begins within the following 0.3 s.
            Do("wait 4.8");
            Assert.Equal("Antibodies: SAFE", Line("Antibodies"));
            Cell infected = Cells[0];
            // A 30 s lifetime rules out a natural death, so the recorded cause can only come from
            // the wave.
            infected.Infect(30f, mutated: false, infectedByCarrier: false);

            Do("wait 0.3");
            Assert.Equal("Antibodies: ANTIBODIES", Line("Antibodies"));
            Assert.Equal(CellType.Dead, infected.Type);
            Assert.Equal(DeathCause.Antibodies, infected.LastDeathCause);
            // Every cell is either Healthy or killed by antibodies, and at least one Healthy cell
            // survives, so the wave spared healthy cells.
            Assert.All(Cells, c => Assert.True(c.Type == CellType.Healthy || c.LastDeathCause == DeathCause.Antibodies));
            Assert.Contains(Cells, c => c.Type == CellType.Healthy);

            // The wave is over within 3 s, and a new one has started within the 8 s after that.
            Do("wait 3");
            Assert.Equal("Antibodies: SAFE", Line("Antibodies"));
            Do("wait 8");
            Assert.Equal("Antibodies: ANTIBODIES", Line("Antibodies"));
        }

        [Fact]
        public void PressSteersTheCarrierTapExtendsALifeAndTheHintFollowsThePointer()
        {
            Config.cellCount = 2;
            StartFullRun();
            Carrier carrier = Game.Carrier;
            carrier.transform.position = new Vector3(-5f, 0f, 0f);
            var target = new Vector3(6f, 2f, 0f);
            // Holding a press for one second at (6, 2), with the carrier at (−5, 0), should turn
            // the carrier's velocity toward the pointer. A dot product above 0.95 allows about 18
            // degrees of error.
            Do(PointAt(target), "press", "wait 1");
            Vector2 heading = carrier.GetComponent<Rigidbody2D>().linearVelocity.normalized;
            Vector2 wanted = ((Vector2)(target - carrier.transform.position)).normalized;
            Assert.True(heading.x * wanted.x + heading.y * wanted.y > 0.95f);
            Do("release");

            // With no press, pointing 4 units straight above the carrier turns the direction
            // indicator to about 90 degrees.
            Do(PointAt(carrier.transform.position + new Vector3(0f, 4f, 0f)), "wait 0.04");
            Quaternion q = ((Transform)Get(carrier, "_directionIndicator")).rotation;
            // 2·atan2(z, w) recovers the angle of rotation about the z axis from the quaternion.
            Assert.InRange(2f * MathF.Atan2(q.z, q.w) * Mathf.Rad2Deg, 80f, 100f);

            Cell cell = Cells[0];
            carrier.gameObject.SetActive(false);
            cell.Infect(5f, mutated: false, infectedByCarrier: false);
            // The cell is held still so it stays under the pointer for the tap.
            cell.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
            Game.SetBiomass(35);
            float before = (float)Get(cell, "_stateTimer");
            Do(PointAt(cell.transform.position), "press", "release");
            // A tap costs 15 biomass (35 to 20) and adds 2 s to the infected cell's timer.
            Assert.Equal(20, Game.Biomass);
            Assert.Equal(before + 2f, (float)Get(cell, "_stateTimer"), 3);

            // A tap whose pointer drifts a few pixels is still a tap.
            Do(PointAt(cell.transform.position), "press", PointAt(cell.transform.position + new Vector3(0.03f, 0f, 0f)), "release");
            // The drift of 0.03 world units is about 3 pixels, since 1920 pixels span about 17.8
            // units. The second tap still counts and costs 15 (20 to 5).
            Assert.Equal(5, Game.Biomass);
        }
    }
}
