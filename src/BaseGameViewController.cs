/*
 * Base for a level's view. Tools report completion through ToolFinished, which plays a particle
 * and a sound and calls SetToolDone. SetToolDone locks the tool, sends it OnComplete after 0.2 s,
 * then counts finished entries in tools, which BaseGameUIController fills at Start. That count
 * advances the plates, enables the next tool when order is required, or calls the subclass's
 * OnAllToolsDone.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Bone2D;

public abstract class BaseGameViewController : BaseView
{

    [HideInInspector]
    private GameObject gameUIControllerObject;

    
    //按工具顺序
    [Header("是否按顺序使用工具")]
    public bool useToolInOrder = false;

    [Space]
    public Transform container;
	public Transform bg;
	[Space]
	public Armature mainArmature;

    /// <summary>
    /// Marks the tool done and advances the plates or the level.
    /// </summary>
    /// <param name="toolObject">The finished tool's object.</param>
    protected void SetToolDone(GameObject toolObject)
	{
		// The integer Range excludes its upper bound, so this is 0 or 1, about half the time.
		if(UnityEngine.Random.Range(0,2) == 0){
			GamePageManager.gamePageInstance.PlayRandomSoundImmediately();
		}
		
		//如果是碰撞体游戏对象(符合鼠标事件)
		CollisionTriggerTool _collisionTriggerTool = toolObject.GetComponent<CollisionTriggerTool>();
		if (_collisionTriggerTool)
		{
			//禁用拖拽
			_collisionTriggerTool.SetDragEnable(false);
		}

		//如果符合UGUI要求组件
		Image _image = toolObject.GetComponent<Image>();
		// Turning raycasts off keeps the tool from being touched during the 0.2 s delay. They come
		// back inside the callback.
		if (_image)
		{
			//射线投射禁用
			_image.raycastTarget = false;
		}

		//直接执行“GameObject.SendMessage("OnComplete")”怕快，延迟0.2秒
		StartCoroutine(DelayCallBack(0.2f,delegate{
            //为了响应“所有工具”，把接口绑定到对应游戏对象上
            toolObject.SendMessage("OnComplete");
            //如果符合UGUI要求组件
            if (_image)
            {
                //射线投射恢复
                _image.raycastTarget = true;
            }
            //新版关卡流程
            int completeCount = 0;
			foreach (UIToolCompleteCheck i in tools)
			{
				if (i.Complete)
				{
					completeCount ++;
				} 
			}
			// Advances a plate when the count is a multiple of three. For example, the 3rd and 6th
			// finished tools each bring the next plate.
			if (completeCount % 3== 0)
            {
				GamePageManager.gamePageInstance.baseGameUIController.ShowNextPlate();
            }
            // The level ends only once every entry in tools reports Complete.
            if (tools.Count == completeCount)
            {
                GamePageManager.gamePageInstance.baseGameViewController.OnAllToolsDone();
            }
            else if (useToolInOrder)
            {
                // Assumes tools are finished in list order, so the first unfinished tool sits at
                // index completeCount. For example, with 2 done, tools[2] is enabled.
                UIToolCompleteCheck tool = tools[completeCount];
                tool.SetTouchEnable(true);
            }

        }));
			
	}
	
	
	/// <summary>
	/// 关卡完成.
	/// </summary>
	protected abstract void OnAllToolsDone();
    /// <summary>
    /// Marks the level complete.
    /// </summary>
    protected virtual void OnGameDone()
    {
		GamePageManager.gamePageInstance.SetLevelComplete();
	}
	
    // 基本工具集
	[UnityEngine.Space]
	public List<UIToolCompleteCheck> tools = new List<UIToolCompleteCheck>();


    protected void ToolFinished(Transform particlePos, GamePageManager pageManager, CollisionTriggerTool tool = null)
	{
        // Moves the shared particle to the finish spot before playing it.
        pageManager.quanpingsmallParticle.transform.position = particlePos.position;
        pageManager.quanpingsmallParticle.Play();
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
		
		if (tool != null)
		{
			SetToolDone(tool.gameObject);
		}
	}

	/// <summary>
	/// Same steps for a ScribbleCleanTool. This overload has no default, so the tool argument must
	/// be given.
	/// </summary>
	protected void ToolFinished(Transform particlePos, GamePageManager pageManager, ScribbleCleanTool tool)
	{
        pageManager.quanpingsmallParticle.transform.position = particlePos.position;
        pageManager.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
		
		if (tool != null)
		{
			SetToolDone(tool.gameObject);
		}
	}
}
