/*
 * Manages the Level 1 page: it publishes itself as Instance, derives its level number from its
 * namespace, and starts the game once loading is removed. Any level other than 1 first passes
 * through a scene lock before starting. StartGame shows a block layer while the game view
 * preloads, then shows the story and after it the UI.
 */
using UnityEngine;


namespace Level1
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
            // Set after base.Awake so the story classes can reach uiController through Instance.
            Instance = this;

            uiController = baseGameUIController.GetComponent<GameUIController>();
            gameViewController = baseGameViewController.GetComponent<GameViewController>();
        }

        protected override void Init()
        {

        }


        protected override int GetLevelIndex()
        {
            // The namespace of this class, Level1, ends in 1, so the index is 1; only the last
            // character is read.
            string currentLevelName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            Debug.Log("currentLevelName: " + currentLevelName);
            return int.Parse(currentLevelName.Substring(currentLevelName.Length - 1, 1));
        }

        protected override void OnLoadingRemoved()
        {
            base.OnLoadingRemoved();
            string currentSceneName = "Level" + currentLevelIndex;

            if (currentSceneName == "Level1")
            {

                StartGame();

            }
            else
            {
                ShowSceneLock(currentSceneName, () =>
                {
                    StartGame();
                });
            }
        }

        public void StartGame()
        {
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);
            // The handler is added before StartPreLoad so it is in place when preloading ends;
            // each StartGame call adds another handler.
            gameViewController.OnPreloaded += () =>
            {

                BlockLayer.Remove();
                gameViewController.ShowStory(() =>
                {
                    // The UI coroutine runs on uiController, with a 0.5 delay argument.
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
