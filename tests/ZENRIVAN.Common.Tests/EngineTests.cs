using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using ZENRIVAN.Common.Unity;
using ZENRIVAN.Common.Utils;

namespace ZENRIVAN.Common.Tests
{
    public class EngineTests
    {
        [Fact]
        public void SingletonFindsMakesAndKeepsOnePersistentInstance()
        {
            var existing = new GameObject("m").AddComponent<CoroutineManager>();
            // Instance returns the component already present rather than making another.
            Assert.Same(existing, CoroutineManager.Instance);
            Object.Destroy(existing.gameObject);
            Assert.False(CoroutineManager.HasInstance());

            // With none left to find, Instance makes a GameObject of its own, named after the type
            // with a leading underscore.
            var made = CoroutineManager.Instance;
            Assert.True(CoroutineManager.HasInstance());
            Assert.Equal("_CoroutineManager", made.name);
            made.MakePersistent();
            Assert.Equal("_Persistent.CoroutineManager", made.name);

            // Each later persistent copy destroys itself and leaves the first one the instance.
            for (var i = 0; i < 2; i++)
            {
                var copy = new GameObject("copy").AddComponent<CoroutineManager>();
                copy.MakePersistent();
                Assert.Null(copy.gameObject.GetComponent<CoroutineManager>());
            }
            Assert.Same(made, CoroutineManager.Instance);
            Object.Destroy(made.gameObject);
        }

        // Persistent as set in the editor, so its Awake runs PersistentCheck before anyone asks for
        // Instance.
        public class EditorPersistent : SingletonBehavior<EditorPersistent>
        {
            public EditorPersistent()
            {
                // Set in the constructor, so the flag is already true when AddComponent calls
                // Awake.
                _isPersistant = true;
            }
        }

        [Fact]
        public void PersistentBeforeInstanceIsAskedFor()
        {
            var persistent = new GameObject("p").AddComponent<EditorPersistent>();
            Assert.Equal("_Persistent.EditorPersistent", persistent.name);
            Assert.Same(persistent, EditorPersistent.Instance);
        }

        [Fact]
        public void DispatchRunsOnLateUpdateActionsFirst()
        {
            var manager = CoroutineManager.Instance;
            var log = new List<string>();
            var other = new Thread(() =>
            {
                // Called from another thread, both requests are only queued, and nothing runs
                // until LateUpdate is called on this thread.
                manager.StartCoroutineInMainThread(Routine(log, "routine"));
                manager.Dispatch(() => log.Add("action"));
                // A null action is accepted, and the later LateUpdate does not fail on it.
                manager.Dispatch(null);
            });
            other.Start();
            other.Join();
            Assert.Empty(log);
            typeof(CoroutineManager).GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
            // Dispatched actions run before queued coroutines, even though the routine was
            // requested first.
            Assert.Equal(new[] { "action", "routine" }, log);

            // On the main thread the request starts at once and runs the routine up to its first
            // yield.
            manager.StartCoroutineRequest(Routine(log, "request"));
            Assert.Equal("request", log[2]);
            Object.Destroy(manager.gameObject);
        }

        static IEnumerator Routine(List<string> log, string name)
        {
            log.Add(name);
            yield return null;
        }

        [Fact]
        public void ReloadShadersBindsTheLoadedShaderAndKeepsTheQueue()
        {
            var loaded = Shader.Find("Custom/Glow");
            var shared = new Material(new Shader("Custom/Glow")) { renderQueue = 3100 };
            var single = new Material(new Shader("Custom/Glow")) { renderQueue = 2500 };
            var renderer = new GameObject("g").AddComponent<Renderer>();
            renderer.sharedMaterials = new[] { shared };

            ShaderUtils.ReloadShaders(renderer);
            Assert.NotSame(loaded, shared.shader);
            ShaderUtils.ReloadShaders(renderer.gameObject);
            ShaderUtils.ReloadShaders(single);
            Assert.Same(loaded, shared.shader);
            Assert.Equal(3100, shared.renderQueue);
            Assert.Same(loaded, single.shader);
            Assert.Equal(2500, single.renderQueue);
            Object.Destroy(renderer.gameObject);
        }
    }
}
