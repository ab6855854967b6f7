/*
 * Scene entry point for the level. It exposes a static Instance that the view and story code
 * reach, and wires the UI and view controllers from the base class's references. After loading, it
 * shows a scene lock for every level except Level1, then preloads the view, plays its intro story
 * and shows the UI.
 */
using System.Reflection;
using UnityEngine;

namespace Level2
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
            Instance = this;
            uiController = baseGameUIController.GetComponent<GameUIController>();
            gameViewController = baseGameViewController.GetComponent<GameViewController>();
        }

        protected override void Init()
        {
        }


        protected override int GetLevelIndex()
        {
            var currentLevelName = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            Debug.Log("currentLevelName: " + currentLevelName);
            // The last character of the namespace is parsed, so "Level2" yields 2.
            return int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));
        }

        protected override void OnLoadingRemoved()
        {
            base.OnLoadingRemoved();
            var levelName = "Level" + currentLevelIndex;
            // Only Level1 starts at once. Any other level passes StartGame as the callback of its
            // scene lock.
            if (levelName == "Level1")
            {
                StartGame();
            }
            else
            {
                ShowSceneLock(levelName, () => { StartGame(); });
            }
        }


        public void StartGame()
        {
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);
            // The block layer stays up until preloading completes. The intro story runs only then,
            // and the UI appears after the story and its zoom-out end.
            gameViewController.OnPreloaded += () =>
            {
                BlockLayer.Remove();
                gameViewController.ShowStory(() =>
                {
                    uiController.StartCoroutine(uiController.ShowUI(0.5f));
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
