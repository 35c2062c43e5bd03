/*
 * Connects the end of a run to the results screen and the restart button. On GameEnded it reads
 * the final biomass, time, counts, infections and mutations from the game controller and passes
 * them to the game-over view. Restart reloads the active scene by its build index, which rebuilds
 * the scene's objects and so starts a fresh run.
 */
using Nositel.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace Nositel.UI
{
    public sealed class GameUiController : MonoBehaviour
    {
        [SerializeField] private GameController _game;
        [SerializeField] private GameOverView _gameOverView;
        [SerializeField] private Button _btnRestart;

        private void Awake()
        {
            if (_btnRestart != null)
                _btnRestart.onClick.AddListener(OnRestartClicked);

            if (_gameOverView != null)
                _gameOverView.Hide();
        }

        private void OnEnable()
        {
            if (_game == null) return;
            // The handler is attached only while this component is enabled, so a game end that
            // happens while it is disabled shows no results.
            _game.GameEnded += OnGameEnded;
        }

        private void OnDisable()
        {
            if (_game == null) return;
            _game.GameEnded -= OnGameEnded;
        }

        private void OnGameEnded()
        {
            if (_gameOverView == null || _game == null) return;

            _gameOverView.Show(
                biomass: _game.Biomass,
                gameTimeSeconds: _game.GameTime,
                total: _game.TotalCount,
                dead: _game.DeadCount,
                infections: _game.Infections,
                mutations: _game.Mutations
            );
        }
        
        private void OnRestartClicked()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex
            );
        }
    }
}
