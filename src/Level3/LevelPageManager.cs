/*
 * Level 3's page manager. Awake publishes the static Instance and fetches the typed UI and game
 * view controllers. The level index comes from the last character of the namespace. When loading
 * ends, Level1 starts directly and other levels go through ShowSceneLock first. StartGame blocks
 * input, activates the game view, waits for its preload, then runs the story and finally shows the
 * UI.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Level3
{
    public class LevelPageManager : GamePageManager
    {
        public static LevelPageManager Instance;
        
        [Space]
        public GameUIController uiController;
        public GameViewController gameViewController;
        
        protected override void Awake()
        {
            base.Awake();
            // Instance is set only here, so any script reading it before this Awake runs gets
            // null.
            Instance = this;
            uiController = baseGameUIController.GetComponent<GameUIController>();
            gameViewController = baseGameViewController.GetComponent<GameViewController>();
        }

        protected override void Init()
        {
            
        }

        protected override int GetLevelIndex()
        {
            // The namespace "Level3" gives "3", so the index is 3; only a single trailing digit is
            // read.
            var currentLevelName = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            Debug.Log("currentLevelName: " + currentLevelName);
            return int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));
        }

        protected override void OnLoadingRemoved()
        {
            base.OnLoadingRemoved();
            var levelName = "Level" + currentLevelIndex;
            if (levelName == "Level1")
            {
                StartGame();
            }
            else
            {
                ShowSceneLock(levelName, new Action(() =>
                {
                    StartGame();
                }));
            }
            
        }
        
        public void StartGame()
        {
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);
            // Subscribed before StartPreLoad is called, so a preload that finishes right away
            // still reaches this handler.
            gameViewController.OnPreloaded += () =>
            {
                BlockLayer.Remove();
                gameViewController.ShowStory(() =>
                {
                    uiController.StartCoroutine(uiController.ShowUI());
                });
            };
            gameViewController.StartPreLoad();
        }

        protected override void OnUnlockContents()
        {
            uiController.UnlockToolsAndDecoras();
        }

        protected override void OnUnlockLevels()
        {
            uiController.UnlockLevels();
        }
        
    }
}
