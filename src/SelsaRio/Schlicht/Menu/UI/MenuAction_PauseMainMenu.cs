/*
 * Quits a paused level to the start menu. When a stats manager exists, it ends the current run as
 * a player quit, tracks the level finish and saves the runs for the current game mode. It then
 * clears the achievements pause flag, loads the start menu and returns device mapping to
 * automatic.
 */
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Settings;
using System;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu.UI {
    public class MenuAction_PauseMainMenu : MenuAction {

        public MenuAction_PauseMainMenu() : base() {
        }

        public override void Action() {
            var bootstrap = Bootstraper.Instance;
            // World number and level name are read from WorldOrder before the start menu load is
            // requested.
            int levelNumber = bootstrap.WorldOrder.GetCurrentWorldNumber();
            string levelName = bootstrap.WorldOrder.GetCurrentLevelName();

            if (bootstrap.StatsManager) {
                var playerMode = Bootstraper.Instance.GameplayMode.PlayerMode;
                // Stream times come from the main menu's current level control; the run is
                // recorded with colour OTHER, as not reset and as quit.
                bootstrap.StatsManager.EndLevelRun(levelName, _mainMenu.CurrentLevelControl.whiteStreamTime, _mainMenu.CurrentLevelControl.blackStreamTime, playerMode, Mechanics.SchlichtColor.OTHER, wasPlayerReset: false, wasPlayerQuit: true);
                bootstrap.StatsManager.TrackLevelFinish(levelNumber, levelName, true);
                bootstrap.StatsManager.SaveLevelRuns(bootstrap.GameplayMode.GameMode);
            }
            if (Bootstraper.Instance.AchievementsManager) {
                if (Bootstraper.Instance.AchievementsManager.isPaused) {
                    Bootstraper.Instance.AchievementsManager.isPaused = false;
                }
            }
            bootstrap.WorldOrder.LoadStartMenu();
            bootstrap.InControlAdaptor.AutoSetDeviceMapping();
        }

    }
}
