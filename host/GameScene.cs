using System.Collections.Generic;
using Nositel.Audio;
using Nositel.Gameplay;
using Nositel.UI;
using Nositel.Upgrades;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Nositel.Host.Assets;

namespace Nositel.Host
{
    /// <summary>
    /// Scene 0, the game, built in code as Unity would load it from the scene file: every object,
    /// every serialized reference the scripts read, and the buttons' persistent listeners.
    /// </summary>
    public static class GameScene
    {
        public static void Build(Assets a, ICollection<Image> filledImages)
        {
            var camera = Object(null, "Main Camera").AddComponent<Camera>();

            var bounds = Set(Object(null, "World").AddComponent<WorldBounds>(), "_camera", camera);
            var infection = Object(null, "Infection").AddComponent<InfectionSystem>();
            Set(Set(infection, "_config", a.Config), "_runtime", a.Runtime);
            var vfx = Set(Object(null, "Vfx").AddComponent<GameplayVfx>(), "_entries", a.Vfx);
            var pool = Set(Object(null, "CellPool").AddComponent<CellPool>(), "_prefab", a.CellPrefab);
            var cellsRoot = Object(null, "Cells").transform;

            var spawner = Object(null, "Spawner").AddComponent<Spawner>();
            Set(spawner, "_bounds", bounds);
            Set(spawner, "_cellPrefab", a.CellPrefab);
            Set(spawner, "_carrierPrefab", a.CarrierPrefab);
            Set(spawner, "_cellsRoot", cellsRoot);
            Set(spawner, "_vfx", vfx);
            Set(spawner, "_cellPool", pool);

            var game = Object(null, "GameController").AddComponent<GameController>();
            Set(game, "_config", a.Config);
            Set(game, "_infection", infection);
            Set(game, "_spawner", spawner);
            Set(game, "_bounds", bounds);
            Set(game, "_vfx", vfx);
            Set(game, "_runtime", a.Runtime);

            var director = Object(null, "Director").AddComponent<PlayerDirectorInputSystem>();
            Set(director, "_game", game);
            Set(director, "_camera", camera);
            Set(director, "_point", InputActionReference.Create(a.Point));
            Set(director, "_press", InputActionReference.Create(a.Press));

            var audioObject = Object(null, "Audio");
            var audio = audioObject.AddComponent<GameAudioController>();
            Set(audio, "_game", game);
            Set(audio, "_musicSource", audioObject.AddComponent<AudioSource>());
            Set(audio, "_sfxSource", audioObject.AddComponent<AudioSource>());
            foreach (var (field, clip) in new[] { ("_menuLoop", "menu"), ("_gameLoop", "game"), ("_resultsLoop", "results"), ("_sfxInfect", "infect"), ("_sfxMutate", "mutate"), ("_sfxDeath", "death"), ("_sfxAntibodiesOn", "antibodies-on"), ("_sfxAntibodiesOff", "antibodies-off"), ("_sfxCollapse", "collapse"), ("_sfxUiClick", "click"), ("_sfxBiomassPickup", "biomass") })
                Set(audio, field, a.Clips[clip]);

            var menuMusicObject = Object(null, "MenuMusic");
            menuMusicObject.AddComponent<AudioSource>().clip = a.Clips["menu"];
            var menuMusic = menuMusicObject.AddComponent<MenuMusic>();

            // HUD
            var hud = Object(null, "HUD");
            var hudView = hud.AddComponent<GameHudView>();
            Set(hudView, "_game", game);
            Set(hudView, "_icons", a.Icons);
            StatItem points = null;
            foreach (string item in new[] { "Healthy", "Infected", "Mutated", "Dead", "Biomass" })
                Set(hudView, item == "Biomass" ? "_points" : "_" + item.ToLowerInvariant(), points = Stat(hud.transform, item));
            var animator = hud.AddComponent<HudAnimator>();
            Set(animator, "_game", game);
            Set(animator, "_config", a.Config);
            Set(animator, "_skin", a.Skin);
            Set(animator, "_biomassText", points.GetComponentInChildren<TMP_Text>(true));
            Set(animator, "_biomassRoot", (RectTransform)points.transform);
            Set(animator, "_antibodiesIcon", Object(hud.transform, "AntibodiesIcon").AddComponent<Image>());
            Set(animator, "_antibodiesLabel", Text(hud.transform, "Antibodies"));
            var pulse = Object(hud.transform, "AntibodiesPulse");
            Set(animator, "_antibodiesPulse", pulse.AddComponent<CanvasGroup>());
            Set(animator, "_centerNode", Object(pulse.transform, "CenterNode").transform);
            var deathFill = Object(hud.transform, "DeathFill").AddComponent<Image>();
            filledImages.Add(deathFill);
            Set(animator, "_deathFill", deathFill);
            Set(animator, "_deathText", Text(hud.transform, "DeathText"));

            // Main menu
            var menu = Object(null, "Menu");
            var intro = menu.AddComponent<StartIntroController>();
            Set(intro, "_gameController", game);
            Set(intro, "_menuMusic", menuMusic);
            var content = Object(menu.transform, "MainContent");
            Set(intro, "_mainContent", content.AddComponent<CanvasGroup>());
            var dim = Object(menu.transform, "Dim").AddComponent<Image>();
            dim.color = new Color(0f, 0f, 0f, 0f);
            Set(intro, "_dimOverlay", dim);
            var introGroup = Object(menu.transform, "Intro");
            Set(intro, "_introGroup", introGroup.AddComponent<CanvasGroup>());
            Set(intro, "_introText", Text(introGroup.transform, "IntroText"));
            Set(intro, "_press", InputActionReference.Create(a.SkipPress));
            var start = Button(content.transform, "Start");
            start.onClick.AddListener(intro.OnStartClicked);
            start.onClick.AddListener(audio.PlayUiClick);
            var quitButton = Button(content.transform, "Quit");
            var quit = quitButton.gameObject.AddComponent<QuitGame>();
            quitButton.onClick.AddListener(quit.Quit);
            quitButton.onClick.AddListener(audio.PlayUiClick);

            // Summary
            var summary = Object(null, "Summary");
            var summaryGroup = summary.AddComponent<CanvasGroup>();
            var shop = Set(summary.AddComponent<UpgradeShop>(), "_runtime", a.Runtime);
            var presenter = summary.AddComponent<ResultsUpgradesPresenter>();
            Set(presenter, "_game", game);
            Set(presenter, "_shop", shop);
            Set(presenter, "_biomassValue", Text(summary.transform, "Wallet"));
            Set(presenter, "_pool", a.Upgrades);
            var cards = new UpgradeCardView[3];
            for (int i = 0; i < cards.Length; i++)
            {
                string n = "Card" + (i + 1);
                var card = Object(summary.transform, n);
                cards[i] = card.AddComponent<UpgradeCardView>();
                Set(cards[i], "_icon", Object(card.transform, n + "Icon").AddComponent<Image>());
                foreach (string part in new[] { "Title", "Desc", "Price", "Tier" })
                    Set(cards[i], "_" + part.ToLowerInvariant(), Text(card.transform, n + part));
                Set(cards[i], "_buyButton", Button(card.transform, "Buy" + (i + 1)));
            }
            Set(presenter, "_cards", cards);

            var overView = summary.AddComponent<GameOverView>();
            Set(overView, "_cg", summaryGroup);
            Set(overView, "_icons", a.Icons);
            Set(overView, "_resultsUpgradesPresenter", presenter);
            foreach (var (field, item) in new[] { ("_biomass", "ResultBiomass"), ("_time", "ResultTime"), ("_deadOverTotal", "ResultDead"), ("_infections", "ResultInfections"), ("_mutations", "ResultMutations") })
                Set(overView, field, Stat(summary.transform, item));

            var ui = summary.AddComponent<GameUiController>();
            Set(ui, "_game", game);
            Set(ui, "_gameOverView", overView);
            Set(ui, "_btnRestart", Button(summary.transform, "Restart"));
        }

        internal static GameObject Object(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        internal static TextMeshProUGUI Text(Transform parent, string name) => Object(parent, name).AddComponent<TextMeshProUGUI>();

        internal static Button Button(Transform parent, string name) => Object(parent, name).AddComponent<Button>();

        /// <summary>An icon and a value text named after the item.</summary>
        private static StatItem Stat(Transform parent, string name)
        {
            var item = Object(parent, name + "Item").AddComponent<StatItem>();
            Set(item, "_icon", Object(item.transform, name + "Icon").AddComponent<Image>());
            Set(item, "_value", Text(item.transform, name));
            return item;
        }
    }
}
