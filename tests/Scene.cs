using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        protected static void Set(object target, string field, object value) { Program.Set(target, field, value); }

        /// <summary>A node of the script text format (quotes written as '): id, type (a bare name is a CytaZa node), the port lines and a position.</summary>
        protected static string Node(int id, string type, params string[] props)
        {
            return ("{\n'id':" + id + ",\n'type':'" + (type.Contains('.') ? type : "CytaZa." + type) + "',\n" +
                    string.Concat(props.Select(p => p + ",\n")) + "'position':'" + id * 100 + ",0'\n}\n").Replace('\'', '"');
        }

        /// <summary>A node that logs the value, then triggers node next (none when 0).</summary>
        protected static string Print(int id, string value, int next = 0)
        {
            return Node(id, "ReflectionCallMethodScriptAction", "'reflectionType':'UnityEngine.Debug'", "'methodName':'Log(object)'",
                        "'param-message':" + value, "'onFinished':'" + (next == 0 ? "" : next.ToString()) + "'");
        }
    }
}
