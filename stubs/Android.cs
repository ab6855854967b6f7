// Stands in for Unity's bridge to Android Java classes (AndroidJavaObject, AndroidJavaClass). No Java runs:
// static fields are kept per class name (SetStatic writes, GetStatic reads, default when never set).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        static readonly Dictionary<string, Dictionary<string, object>> statics = new Dictionary<string, Dictionary<string, object>>();

        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T GetStatic<T>(string fieldName) =>
            statics.TryGetValue(className, out var fields) && fields.TryGetValue(fieldName, out object v) ? (T)v : default;

        public void SetStatic<T>(string fieldName, T value)
        {
            if (!statics.TryGetValue(className, out var fields)) statics[className] = fields = new Dictionary<string, object>();
            fields[fieldName] = value;
        }

        /// <summary>Forgets every static field (the engine's reset).</summary>
        internal static void ResetAll() => statics.Clear();
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
