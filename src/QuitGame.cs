/*
 * Wraps Application.Quit in a public method a UI event can call.
 */
using UnityEngine;

public sealed class QuitGame : MonoBehaviour
{
    public void Quit() => Application.Quit();
}
