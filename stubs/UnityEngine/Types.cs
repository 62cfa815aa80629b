// Plain stand-in for the Unity engine (not Unity's code): maths, time, input, platform and device
// calls (each printing one line), PlayerPrefs in a file, and WWW doing real HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
    }

    public static class Mathf
    {
        public static float PingPong(float t, float length)
        {
            float m = t % (2 * length);
            // For a negative t the C# remainder is negative, so the result falls below 0, whereas
            // Unity's stays between 0 and length.
            return m <= length ? m : 2 * length - m;
        }
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }

    /// <summary>Advanced by Engine.Frame.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        /// <summary>
        /// This grows by the frame step, not by the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key) && !Engine.keysBefore.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Set by the start and by tests.</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("Vibrate");
    }

    public class Texture : Object { }
    public class Texture2D : Texture
    {
        public byte[] data;
        public Texture2D() { }
        public Texture2D(int width, int height) { }
        /// <summary>Keeps the file's bytes; nothing is decoded.</summary>
        public bool LoadImage(byte[] bytes) { data = bytes; return true; }
    }
    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class AudioSource : MonoBehaviour
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("Sound " + clip.name);
    }

    public class CanvasGroup : MonoBehaviour
    {
        public float alpha = 1;
    }

    public static class RectTransformUtility
    {
        /// <summary>Plain rect maths: position plus or minus half of sizeDelta.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point) =>
            Math.Abs(point.x - rect.position.x) <= rect.sizeDelta.x / 2 && Math.Abs(point.y - rect.position.y) <= rect.sizeDelta.y / 2;
    }

    /// <summary>Kept in a JSON file, so a restart remembers.</summary>
    public static class PlayerPrefs
    {
        static string file = "playerprefs.json";
        static Dictionary<string, string> map;

        public static string path { get => file; set { file = value; map = null; } }
        static Dictionary<string, string> Map => map ??= File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Map.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Map.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Every value is stored as a string, so GetInt throws on a non-numeric one and GetString
        /// returns an int's digits. Unity gives the default for a key of the other type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Map.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        /// <summary>
        /// The file is written on every set, while Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetString(string key, string value) { Map[key] = value; Save(); }
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void DeleteAll() { Map.Clear(); Save(); }
        public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Map));
    }

    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();
        public void AddField(string field, string value) => content.Add(new StringContent(value), field);

        public void AddBinaryData(string field, byte[] data, string fileName, string mimeType)
        {
            var part = new ByteArrayContent(data);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            content.Add(part, field, fileName);
        }
    }

    /// <summary>Real HTTP through HttpClient: GET, or a multipart POST with a form.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task job;

        public WWW(string url, WWWForm form = null) => job = Fetch(url, form);

        async Task Fetch(string url, WWWForm form)
        {
            try
            {
                var r = form == null ? await http.GetAsync(url) : await http.PostAsync(url, form.content);
                bytes = await r.Content.ReadAsByteArrayAsync();
                if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
        }

        public override bool keepWaiting => !job.IsCompleted;
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public Texture2D texture => new Texture2D { data = bytes };
        public void Dispose() { }
    }
}
