using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh scene for each test: the engine's state cleared and a private data folder.</summary>
    public abstract class Scene : IDisposable
    {
        protected readonly List<string> Log = new List<string>();
        readonly Action<string, LogType> logged;

        protected Scene()
        {
            Player.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            PlayerPrefs.Reload();
            logged = (text, type) => Log.Add(text);
            Debug.Logged += logged;
        }

        public virtual void Dispose()
        {
            Debug.Logged -= logged;
            Player.Reset();
        }

        protected static void Frames(int count, float dt = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Player.Frame(dt);
        }

        /// <summary>Sets a serialized field, as a scene file does.</summary>
        protected static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
