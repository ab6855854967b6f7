/*
 * Runs named callbacks on timers from a single scene component. Schedule stores one entry per key,
 * replacing any entry already under that key. Update adds frame time to each entry and fires it
 * once its interval has built up. Entries with a positive times count remove themselves after
 * their last run, and Pause and Resume stop and restart all of them by toggling the component's
 * enabled flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 通用的计时器类，用于控制定时回调，耗时操作等
/// </summary>
public  class Scheduler : MonoBehaviour {
	private static Scheduler m_instance;

	private Dictionary<string, ScheduleTarget> _scheduleFunctionsDic = new Dictionary<string, ScheduleTarget>();

	public static Scheduler Instance {
		get {
			if( m_instance == null ) {
				var ins = new GameObject();
				ins.name = "Scheduler";
				// AddComponent runs Awake immediately, and Awake stores the new component as
				// m_instance.
				return ins.AddComponent<Scheduler>();
			} else {
				return m_instance;
			}
		}
	}

	void Awake() {
		if( m_instance != null ) {
			Destroy(gameObject);
			return;
		}
		name = "[" + "Scheduler" + "]";
		m_instance = this;
	}

	private bool CheckScheduler( string key, System.Action func) {
		return true;
	}

	/**
     * 
     * @param key schedule的唯一名称
     * @param function回调的方法
     */
	public void Schedule( string key , System.Action function ) {
		//是否已经有了该Schedule
		if( !CheckScheduler( key, function ) ) {
			Debug.Log( "Schedule: " + key + " is running! " );
		}
		// An interval of 0 makes the callback fire on every frame.
		Schedule( key, 0, function );
	}

	/**
     * 
     * @param key
     * @param interval 间隔
     * @param function
     */
	public void Schedule( string key, float interval, System.Action function ) {
		// A times value of -1 means the entry repeats until it is replaced.
		Schedule( key, interval, -1, function );
	}

	/**
     * 带有循环次数的计时器
     * @param key
     * @param interval
     * @param times
     * @param function
     */
	public void Schedule( string key, float interval, int times, System.Action function ) {
		// A call with an existing key overwrites that entry, and the new entry starts with elapsed
		// at 0.
		_scheduleFunctionsDic[key] = new ScheduleTarget { key = key, interval = interval, times = times, function = function };
	}
	/**
     * 暂停计时器
     */
	public void Pause() {
		enabled = false;
	}

	/**
     * 重新开始计时器
     */
	public void Resume() {
		enabled = true;
	}

	//init
	void Start() {

	}

	void Update() {
		// The loop goes over a copy of the values, so callbacks can add or replace entries without
		// breaking it. The ContainsValue check then skips any entry that an earlier callback in
		// the same frame replaced.
		foreach( var target in new List<ScheduleTarget>( _scheduleFunctionsDic.Values ) ) {
			target.elapsed += Time.deltaTime;
			if( target.elapsed < target.interval || !_scheduleFunctionsDic.ContainsValue( target ) ) {
				continue;
			}
			// Subtracting the interval keeps the leftover time, and each entry fires at most once
			// per frame even after a long frame.
			target.elapsed -= target.interval;
			// With times 3, the entry fires three times and is removed just before the third call,
			// so that callback can schedule the same key again. A times value of 0 never reaches
			// this removal, so it repeats like -1.
			if( target.times > 0 && --target.times == 0 ) {
				_scheduleFunctionsDic.Remove( target.key );
			}
			target.function();
		}
	}


	/// <summary>
	/// Holds one timer entry; the fields are changed in place by Update.
	/// </summary>
	private class ScheduleTarget {
		public string key = string.Empty;
		//间隔事件
		public float interval = 0.001f;
		//剩余次数
		public int times = -1;
		//已累计的时间
		public float elapsed;

		public Action function;
	}

}
