// Tests of the engine stand-in (stubs/UnityEngine): life cycle, hierarchy maths, Instantiate, Destroy,
// coroutines, the Resources loader with default references, scenes, Input and PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace EngineTestTypes
{
    public enum Kind { Small, Big }
    [Serializable] public class Item { public int count; public List<int> xs = new List<int>(); }
    public class Prof : ScriptableObject { public int hp = 5; public string[] names; public Kind kind; public Vector2 pos; public Item item; }
    public class Body : MonoBehaviour { public int w; }
    public class Probe : MonoBehaviour
    {
        public static List<string> log = new List<string>();
        public Prof prof; public Body body; [SerializeField] Transform hand; public List<GameObject> list; public Item item;
        public GameObject shotPrefab; public Probe self; public float speed;
        public Transform handRef => hand;
        public List<string> notes { get; } = new List<string>();
        void Awake() { log.Add("Awake " + name); self = this; }
        void OnEnable() => log.Add("OnEnable " + name);
        void Start() => log.Add("Start " + name);
        void Update() => log.Add("Update " + name);
        void OnDisable() => log.Add("OnDisable " + name);
        void OnDestroy() => log.Add("OnDestroy " + name);
    }
    public class Runner : MonoBehaviour
    {
        public List<int> frames = new List<int>();
        IEnumerator Start()
        {
            frames.Add(Time.frameCount); yield return null;
            frames.Add(Time.frameCount); yield return new WaitForSeconds(0.1f);
            frames.Add(Time.frameCount); yield return new WaitUntil(() => Time.frameCount >= 20);
            frames.Add(Time.frameCount);
        }
    }
    public class Manager : MonoBehaviour { }
    public class UsesManager : MonoBehaviour { public Manager mgr; public RectTransform panel; }
}

namespace Tests
{
    using EngineTestTypes;

    public class EngineTests : IDisposable
    {
        public EngineTests() { Engine.reset(); Probe.log.Clear(); }
        public void Dispose() => Engine.reset();

        [Fact]
        public void LifeCycleRunsInUnityOrder()
        {
            var g = new GameObject("g");
            g.AddComponent<Probe>();
            Engine.step();
            g.SetActive(false); g.SetActive(true);
            Object.Destroy(g);
            Assert.True(g != null);
            Engine.step();
            Assert.True(g == null);
            Assert.Equal(new[] { "Awake g", "OnEnable g", "Start g", "Update g", "OnDisable g", "OnEnable g", "Update g", "OnDisable g", "OnDestroy g" }, Probe.log);
        }

        [Fact]
        public void HierarchyComputesWorldTransforms()
        {
            var p = new GameObject("p").transform; var c = new GameObject("c").transform;
            c.SetParent(p); c.localPosition = new Vector3(1, 0, 0);
            p.position = new Vector3(10, 0, 0); p.rotation = Quaternion.Euler(0, 0, 90); p.localScale = new Vector3(2, 2, 2);
            Assert.True((c.position - new Vector3(10, 2, 0)).magnitude < 1e-4f);
            Assert.True((p.localToWorldMatrix.MultiplyPoint(new Vector3(1, 0, 0)) - c.position).magnitude < 1e-4f);
            Assert.Equal(90f, c.eulerAngles.z, 3);
            Assert.True((Quaternion.Euler(30, 40, 50).eulerAngles - new Vector3(30, 40, 50)).magnitude < 1e-3f);
            c.position = Vector3.zero;
            Assert.True(c.position.magnitude < 1e-4f);
            Assert.Same(c, p.Find("c"));
        }

        [Fact]
        public void InstantiateClonesTreeAndRemapsReferences()
        {
            var g = new GameObject("g"); var pr = g.AddComponent<Probe>();
            var child = new GameObject("body"); child.transform.SetParent(g.transform);
            pr.body = child.AddComponent<Body>(); pr.list = new List<GameObject> { child };
            var clone = Object.Instantiate(pr, new Vector3(1, 2, 3), Quaternion.identity);
            Assert.NotSame(pr, clone);
            Assert.Same(clone, clone.self);
            Assert.Same(clone.transform, clone.body.transform.parent);
            Assert.Same(clone.body.gameObject, clone.list[0]);
            Assert.Equal(new Vector3(1, 2, 3), clone.transform.position);
            Assert.Equal("g(Clone)", clone.name);
            Assert.NotSame(pr.notes, clone.notes);   // non-serialized state is never shared
        }

        [Fact]
        public void CoroutinesAdvanceWithFrames()
        {
            var r = new GameObject("r").AddComponent<Runner>();
            for (int i = 0; i < 25; i++) Engine.step();
            Assert.Equal(new[] { 0, 1, 7, 20 }, r.frames);
        }

        [Fact]
        public void ResourcesBuildAssetsAndPrefabsWithDefaults()
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "EngineTest");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Prof.json"), "{\"type\": \"EngineTestTypes.Prof\", \"fields\": {\"hp\": 42, \"names\": [\"a\",\"b\"], \"kind\": \"Big\", \"pos\": {\"x\": 1, \"y\": 2}, \"item\": {\"count\": 3}}}");
            File.WriteAllText(Path.Combine(dir, "Thing.json"), "{\"type\": \"EngineTestTypes.Probe\", \"fields\": {\"speed\": 2.5, \"prof\": \"@EngineTest/Prof\"}, \"children\": {\"body\": {\"type\": \"EngineTestTypes.Body\", \"fields\": {\"w\": 7}}}}");
            File.WriteAllText(Path.Combine(dir, "Table.csv"), "id,text\n1,hello\n");
            try
            {
                var p = Resources.Load<Prof>("EngineTest\\Prof");
                Assert.True(p.hp == 42 && p.names.Length == 2 && p.kind == Kind.Big && p.pos.y == 2 && p.item.count == 3);
                var t = Resources.Load<Probe>("EngineTest/Thing");
                Assert.True(t.speed == 2.5f && t.prof == p && t.body.w == 7 && t.body.transform.parent == t.transform);
                Assert.True(t.handRef.parent == t.transform && t.list.Count == 0 && t.item != null);
                Assert.True(t.shotPrefab != null && t.shotPrefab.transform.parent == null && !t.shotPrefab.activeInHierarchy);
                Assert.False(t.gameObject.activeInHierarchy);
                Assert.Empty(Probe.log);
                var live = Object.Instantiate(t);
                Assert.True(live.gameObject.activeInHierarchy && live.body != t.body && live.prof == p && live.item != t.item);
                Assert.Same(t, Resources.Load<Probe>("EngineTest/Thing"));
                Assert.StartsWith("id,text", (Resources.Load("EngineTest/Table") as TextAsset).text);
                Assert.NotNull(Resources.Load<GameObject>("Any/Body").GetComponent<Body>());
                Assert.Null(Resources.Load("EngineTest/Nothing"));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void LoadSceneKeepsDontDestroyOnLoadAndLinksSceneManagers()
        {
            string built = null;
            Engine.sceneLoader = n => { built = n; Engine.buildRoot("Mgr", new[] { typeof(Manager) }); Engine.buildRoot("User", new[] { typeof(UsesManager) }); };
            try
            {
                var keep = new GameObject("keep"); Object.DontDestroyOnLoad(keep);
                var gone = new GameObject("gone");
                SceneManager.LoadScene("Title");
                Assert.Equal("Title", built);
                Assert.Equal("Title", SceneManager.GetActiveScene().name);
                Assert.True(keep != null && gone == null);
                var um = Object.FindObjectOfType<UsesManager>();
                Assert.Same(Object.FindObjectOfType<Manager>(), um.mgr);
                Assert.Same(um.panel.gameObject, GameObject.Find("User/panel"));
            }
            finally { Engine.sceneLoader = null; }
        }

        [Fact]
        public void InputDownHoldsOneFrame()
        {
            Input.setKey(KeyCode.A, true);
            Assert.True(Input.GetKeyDown(KeyCode.A));
            Assert.Equal(-1f, Input.GetAxis("Horizontal"));
            Engine.step();
            Assert.False(Input.GetKeyDown(KeyCode.A));
            Assert.True(Input.GetKey(KeyCode.A));
        }

        [Fact]
        public void PlayerPrefsPersistInPersistentDataPath()
        {
            var dir = Path.Combine(Path.GetTempPath(), "engine-prefs-" + Guid.NewGuid().ToString("N"));
            var old = Application.persistentDataPath;
            try
            {
                Application.setPersistentDataPath(dir);
                PlayerPrefs.SetString("k", "v"); PlayerPrefs.SetInt("i", 3);
                Application.setPersistentDataPath(dir);   // reloads from the file
                Assert.Equal("v", PlayerPrefs.GetString("k"));
                Assert.Equal(3, PlayerPrefs.GetInt("i"));
                Assert.True(File.Exists(Path.Combine(dir, "PlayerPrefs.json")));
            }
            finally { Application.setPersistentDataPath(old); Directory.Delete(dir, true); }
        }
    }
}
