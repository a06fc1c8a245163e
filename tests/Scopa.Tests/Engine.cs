using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Scopa.Host;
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

        // Frames go on (callbacks come back on the main thread) until done, for at most 20 s of wall-clock time.
        protected static bool Until(Func<bool> done)
        {
            for (var sw = Stopwatch.StartNew(); !done(); Thread.Sleep(2))
            {
                if (sw.Elapsed.TotalSeconds > 20) return false;
                EngineLoop.Step();
            }
            return true;
        }

        // A tap on a button, as NGUI delivers it
        protected static void Click(Transform button) => UICamera.Notify(button.gameObject, "OnClick", null);

        // A tap on the portrait menu's card of that name (CardButton): press, then release
        protected static void TapCard(string card)
        {
            GameObject go = UIElements.MainMenu[0].Find("Cards/" + card).gameObject;
            UICamera.Notify(go, "OnPress", true);
            UICamera.Notify(go, "OnPress", false);
        }

        protected static T Await<T>(Action<Action<T>> call)
        {
            bool done = false;
            T got = default;
            call(r => { got = r; done = true; });
            Assert.True(Until(() => done));
            return got;
        }

        // A web server on loopback that answers one request with the body; its address
        protected static string Serve(string body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var feed = new HttpListener();
            feed.Prefixes.Add(url);
            feed.Start();
            feed.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                t.Result.Response.Close();
                feed.Close();
            });
            return url;
        }

        static object Copy(object value)
        {
            if (value is Array a) return a.Clone();
            if (value is IList || value is IDictionary) return Activator.CreateInstance(value.GetType(), value);
            return value;
        }
    }

    /// <summary>
    /// Tests on DynamoDB: dynalite on loopback, and a device of their own.
    /// </summary>
    public abstract class DynamoTest : EngineTest, IClassFixture<Dynalite>
    {
        protected readonly string device = "dev-" + Guid.NewGuid().ToString("N");

        protected DynamoTest(Dynalite dynalite)
        {
            Daltebex.Dynamo.Common.Endpoint = dynalite.Endpoint;
            SystemInfo.deviceUniqueIdentifier = device;
        }
    }
}
