/*
 * Runs the page flow for this level. Awake publishes the instance and fetches the GameUIController
 * and GameViewController from the base controllers. After loading is removed, the game starts at
 * once for Level1 and after ShowSceneLock for any other level. StartGame shows a block layer while
 * the view preloads, then shows the story and finally the UI.
 */
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace Level4
{
    public class LevelPageManager : GamePageManager
    {
        /// <summary>
        /// Set in Awake; the story classes reach uiController through it.
        /// </summary>
        public static LevelPageManager Instance;
        [Space] public GameUIController uiController;
        public GameViewController gameViewController;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
            uiController = baseGameUIController.GetComponent<GameUIController>();
            gameViewController = baseGameViewController.GetComponent<GameViewController>();
        }

        protected override void Init()
        {
        }

        protected override int GetLevelIndex()
        {
            // Reads the level number from this class's namespace, parsing only its last character,
            // so Level4 gives 4.
            var currentLevelName = MethodInfo.GetCurrentMethod().DeclaringType.Namespace;
            Debug.Log("currentLevelName: " + currentLevelName);
            return int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));
        }

        protected override void OnLoadingRemoved()
        {
            base.OnLoadingRemoved();
            var levelName = "Level" + currentLevelIndex;
            if (levelName == "Level1")
                StartGame();
            else
                ShowSceneLock(levelName, () => { StartGame(); });
        }

        public void StartGame()
        {
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);
            // Subscribed before StartPreLoad is called; each call to StartGame adds another
            // handler.
            gameViewController.OnPreloaded += () =>
            {
                BlockLayer.Remove();
                gameViewController.ShowStory(() => { uiController.StartCoroutine(uiController.ShowUI(.5f)); });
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
