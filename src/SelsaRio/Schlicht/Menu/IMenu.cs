/*
 * Menu contract for moving the selection, confirming, going back, pausing, and querying the paused
 * and active states.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
    public interface IMenu
    {
        void MoveSelection(Vector2 direction);
        void Confirm();
        void Back();
        void Pause();
        bool IsPaused();
        bool IsActive();
    }
}
