using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Nositel.Host
{
    /// <summary>
    /// The player's part: keeps the assets, builds the scenes, runs frames and takes typed commands.
    /// </summary>
    public sealed class Session
    {
        public const int MapColumns = 64, MapRows = 18;

        private readonly TextWriter _out;
        private readonly HashSet<Image> _filledImages = new HashSet<Image>();

        public Assets Assets { get; }
        public SamplesScene Samples { get; } = new SamplesScene();

        public Session(TextWriter output)
        {
            _out = output;
            EngineHost.Reset();
            Assets = new Assets();
            EngineHost.RegisterScene(0, () =>
            {
                _filledImages.Clear();
                GameScene.Build(Assets, _filledImages);
            });
            EngineHost.RegisterScene(1, Samples.Build);
            EngineHost.LoadScene(0);
        }

        public bool Quit => EngineHost.QuitRequested;

        /// <summary>Runs one command line; returns false for an unknown command.</summary>
        public bool Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "wait":
                    Wait(float.Parse(arg, CultureInfo.InvariantCulture));
                    return true;
                case "click":
                    Click(arg);
                    return true;
                case "point":
                    Assets.Point.SetValue(new Vector2(float.Parse(arg, CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
                    return true;
                case "press":
                    Assets.Press.Press();
                    Assets.SkipPress.Press();
                    return true;
                case "release":
                    Assets.Press.Release();
                    Assets.SkipPress.Release();
                    return true;
                case "screen":
                    _out.Write(Screen());
                    return true;
                case "load":
                    EngineHost.LoadScene(int.Parse(arg));
                    return true;
                case "select":
                    Samples.Select(arg, int.Parse(words[2]), _out);
                    return true;
                case "type":
                    Samples.Type(arg, line.Substring(line.IndexOf(arg, StringComparison.Ordinal) + arg.Length).Trim(), _out);
                    return true;
            }
            _out.WriteLine($"Unknown command: {words[0]}");
            return false;
        }

        public void Wait(float seconds)
        {
            int frames = (int)Math.Round(seconds / EngineHost.FrameSeconds);
            for (int i = 0; i < frames && !Quit; i++) EngineHost.Frame();
        }

        /// <summary>Clicks the named button only where it is active, interactable and no canvas group above blocks it.</summary>
        public void Click(string name)
        {
            Button button = All<Button>().FirstOrDefault(b => b.name == name);
            if (button == null || !Clickable(button))
            {
                _out.WriteLine($"{name} can't be clicked now.");
                return;
            }
            button.onClick.Invoke();
        }

        private static T[] All<T>() where T : Component => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        private static bool Clickable(Button b) => b.interactable && !Above<CanvasGroup>(b.transform).Any(g => !g.interactable || !g.blocksRaycasts);

        private static IEnumerable<T> Above<T>(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.TryGetComponent(out T c)) yield return c;
        }

        private static bool Visible(Component c) => !Above<CanvasGroup>(c.transform).Any(g => g.alpha <= 0f);

        /// <summary>Texts, fills, buttons, the map, the music, and the sounds and effects since the last call.</summary>
        public string Screen()
        {
            var s = new StringBuilder();
            foreach (TMP_Text text in All<TMP_Text>().Where(Visible))
            {
                float scale = 1f;
                for (Transform t = text.transform; t != null; t = t.parent) scale *= t.localScale.x;
                s.AppendLine($"{text.name}: {text.text.Replace("\n", " / ")}" + (Math.Abs(scale - 1f) > 0.005f ? $"  (x{scale:0.00})" : ""));
            }
            foreach (Image image in All<Image>().Where(Visible))
            {
                if (_filledImages.Contains(image)) s.AppendLine($"{image.name}: fill {image.fillAmount:0.00}");
                else if (image.color.a > 0f && image.color.a < 1f) s.AppendLine($"{image.name}: alpha {image.color.a:0.00}");
            }
            var buttons = All<Button>().Where(Clickable);
            s.AppendLine("Buttons: " + string.Join(" ", buttons.Select(b => b.name)));
            Map(s);
            var music = All<AudioSource>().Where(a => a.isPlaying);
            s.AppendLine("Music: " + string.Join(", ", music.Select(a => $"{a.clip.name} {a.volume:0.00}")));
            s.AppendLine("Sounds: " + Counts(EngineHost.Sounds));
            s.AppendLine("Effects: " + Counts(EngineHost.Effects));
            return s.ToString();
        }

        private static string Counts(List<string> played)
        {
            string counted = string.Join(", ", played.GroupBy(p => p.Replace("(Clone)", "")).Select(g => $"{g.Key} x{g.Count()}"));
            played.Clear();
            return counted;
        }

        /// <summary>Each visible sprite as the first letter of its sprite's name, higher sorting orders on top.</summary>
        private static void Map(StringBuilder s)
        {
            Camera camera = Camera.main;
            if (camera == null) return;
            var rows = Enumerable.Range(0, MapRows).Select(_ => Enumerable.Repeat('.', MapColumns).ToArray()).ToArray();
            var sprites = All<SpriteRenderer>()
                .Where(r => r.sprite != null && r.color.a > 0f).OrderBy(r => r.sortingOrder);
            float halfHeight = camera.orthographicSize, halfWidth = halfHeight * camera.aspect;
            foreach (SpriteRenderer r in sprites)
            {
                Vector3 p = r.transform.position - camera.transform.position;
                int col = (int)Math.Floor((p.x + halfWidth) / (2f * halfWidth) * MapColumns);
                int row = (int)Math.Floor((halfHeight - p.y) / (2f * halfHeight) * MapRows);
                if (col >= 0 && col < MapColumns && row >= 0 && row < MapRows) rows[row][col] = r.sprite.name[0];
            }
            int colPx = camera.pixelWidth / MapColumns, rowPx = camera.pixelHeight / MapRows;
            s.AppendLine($"Map: one character is {colPx}x{rowPx} px; column c, row r is at point {colPx}*c+{colPx / 2} {camera.pixelHeight - rowPx / 2}-{rowPx}*r");
            foreach (char[] row in rows) s.AppendLine(new string(row));
        }
    }
}
