// Tests of the engine's module stand-ins (stubs/UnityEngine/Modules, UnityEngine.UI, UnityEngine.Tilemaps):
// Animator time, particles and audio running out, UI controls and their events, tilemaps, Physics2D casts,
// the orthographic camera and UnityWebRequest on a local file.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ModulesTests : IDisposable
    {
        public ModulesTests() => Engine.reset();
        public void Dispose() => Engine.reset();
        static void frames(int n) { for (int i = 0; i < n; i++) Engine.step(); }

        [Fact]
        public void AnimatorStateRunsOneSecond()
        {
            var an = new GameObject("a").AddComponent<Animator>();
            an.Play("Walk");
            frames(30);
            var st = an.GetCurrentAnimatorStateInfo(0);
            Assert.True(st.IsName("Walk") && st.IsName("Base Layer.Walk") && !st.IsName("Run"));
            Assert.InRange(st.normalizedTime, 0.49f, 0.51f);
            an.Play("Walk");                                   // same state, no time: goes on
            Assert.True(an.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4f);
            an.Play(Animator.StringToHash("Walk"), -1, 0f);    // restarts
            Assert.Equal(0f, an.GetCurrentAnimatorStateInfo(0).normalizedTime);
            an.speed = 2f;
            frames(31);
            Assert.True(an.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
        }

        [Fact]
        public void ParticlesPlayOnAwakeAndRunOut()
        {
            var tmpl = new GameObject("fx"); tmpl.SetActive(false);
            tmpl.AddComponent<ParticleSystem>();
            var ps = Object.Instantiate(tmpl).GetComponent<ParticleSystem>();
            Assert.False(ps.isPlaying);
            ps.gameObject.SetActive(true);
            Assert.True(ps.isPlaying);
            var main = ps.main; main.startRotation = 2f; main.startColor = Color.yellow;
            Assert.Equal(2f, ps.main.startRotation.constant);
            frames(61);
            Assert.False(ps.isPlaying || ps.IsAlive());
            ps.Play();
            Assert.True(ps.isPlaying);
            ps.Stop();
            Assert.False(ps.isPlaying);
        }

        [Fact]
        public void AudioPlaysForTheClipLength()
        {
            var au = new GameObject("au").AddComponent<AudioSource>();
            au.PlayOneShot(new AudioClip { length = 0.5f });
            Assert.True(au.isPlaying);
            frames(31);
            Assert.False(au.isPlaying);
            au.clip = new AudioClip(); au.loop = true; au.Play();
            frames(200);
            Assert.True(au.isPlaying);
            au.Stop();
            Assert.False(au.isPlaying);
        }

        [Fact]
        public void ControlsFireTheirEvents()
        {
            var b = new GameObject("b").AddComponent<Button>();
            int clicks = 0; b.onClick.AddListener(() => clicks++);
            b.OnPointerClick(null); b.interactable = false; b.OnPointerClick(null);
            Assert.Equal(1, clicks);
            var copy = Object.Instantiate(b); copy.interactable = true; copy.OnPointerClick(null);
            Assert.Equal(1, clicks);                            // run-time listeners are not cloned

            var t = new GameObject("t").AddComponent<Toggle>(); bool on = false; t.onValueChanged.AddListener(v => on = v);
            t.isOn = true; Assert.True(on);
            var s = new GameObject("s").AddComponent<Slider>(); float sv = -1; s.onValueChanged.AddListener(v => sv = v);
            s.value = 3f; Assert.Equal(1f, s.value); Assert.Equal(1f, sv);
            var d = new GameObject("d").AddComponent<Dropdown>(); d.captionText = new GameObject("c").AddComponent<Text>();
            d.options.Add(new Dropdown.OptionData("a")); d.options.Add(new Dropdown.OptionData("b"));
            int dv = -1; d.onValueChanged.AddListener(v => dv = v); d.value = 5;
            Assert.Equal(1, dv); Assert.Equal("b", d.captionText.text);
            var f = new GameObject("f").AddComponent<InputField>(); string typed = null; f.onValueChanged.AddListener(v => typed = v);
            f.characterLimit = 3; f.text = "abcdef";
            Assert.Equal("abc", f.text); Assert.Equal("abc", typed);
            Assert.NotNull(b.GetComponentInChildren<Text>());   // the label child of a default button
            Assert.NotNull(new GameObject("d2").AddComponent<Dropdown>().captionText);
            var img = new GameObject("i").AddComponent<Image>(); img.fillAmount = 2f;
            Assert.Equal(1f, img.fillAmount);
        }

        [Fact]
        public void TilemapCellsAreSolidForCasts()
        {
            var grid = new GameObject("Grid").AddComponent<Grid>(); grid.cellSize = new Vector3(32, 32, 0);
            var go = new GameObject("map"); go.transform.SetParent(grid.transform); go.layer = 10;
            var map = go.AddComponent<Tilemap>(); go.AddComponent<TilemapCollider2D>();
            var tile = ScriptableObject.CreateInstance<Tile>();
            for (int y = -2; y <= 2; y++) map.SetTile(new Vector3Int(3, y, 0), tile);     // a wall at x 96..128
            Assert.Equal((3, 4, -2, 3), (map.cellBounds.xMin, map.cellBounds.xMax, map.cellBounds.yMin, map.cellBounds.yMax));
            Assert.Same(tile, map.GetTile<Tile>(new Vector3Int(3, 0, 0)));
            Assert.Equal(new Vector3(64, 32, 0), map.GetBoundsLocal(new Vector3Int(2, 1, 0)).center);

            var ray = Physics2D.Raycast(new Vector2(10, 16), new Vector2(1, 0), 200f, 1 << 10);
            Assert.True(ray.collider != null && Math.Abs(ray.point.x - 96) < 1e-3 && ray.normal.x == -1);
            Assert.Null(Physics2D.Raycast(new Vector2(10, 16), new Vector2(1, 0), 50f, 1 << 10).collider);
            Assert.Null(Physics2D.Raycast(new Vector2(10, 16), new Vector2(1, 0), 200f, 1 << 9).collider);
            var circle = Physics2D.CircleCast(new Vector2(10, 16), 8f, new Vector2(1, 0), 200f, 1 << 10);
            Assert.True(Math.Abs(circle.distance - 78) < 1e-3 && Math.Abs(circle.point.x - 96) < 1e-3);
            var corner = Physics2D.CircleCast(new Vector2(10, 100), 8f, new Vector2(1, 0), 200f, 1 << 10);   // grazes the top corner
            Assert.True(corner.collider != null && corner.normal.y > 0f && corner.normal.x < 0f);

            map.SetColliderType(new Vector3Int(3, 0, 0), Tile.ColliderType.None);
            Assert.Equal(Tile.ColliderType.None, map.GetColliderType(new Vector3Int(3, 0, 0)));
            Assert.Null(Physics2D.Raycast(new Vector2(10, 16), new Vector2(1, 0), 200f, 1 << 10).collider);

            var clone = Object.Instantiate(map);                // a clone has its own cells
            clone.SetTile(new Vector3Int(9, 9, 0), tile);
            Assert.False(map.HasTile(new Vector3Int(9, 9, 0)));
        }

        [Fact]
        public void CastsHitBoxesAndCircles()
        {
            var box = new GameObject("box"); box.transform.position = new Vector3(0, 300, 0);
            box.AddComponent<BoxCollider2D>().size = new Vector2(10, 10);
            var hit = Physics2D.Raycast(new Vector2(0, 250), new Vector2(0, 1), 100f);
            Assert.True(Math.Abs(hit.point.y - 295) < 1e-3 && hit.normal.y == -1);
            var ball = new GameObject("ball"); ball.transform.position = new Vector3(100, 0, 0);
            ball.AddComponent<CircleCollider2D>().radius = 5f;
            var c = Physics2D.CircleCast(new Vector2(0, 0), 5f, new Vector2(1, 0), 200f);
            Assert.True(Math.Abs(c.distance - 90) < 1e-3 && Math.Abs(c.point.x - 95) < 1e-3);
            ball.SetActive(false);
            Assert.Null(Physics2D.CircleCast(new Vector2(0, 0), 5f, new Vector2(1, 0), 200f).collider);
        }

        [Fact]
        public void CameraConvertsScreenAndWorld()
        {
            new GameObject("Other").AddComponent<Camera>();
            var cam = new GameObject("MainCamera").AddComponent<Camera>();
            cam.orthographicSize = 150; cam.transform.position = new Vector3(100, 50, -10);
            Assert.Same(cam, Camera.main);
            var w = cam.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 10));
            Assert.True(Math.Abs(w.x - 100) < 1e-3 && Math.Abs(w.y - 50) < 1e-3);
            var top = RectTransformUtility.WorldToScreenPoint(cam, new Vector3(100, 200, 0));
            Assert.True(Math.Abs(top.y - Screen.height) < 1e-2);
        }

        [Fact]
        public void WebRequestReadsALocalFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "modules-test.dat");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            var r = UnityWebRequest.Get(new Uri(path).AbsoluteUri);
            var op = r.SendWebRequest();
            Assert.True(op.isDone && r.isDone);
            Assert.Equal(new byte[] { 1, 2, 3 }, r.downloadHandler.data);
            File.Delete(path);
        }
    }
}
