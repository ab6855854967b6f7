/*
 * Manages a level scene through a static instance set in Awake, which also caches typed UI and
 * view controllers. After loading, level 1 starts at once and other levels first pass a scene-lock
 * prompt. Starting shows a block layer and preloads the view. When preloading completes, the block
 * layer is removed, the story plays, and then the toolbar is shown.
 */
using System.Reflection;
using UnityEngine;

namespace Level5
{
    public class LevelPageManager : GamePageManager
    {
        /// <summary>
        /// Assigned in Awake, so it is reliable only after this object has woken.
        /// </summary>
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
            string namespaceName = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            Debug.Log("currentLevelName: " + namespaceName);
            // Only the final character of the namespace is parsed: Level5 gives 5, so level
            // numbers must be single digits.
            return int.Parse(namespaceName.Substring(namespaceName.Length - 1, 1));
        }
        protected override void OnLoadingRemoved()
        {
            base.OnLoadingRemoved();
            string name = "Level" + currentLevelIndex;
            if (name == "Level1")
            {
                StartGame();
            }
            else
            {
                ShowSceneLock(name, () =>
                {
                    StartGame();
                });
            }
        }
        public void StartGame()
        {
            //loading block
            BlockLayer.Show("BlockLayer2");
            gameViewController.gameObject.SetActive(true);
            // The handler is attached before StartPreLoad runs, so it is in place for the preload
            // completion.
            gameViewController.OnPreloaded += () =>
            {
                BlockLayer.Remove(0f);
                gameViewController.ShowStory(() =>
                {
                    uiController.StartCoroutine(uiController.ShowUI(0.5f));//弹出工具栏
                });
            };
            gameViewController.StartPreLoad();
        }

        protected override void OnUnlockContents()
        {
            uiController.UnlockToolsAndDecoras();
        }
        protected override void OnUnlockLevels()
        //场景的解锁相关处理
        {
            uiController.UnlockLevels();
        }
    }
}
