/*
 * Runs the per-contact logic for drag-and-drop tools that act on a target collider, keeping the
 * scene-wide instance alive across scene loads. A caller appears to invoke one Handle method
 * repeatedly while the tool touches its current collider. Each call advances that target's
 * progress, which is kept in a HandleTarget component, a Slot alpha or a display index, and
 * broadcasts it to a progress indicator through Messenger. When progress completes, the method
 * removes the collider, plays the shared particle and a sound, and sends the drag back. The done
 * callback runs only once the drag's return tween ends.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Bone2D;

public class CommonToolLogicManager : MonoBehaviour {
	private static CommonToolLogicManager m_instance;

	/// <summary>
	/// Creates a GameObject when no instance exists; AddComponent runs Awake right away on the new
	/// active object, so m_instance is set before the component is returned.
	/// </summary>
	public static CommonToolLogicManager Instance {
		get {
			if( m_instance == null ) {
				var ins = new GameObject();
				return ins.AddComponent<CommonToolLogicManager>();
			} else {
				return m_instance;
			}
		}
	}

	//打底
	void Awake() {
		// A second copy, for example one placed in a later scene, destroys itself so only the
		// first instance stays registered.
		if( m_instance != null ) {
			Destroy(this.gameObject);
			return;
		}
		this.name = "[" + "CommonToolLogicManager" + "]";

		m_instance = this;

		DontDestroyOnLoad(this.gameObject);
	}


	/// <summary>
	/// Each call hooks the target a little more: 0.04 is added to that target's
	/// HandleTarget.userFloat, so progress builds up across calls and is kept per target object.
	/// </summary>
	public void HandleHookTool(CollisionTriggerTool tool, GamePageManager pageManager, Action doneCallback ) {
		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;

		//箭头消失
		targetTransform.Find("Arrow").gameObject.SetActive( false );

		//HandleTarget用来隔间时间，一秒钟完成一次工具动作
		HandleTarget handle = targetTransform.GetComponent<HandleTarget>();
		// The HandleTarget component is added on first contact and then reused, which is what
		// keeps progress between calls.
		if( handle == null ) {
			handle = targetTransform.gameObject.AddComponent<HandleTarget>();
		}

		Vector3 currentTargetPos = targetTransform.position;

		// userBool stays true while the 0.2 second shake runs, so calls during that time add
		// progress without restarting the shake or replaying the sound.
		if( !handle.userBool ) {
			handle.userBool = true;
			//震动图片，让它有种被挂着摇晃的感觉，播放挂着音效
			targetTransform.parent.GetChild( 0 ).DOShakePosition( 0.2f , new Vector3( 0.2f , 0.1f , 0f ) , 30 , 90 ).OnComplete( () => {
				handle.userBool = false;
			} );
			AudioManager.Instance.PlaySoundEffect( "clip" );
		}

		//根据灵活度变量变化
		handle.userFloat += 0.04f;

		// Progress first exceeds 0.98 on the 25th call, because 24 × 0.04 = 0.96 and 25 × 0.04 =
		// 1.0.
		float progress = handle.userFloat;


		//当灵活度到相应的值时，重置灵活度，设置目标转轴来直接运行，并让目标转轴骨骼显示取消（因为这里按需求不需要让被选中的骨骼消失）
		if( progress > 0.98f ) {
			//复制动画显示内容到目标骨骼目标位置播放上下旋转动画，渐隐，完毕则销毁
			Transform willTargetDisplay = targetTransform.parent.Find( targetTransform.parent.name );
			// A copy of the parent's same-named child is made under the same parent at the same
			// scale and position, so the animation plays on the copy and leaves the original
			// alone.
			Transform newTargetDisplay = GameObject.Instantiate( willTargetDisplay );
			newTargetDisplay.SetParent( targetTransform.parent );
			newTargetDisplay.transform.localScale = willTargetDisplay.localScale;
			newTargetDisplay.position = willTargetDisplay.position;

			// The copy spins a full turn and drops in a 0.5 second jump. Its fade starts at 0.4 s
			// and lasts 0.1 s, so the copy is destroyed as both motions end.
			newTargetDisplay.DOLocalRotate( new Vector3( 0 , 0 , 360 ) , 0.5f ).SetRelative();
			newTargetDisplay.DOJump( newTargetDisplay.position + new Vector3( 0 , -0.5f , 0 ) , 1f , 1 , 0.5f ).SetRelative();
			newTargetDisplay.GetComponent<SpriteRenderer>().DOFade( 0f , 0.1f ).SetDelay( 0.4f ).OnComplete( () => {
				GameObject.Destroy(newTargetDisplay.gameObject);
			} );

			//取消旧的骨骼动画的上色
			targetTransform.GetComponentInParent<Slot>().displayIndex = -1;

			// Runs after the collider removal finishes: the drag returns, doneCallback waits for
			// the drag's tween-over event, and the particle plays at the position the target had
			// when this call started.
			Action actionDone = () => {
				tool.drager.BackPosition();
				tool.drager.OnTweenOverAction += ( UGUIDrag obj ) => {
					//done
					doneCallback( );
				};
				//示范动画完成，调通关特效
				pageManager.quanpingsmallParticle.transform.position = currentTargetPos;
				pageManager.quanpingsmallParticle.Play();
				AudioManager.Instance.PlaySoundEffect( "UI/shiny" );
			};

			//目标骨骼消失动画
			tool.RemoveCurrentCollider( () => {
				actionDone.Invoke();
			} );
		}

		// The indicator key joins the tool name and the target name, so each target on the same
		// tool gets its own indicator.
		Messenger.DispatchEvent( "event_show_progress_indicator" , tool.name + targetTransform.name );
		Messenger.DispatchEvent( "event_set_progress_indicator_progress" , tool.name + targetTransform.name , progress );
	}

	/// <summary>
	/// Each call adds 0.01 to the target's userFloat, and the rounded value picks the slot's
	/// display index. The task completes once the value reaches TimesNum (2), after about 200
	/// calls.
	/// </summary>
	public void HandleCombHair(CollisionTriggerTool tool, GamePageManager pageManager, Action doneCallback ) {
		int TimesNum = 2;
		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;

		//箭头消失
		targetTransform.Find("Arrow").gameObject.SetActive( false );

		//HandleTarget用来隔间时间，一秒钟完成一次工具动作
		HandleTarget handle = targetTransform.GetComponent<HandleTarget>();
		if( handle == null ) {
			handle = targetTransform.gameObject.AddComponent<HandleTarget>();
		}

		//根据collider的父物体拿到slot,动画中slot初始索引为0，添加梳子上色动画，通过改变父物体的颜色，来让被选择显示的那块出现别的颜色
		Slot slot = tool.currentCollider.transform.parent.GetComponent<Slot>();

		//根据灵活度变量加1，将灵活度变量跟SlotDisplay的Index项连接在一起，当灵活度达到相应的值时，将Index设到最大并停止和重置灵活度

		handle.userFloat += 0.01f;

		// Rounding switches the index at the halfway points: 0.49 gives index 0, 0.5 gives 1 and
		// 1.5 gives 2.
		slot.displayIndex = Mathf.RoundToInt(handle.userFloat);

		// Dividing by TimesNum maps userFloat 0 to 2 onto progress 0 to 1; for example, 1.0 gives
		// 0.5.
		float progress = handle.userFloat / TimesNum;

		Messenger.DispatchEvent( "event_show_progress_indicator" , tool.name );
		Messenger.DispatchEvent( "event_set_progress_indicator_progress" , tool.name , progress );

		if( handle.userFloat >= TimesNum ) {
			// The slot fades to fully clear over 0.5 s while the collider is being removed.
			DOTween.To( ()=> slot.color , ( Color color)=>slot.color = color , Color.clear , 0.5f );

			Action actionDone = () => {
				tool.drager.BackPosition();
				tool.drager.OnTweenOverAction += ( UGUIDrag obj ) => {
					tool.StopSounds();
					doneCallback(  );
				};
			};

			tool.RemoveCurrentCollider( () => {
				actionDone.Invoke();
			} );
			// The particle and sound start at once rather than waiting for the removal callback,
			// and the target's position is read again at this point.
			pageManager.quanpingsmallParticle.transform.position = targetTransform.position;
			pageManager.quanpingsmallParticle.Play();
			AudioManager.Instance.PlaySoundEffect( "UI/shiny" );
		}
	}

	/// <summary>
	/// Each call lowers the slot alpha by delta. The task completes once alpha reaches 0.3, which
	/// takes 140 calls from a starting alpha of 1 with the default 0.005.
	/// </summary>
	public void HandleErase( CollisionTriggerTool tool, GamePageManager pageManager, Action doneCallback ,float delta = 0.005f,bool destroyCollider = true) {
		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;

		//箭头消失
		targetTransform.Find("Arrow").gameObject.SetActive( false );

		//根据collider的父物体拿到slot,动画中slot初始索引为0，添加梳子上色动画，通过改变父物体的颜色，来让被选择显示的那块出现别的颜色
		Slot slot = tool.currentCollider.transform.parent.GetComponent<Slot>();
		Color c = slot.color;
		c.a -= delta;
		// Maps alpha 1 to progress 0 and alpha 0.3 to progress 1; for example, alpha 0.65 gives 1
		// − 0.35 / 0.7 = 0.5.
		float progress = 1 - ( c.a - 0.3f ) / 0.7f;

		Messenger.DispatchEvent( "event_show_progress_indicator" , tool.name + targetTransform.name );
		Messenger.DispatchEvent( "event_set_progress_indicator_progress" , tool.name + targetTransform.name , progress );

		// On completion, the slot fades to clear through the tween. The lowered alpha is written
		// back only in the else branch, while progress is still running.
		if( c.a <= 0.3f ) { //完成橡皮擦逻辑后的动作
			c.a = 0f;
			DOTween.To( ()=> slot.color , ( Color color ) => slot.color = color , Color.clear , 0.5f );

			Action actionDone = () => {
				tool.drager.BackPosition();
				tool.drager.OnTweenOverAction += ( UGUIDrag obj ) => {
					tool.StopSounds();
					doneCallback();
				};
			};

			//橡皮擦擦没

			tool.RemoveCurrentCollider( () => {
				actionDone.Invoke();
			} , destroyCollider);

			pageManager.quanpingsmallParticle.transform.position = targetTransform.position;
			pageManager.quanpingsmallParticle.Play();
			AudioManager.Instance.PlaySoundEffect( "UI/shiny" );
		} else {
			//设置还没透明的结果
			slot.color = c;
		}
	}
	/// <summary>
	/// The reverse of the erase path: each call raises the slot alpha by delta, and the task
	/// completes at alpha 1. This method does not hide the target's arrow.
	/// </summary>
	public void HandleDisplaySlot( CollisionTriggerTool tool, GamePageManager pageManager, Action doneCallback ,float delta = 0.005f,bool destroyCollider = true) {
		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;

		//根据collider的父物体拿到slot,动画中slot初始索引为0，添加梳子上色动画，通过改变父物体的颜色，来让被选择显示的那块出现别的颜色
		Slot slot = tool.currentCollider.transform.parent.GetComponent<Slot>();
		Color c = slot.color;
		c.a += delta;
		// The alpha itself is reported as progress, so a slot that starts at alpha 0 reaches 1
		// after 200 calls with the default delta.
		float progress = c.a;

		Messenger.DispatchEvent( "event_show_progress_indicator" , tool.name + targetTransform.name );
		Messenger.DispatchEvent( "event_set_progress_indicator_progress" , tool.name + targetTransform.name , progress );

		if( c.a >= 1f ) { //完成显示逻辑后的动作
			c.a = 1f;

			Action actionDone = () => {
				tool.drager.BackPosition();
				tool.drager.OnTweenOverAction += ( UGUIDrag obj ) => {
					tool.StopSounds();
					doneCallback();
				};
			};
			tool.RemoveCurrentCollider( () => {
				actionDone.Invoke();
			} , destroyCollider);
			pageManager.quanpingsmallParticle.transform.position = targetTransform.position;
			pageManager.quanpingsmallParticle.Play();
			AudioManager.Instance.PlaySoundEffect( "UI/shiny" );
		}
		// The color is written on every call, and on the finishing call the alpha has already been
		// clamped to exactly 1.
		slot.color = c;
	}
	/// <summary>
	/// Disables dragging, then moves the tool by the offset between its drag trigger point and the
	/// target collider, so the trigger point lands on the target in 0.2 s.
	/// </summary>
	public void HandleMoveToTarget( CollisionTriggerTool tool , GamePageManager pageManager ,Action arrivedCallback) {
		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;
		//箭头消失
		targetTransform.Find("Arrow").gameObject.SetActive( false );
		tool.SetDragEnable( false );

		Vector3 currentTargetPos = targetTransform.position;

		Armature toolArmature = tool.GetComponentInChildren<Armature>();
		Armature targetArmature = targetTransform.GetComponentInChildren<Armature>();
		// The offset is measured in world space and applied with SetRelative, so the move works
		// from wherever the tool is at the moment.
		Vector3 moveOffset = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;

		// A block layer covers input during the move and is removed when the move completes,
		// before arrivedCallback runs.
		BlockLayer.Show( "BlockLayer2" );

		//移动到目标位置
		tool.transform.DOMove( moveOffset , 0.2f ).SetRelative().OnComplete( () => {
			BlockLayer.Remove( 0 );
			arrivedCallback ();
		} );
	}

	/// <summary>
	/// Moves the tool onto the target, plays playAnim, and only after it finishes switches to
	/// standbyAnim and starts the finish effects and return.
	/// </summary>
	public void HandleMoveToTargetAndPlayAnimation( CollisionTriggerTool tool, GamePageManager pageManager, Action doneCallback ,string playAnim,string standbyAnim) {
		Armature toolArmature = tool.GetComponentInChildren<Armature>();

		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;
		// The target position is taken before the move starts, so the particle appears where the
		// target was at the moment of the call.
		Vector3 currentTargetPos = targetTransform.position;

		HandleMoveToTarget( tool, pageManager, () =>{
			toolArmature.PlayAnimation( playAnim , () => {
				toolArmature.PlayAnimation(standbyAnim);
				pageManager.quanpingsmallParticle.transform.position = currentTargetPos;
				pageManager.quanpingsmallParticle.Play();
				AudioManager.Instance.PlaySoundEffect( "UI/shiny" );
				// A second Remove(0) runs here after the animation ends; HandleMoveToTarget
				// already removed one layer when the move completed.
				BlockLayer.Remove( 0 );
				tool.drager.BackPosition();
				tool.drager.OnTweenOverAction += ( UGUIDrag obj ) => {
					doneCallback();
				};
			} );
		}  );
	}

	/// <summary>
	/// Only one call per target: the collider is removed at once and the colour tweens over duration
	/// seconds.
	/// </summary>
	public void HandleSlotColorChange(CollisionTriggerTool tool , Color targetColor , Action callbackFunction , Action eachCallback,float duration = 0.3f) {

		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;

		//箭头消失
		targetTransform.Find("Arrow").gameObject.SetActive( false );

		//根据collider的父物体拿到slot,动画中slot初始索引为0，添加梳子上色动画，通过改变父物体的颜色，来让被选择显示的那块出现别的颜色
		Slot parentSlot = targetTransform.parent.GetComponent<Slot>();

		// The collider is removed first. Its callback runs callbackFunction and only then sends
		// the drag back, so the caller's code runs before the return begins.
		tool.RemoveCurrentCollider( ()=>{
			callbackFunction();
			tool.drager.BackPosition();
		}  );

		// eachCallback runs right away in this call, before the removal callback and before the
		// color tween starts.
		eachCallback.Invoke();

		//进行色彩修改
		DOTween.To( () => parentSlot.color , ( c )=>parentSlot.color = c , targetColor , duration ).OnComplete( () => {
			// Sets the exact target color at the end so the slot finishes on targetColor itself.
			parentSlot.color = targetColor;
		} );
	}

	/// <summary>
	/// Works like HandleSlotColorChange, but tweens the SpriteRenderer on the collider's parent
	/// instead of a Slot.
	/// </summary>
	public void HandleSpriteRenderColorChange(CollisionTriggerTool tool , Color targetColor , Action callbackFunction , Action eachCallback,float duration = 0.3f) {

		//根据collider的名称设置，获取目标transform
		Transform targetTransform = tool.currentCollider.transform;

		//箭头消失
		targetTransform.Find("Arrow").gameObject.SetActive( false );

		//根据collider的父物体拿到SpriteRenderer，通过改变父物体的颜色，来让被选择显示的那块出现别的颜色
		SpriteRenderer parentRenderer = targetTransform.parent.GetComponent<SpriteRenderer>();

		tool.RemoveCurrentCollider( ()=>{
			callbackFunction();
			tool.drager.BackPosition();
		}  );

		eachCallback.Invoke();

		//进行色彩修改
		DOTween.To( () => parentRenderer.color , ( c )=>parentRenderer.color = c , targetColor , duration ).OnComplete( () => {
			parentRenderer.color = targetColor;
		} );
	}
}
