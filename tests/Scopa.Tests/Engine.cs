using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scopa.Tests
{
    /// <summary>
    /// Each test starts on an empty engine, with its own PlayerPrefs file and the game's statics as a fresh start leaves
    /// them (the game runs once per process on a device; here one process runs every test).
    /// </summary>
    public abstract class EngineTest
    {
        static readonly List<(FieldInfo field, object value)> statics = typeof(UIManager).Assembly.GetTypes()
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, Copy(f.GetValue(null)))).ToList();

        protected EngineTest()
        {
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "scopa-tests-" + GetType().Name + ".json");
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Restart();
        }

        /// <summary>
        /// A new start of the game: an empty engine, the game's statics fresh, PlayerPrefs as last saved
        /// </summary>
        protected static void Restart()
        {
            EngineLoop.Reset();
            foreach (var (field, value) in statics)
            {
                field.SetValue(null, Copy(value));
            }
        }

        static object Copy(object value)
        {
            if (value is Array a) return a.Clone();
            if (value is IList || value is IDictionary) return Activator.CreateInstance(value.GetType(), value);
            return value;
        }
    }
}
