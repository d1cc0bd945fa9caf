// Stand-in for the game's API (TaleWorlds.Library, Localization, ObjectSystem, SaveSystem, Engine,
// ScreenSystem, GauntletUI): plain types written from the module's calls, not the game's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.Core;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;

namespace TaleWorlds.Library
{
    public class MBReadOnlyList<T> : List<T>
    {
        public MBReadOnlyList() { }
        public MBReadOnlyList(IEnumerable<T> items) : base(items) { }
    }

    public class MBBindingList<T> : List<T> { }

    public static class MathF
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Pow(float x, float y) => (float)Math.Pow(x, y);
    }

    public struct Vec3 { public float x, y, z; }

    public struct Mat3
    {
        public Vec3 s, f, u;
        public void OrthonormalizeAccordingToForwardAndKeepUpAsZAxis()
        {
            u = new Vec3 { z = 1f };
            float len = (float)Math.Sqrt(f.x * f.x + f.y * f.y);
            f = len > 0f ? new Vec3 { x = f.x / len, y = f.y / len } : new Vec3 { y = 1f };
            s = new Vec3 { x = f.y, y = -f.x };
        }
    }

    public struct MatrixFrame { public Mat3 rotation; public Vec3 origin; }

    public struct Color : IEquatable<Color>
    {
        public float Red, Green, Blue, Alpha;
        public Color(float r, float g, float b, float a = 1f) { Red = r; Green = g; Blue = b; Alpha = a; }
        public static Color FromUint(uint c) => new Color(((c >> 16) & 0xff) / 255f, ((c >> 8) & 0xff) / 255f, (c & 0xff) / 255f, ((c >> 24) & 0xff) / 255f);
        public static Color ConvertStringToColor(string s)
        {
            uint v = Convert.ToUInt32(s.TrimStart('#'), 16);
            return new Color((v >> 24) / 255f, ((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f);
        }
        public bool Equals(Color o) => Red == o.Red && Green == o.Green && Blue == o.Blue && Alpha == o.Alpha;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => (Red, Green, Blue, Alpha).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourceProperty : Attribute { }

    public class ViewModel
    {
        public event Action<string, object> PropertyChangedWithValue;
        public virtual void RefreshValues() { }
        public virtual void OnFinalize() { }
        protected void OnPropertyChangedWithValue<T>(T value, string propertyName) => PropertyChangedWithValue?.Invoke(propertyName, value);
    }

    public enum InputUsageMask { Invalid = 0, All = 15 }

    public class InformationMessage
    {
        public string Information;
        public Color Color;
        public InformationMessage(string information) : this(information, new Color(1f, 1f, 1f)) { }
        public InformationMessage(string information, Color color) { Information = information; Color = color; }
    }

    /// <summary>The messages shown to the player, kept for the host to read.</summary>
    public static class InformationManager
    {
        public static readonly List<InformationMessage> Messages = new List<InformationMessage>();
        public static void DisplayMessage(InformationMessage message)
        {
            // The game shows the message on screen; this stub only adds it to Messages.
            lock (Messages) Messages.Add(message);
        }
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        static readonly Regex Id = new Regex(@"^\{=[^}]*\}"), Variable = new Regex(@"\{([A-Za-z0-9_]+)\}");
        readonly string _text;
        public static TextObject Empty => new TextObject();
        public TextObject(string text = "") { _text = text ?? ""; }
        public override string ToString() => Resolve(_text, 0);

        internal static string Resolve(string text, int depth)
        {
            text = Id.Replace(text, "");
            // This stub fills a {NAME} variable only from GameTexts, stops nesting after depth 8
            // and leaves an unknown variable as written; the game's TextObject also takes
            // variables set on the object with SetTextVariable.
            return depth > 8 ? text : Variable.Replace(text, m => GameTexts.TryGet(m.Groups[1].Value, out string v) ? Resolve(v, depth + 1) : m.Value);
        }
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectBase
    {
        public string StringId { get; set; }
        public override string ToString() => StringId;
    }

    /// <summary>The registry of the world's objects, by type and string id.</summary>
    public class MBObjectManager
    {
        public static MBObjectManager Instance { get; set; } = new MBObjectManager();
        readonly List<object> _objects = new List<object>();

        public T RegisterObject<T>(T obj)
        {
            lock (_objects) _objects.Add(obj);
            return obj;
        }
        public void UnregisterObject(object obj)
        {
            lock (_objects) _objects.Remove(obj);
        }
        public T GetObject<T>(string stringId) where T : MBObjectBase => GetObjectTypeList<T>().FirstOrDefault(o => o.StringId == stringId);
        public MBReadOnlyList<T> GetObjectTypeList<T>()
        {
            lock (_objects) return new MBReadOnlyList<T>(_objects.OfType<T>());
        }
    }
}

namespace TaleWorlds.SaveSystem
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SaveableFieldAttribute : Attribute
    {
        public int LocalSaveId { get; }
        public SaveableFieldAttribute(int localSaveId) { LocalSaveId = localSaveId; }
    }

    public interface IObjectResolver { }

    /// <summary>Declares the classes and containers a module saves; the game gathers every definer.</summary>
    public abstract class SaveableTypeDefiner
    {
        public static readonly HashSet<Type> DefinedTypes = new HashSet<Type>();
        readonly int _saveBaseId;
        protected SaveableTypeDefiner(int saveBaseId) { _saveBaseId = saveBaseId; }
        protected virtual void DefineClassTypes() { }
        protected virtual void DefineContainerDefinitions() { }
        /// <summary>
        /// This stub ignores saveId and resolver and only records the type; the game registers the
        /// type under an id built from the definer's base id and saveId.
        /// </summary>
        protected void AddClassDefinition(Type type, int saveId, IObjectResolver resolver = null) => DefinedTypes.Add(type);
        protected void ConstructContainerDefinition(Type type) => DefinedTypes.Add(type);
        public void Define()
        {
            DefineClassTypes();
            DefineContainerDefinitions();
        }
    }
}

namespace TaleWorlds.SaveSystem.Load
{
    public class LoadResult { public bool Successful; }
}

namespace TaleWorlds.GauntletUI.Data
{
    public interface IGauntletMovie
    {
        string MovieName { get; }
        ViewModel DataSource { get; }
    }
}

namespace TaleWorlds.ScreenSystem
{
    public class InputRestrictions
    {
        public bool MouseVisibility { get; private set; }
        public InputUsageMask InputUsageMask { get; private set; }
        public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All)
        {
            MouseVisibility = isMouseVisible;
            InputUsageMask = mask;
        }
        public void ResetInputRestrictions() => SetInputRestrictions(false, InputUsageMask.Invalid);
    }

    public class ScreenLayer
    {
        public InputRestrictions InputRestrictions { get; } = new InputRestrictions();
    }

    /// <summary>The screens' layers; the last added is the one with the focus.</summary>
    public static class ScreenManager
    {
        public static readonly List<ScreenLayer> Layers = new List<ScreenLayer>();
        public static ScreenLayer FocusedLayer => Layers.LastOrDefault();
    }
}

namespace TaleWorlds.Engine
{
    public static class Utilities
    {
        /// <summary>The configs folder; the host sets it.</summary>
        public static string ConfigsPath = Path.Combine(Path.GetTempPath(), "Configs");
        /// <summary>
        /// The game gives its configs folder under the user's documents; this stub returns
        /// ConfigsPath, adding a trailing slash if it lacks one.
        /// </summary>
        public static string GetConfigsPath() => ConfigsPath.EndsWith("/") ? ConfigsPath : ConfigsPath + "/";
    }

    public class Camera
    {
        public Vec3 Position;
        public static Camera CreateCamera() => new Camera();
    }

    public class GameEntity
    {
        public readonly List<string> Tags = new List<string>();
        public MatrixFrame Frame;
        public MatrixFrame GetGlobalFrame() => Frame;
        /// <summary>
        /// This stub only copies the frame's origin to the camera's position and leaves dofParams
        /// as passed; the game reads the whole camera setup from the entity's camera script.
        /// </summary>
        public void GetCameraParamsFromCameraScript(Camera camera, ref Vec3 dofParams) => camera.Position = Frame.origin;
    }

    public class Scene
    {
        public readonly List<GameEntity> Entities = new List<GameEntity>();
        public GameEntity FindEntityWithTag(string tag) => Entities.FirstOrDefault(e => e.Tags.Contains(tag));
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    using TaleWorlds.ScreenSystem;

    /// <summary>A UI layer holding movies, each loaded from a module's GUI/Prefabs folder.</summary>
    public class GauntletLayer : ScreenLayer
    {
        /// <summary>The loaded modules' folders, searched for GUI/Prefabs/name.xml.</summary>
        public static readonly List<string> ModulePaths = new List<string>();
        public List<Tuple<IGauntletMovie, ViewModel>> MoviesAndDataSources { get; } = new List<Tuple<IGauntletMovie, ViewModel>>();

        /// <summary>
        /// All three arguments are ignored in this stub; the game uses localOrder to place the
        /// layer among the screen's layers.
        /// </summary>
        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer", bool shouldClear = false) { }

        /// <summary>The game's own movies, found without a module.</summary>
        public static readonly HashSet<string> GameMovies = new HashSet<string> { "PartyScreen" };

        public IGauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            string file = GameMovies.Contains(movieName) ? movieName : ModulePaths.Select(p => Path.Combine(p, "GUI", "Prefabs", movieName + ".xml")).FirstOrDefault(File.Exists);
            if (file == null)
                throw new FileNotFoundException("No module holds the movie " + movieName);
            var movie = new GauntletMovie(movieName, dataSource);
            MoviesAndDataSources.Add(Tuple.Create<IGauntletMovie, ViewModel>(movie, dataSource));
            return movie;
        }

        class GauntletMovie : IGauntletMovie
        {
            public string MovieName { get; }
            public ViewModel DataSource { get; }
            public GauntletMovie(string name, ViewModel dataSource) { MovieName = name; DataSource = dataSource; }
        }
    }
}
