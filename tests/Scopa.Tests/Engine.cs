using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scopa.Tests
{
    /// <summary>
    /// Each test starts on an empty engine, with its own PlayerPrefs file.
    /// </summary>
    public abstract class EngineTest
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "scopa-tests-" + GetType().Name + ".json");
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }
    }
}
