/*
 * Parses a CSV dialogue timeline into TimeLineData rows and provides a lazily created scene-wide
 * instance. ReadVoiceData skips the header row and maps nine fixed columns in each row. It hands
 * the last column to DecodeSoundEffect, which splits it into delayed sound effects.
 * TimeLineScheduler only queues the rows it is given, in array order.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundTimeLinePlayer : MonoBehaviour
{
    public class TimeLineScheduler
    {
        protected TimeLineData[] datas;
        protected float timeTick;

        public TimeLineScheduler(TimeLineData[] datas)
        {
            // The queue's field initializer runs before this constructor body, so the queue
            // already exists here.
            foreach (var d in datas)
                _timeLineQueue.Enqueue(d);
        }

        bool _isSkip;
        Queue<TimeLineData> _timeLineQueue = new Queue<TimeLineData>();
    }

    [Serializable]
    public class TimeLineData
    {
        public string direction;
        public string role;
        public float delay;
        public string filePath;
        public string text;
        public string animation;
        public string endAnimation;
        public string interaction;
        public List<SoundEffect> soundEffects;
    }

    public class SoundEffect {
        public float delay;
        public string path;
    }

    public enum SoundDir { left, right }
    private static SoundTimeLinePlayer m_instance;
    List<TimeLineScheduler> _schedulers = new List<TimeLineScheduler>();

    public static SoundTimeLinePlayer Instance
    {
        get
        {
            // AddComponent runs Awake at once on the new active GameObject, and Awake stores the
            // component in m_instance, so later calls return that same instance.
            if (m_instance == null) {
                GameObject gobj = new GameObject();
                return gobj.AddComponent<SoundTimeLinePlayer>();
            }
            return m_instance;
        }
    }

    private void Awake()
    {
        m_instance = this;
        this.name = "[SoundTimeLinePlayer]";
    }

    public TimeLineData[] ReadVoiceData(string csvString) {
        var dataList = CSV.Decode(csvString);
        // Row 0 is the header, so a CSV with 5 rows yields 4 entries, and a header-only CSV yields
        // an empty array.
        TimeLineData[] datas = new TimeLineData[dataList.Count - 1];
        for (int i = 1; i < dataList.Count; i++)
        {
            var contents = dataList[i];
            TimeLineData data = new TimeLineData();
            data.direction = contents[0];
            data.role = contents[1];
            // An empty delay cell leaves delay at 0. Any other text must parse as an
            // invariant-culture float such as "1.5", or float.Parse throws.
            if (contents[2] != string.Empty)
                data.delay = float.Parse(contents[2], System.Globalization.CultureInfo.InvariantCulture);
            data.filePath = contents[3];
            data.text = contents[4];
            data.animation = contents[5];
            data.endAnimation = contents[6];
            data.interaction = contents[7];
            data.soundEffects = DecodeSoundEffect(contents[8]);
            datas[i - 1] = data;
        }
        return datas;
    }

    List<SoundEffect> DecodeSoundEffect(string soundeffect) {
        List<SoundEffect> list = new List<SoundEffect>();
        // The cell holds delay,path pairs joined by ';'. For example, "0.5,bomb;1.2,door" yields
        // bomb at 0.5 and door at 1.2. An empty cell yields an empty list, never null.
        if (soundeffect != string.Empty) {
            string[] effects = soundeffect.Split(';');
            foreach (var item in effects) {
                SoundEffect effect = new SoundEffect();
                string[] parts = item.Split(',');
                effect.delay = float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                effect.path = parts[1];
                list.Add(effect);
            }
        }
        return list;
    }
}
