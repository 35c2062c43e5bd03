using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Nositel.Gameplay;
using Nositel.Host;
using UnityEngine;
using Xunit;

namespace Nositel.Tests
{
    /// <summary>A session of the start program: the scene host/ builds, driven by typed commands.</summary>
    public abstract class SceneTest
    {
        protected readonly StringWriter Out = new StringWriter();
        protected readonly Session S;

        protected SceneTest()
        {
            UnityEngine.Random.InitState(7);
            S = new Session(Out);
        }

        protected GameConfig Config => S.Assets.Config;
        protected RuntimeConfig Runtime => S.Assets.Runtime;
        protected static GameController Game => Find<GameController>();

        protected static T Find<T>(string name = null) where T : Component =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).First(c => name == null || c.name == name);

        protected static Cell[] Cells => UnityEngine.Object.FindObjectsByType<Cell>(FindObjectsSortMode.None);

        protected static object Get(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        protected static string Values(RuntimeConfig r) => string.Join(" ", typeof(RuntimeConfig).GetFields().Select(f => f.GetValue(r)));

        protected void Do(params string[] lines)
        {
            foreach (string line in lines) Assert.True(S.Run(line), line);
        }

        /// <summary>The screen's line for a text or image.</summary>
        protected string Line(string name) => S.Screen().Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(name + ": "));

        /// <summary>Start, then a press during the intro's hold skips it.</summary>
        protected void StartRun()
        {
            Do("click Start", "wait 0.5", "press", "release", "wait 0.6");
            Assert.True(Game.IsRunning);
        }

        /// <summary>Starts a run and waits until its cells are all spawned, the carrier kept out if asked.</summary>
        protected void StartFullRun(bool carrier = true)
        {
            StartRun();
            Game.Carrier.gameObject.SetActive(carrier);
            Do("wait 3.1");
        }

        /// <summary>A full run of two cells, the carrier kept out, grown to sizes a and b after a second.</summary>
        protected (Cell a, Cell b) TwoCellRun(float sizeA, float sizeB)
        {
            Config.cellCount = 2;
            StartFullRun(carrier: false);
            Do("wait 1");
            Cell a = Cells[0], b = Cells[1];
            Grow(a, sizeA);
            Grow(b, sizeB);
            return (a, b);
        }

        /// <summary>Sets a cell's size, 0 to 1 between the config's smallest and largest.</summary>
        protected void Grow(Cell cell, float size) => cell.SetSize(size, Config.minCellSize, Config.maxCellSize);

        /// <summary>Kills every living cell, so the next frame's win check ends the run.</summary>
        protected void EndRun()
        {
            Game.Carrier.gameObject.SetActive(false);
            foreach (Cell cell in Cells) cell.Kill();
            Do("wait 0.02");
            Assert.False(Game.IsRunning);
        }

        /// <summary>Takes a away for a frame, then puts it on b for one, so their triggers enter.</summary>
        protected static void Touch(Component a, Component b)
        {
            a.transform.position = new Vector3(-9f, 5f, 0f);
            EngineHost.Frame();
            a.transform.position = b.transform.position;
            EngineHost.Frame();
        }

        /// <summary>Screen pixels of a world point, through the main camera of the scene (1920x1080, size 5).</summary>
        protected static string PointAt(Vector3 world)
        {
            float x = (world.x / (2f * 5f * 1920f / 1080f) + 0.5f) * 1920f, y = (world.y / 10f + 0.5f) * 1080f;
            return FormattableString.Invariant($"point {x} {y}");
        }
    }
}
