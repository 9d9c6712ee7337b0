// Stand-in for FairyGUI: a tree of UI objects built from the packages that ship with the game
// (base/embed/ui/<Package>.json: each component's width, controllers and named children), with
// nothing drawn. Stage plays one-shot sounds on an AudioSource of its own GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public enum RelationType { Size = 14 }

    public class EventListener
    {
        EventCallback0 _callback;

        public void Set(EventCallback0 callback)
        {
            _callback = callback;
        }

        public void Call()
        {
            _callback?.Invoke();
        }
    }

    public class Controller
    {
        public string name;
        /// <summary>
        /// This is a plain field here. In FairyGUI, setting selectedIndex switches the controller's
        /// page and fires its change event; here nothing reacts.
        /// </summary>
        public int selectedIndex;
    }

    public class GObject
    {
        public string name;
        public float x;
        public float width;
        public virtual string text { get; set; }
        public GComponent parent { get; private set; }
        public EventListener onClick { get; } = new EventListener();

        public GComponent asCom
        {
            get { return this as GComponent; }
        }

        public GSlider asSlider
        {
            get { return this as GSlider; }
        }

        public GButton asButton
        {
            get { return this as GButton; }
        }

        public GList asList
        {
            get { return this as GList; }
        }

        public GTextField asTextField
        {
            get { return this as GTextField; }
        }

        internal void SetParent(GComponent value)
        {
            parent = value;
        }

        public void RemoveFromParent()
        {
            parent?.RemoveChild(this);
        }

        public void Dispose()
        {
            // This only detaches the object, whereas FairyGUI's Dispose also releases its display
            // object and relations.
            RemoveFromParent();
        }

        public void MakeFullScreen()
        {
            // Only the width follows the root here; FairyGUI's MakeFullScreen sets the height too.
            width = GRoot.inst.width;
        }

        // A relation follows its target's resizes, and the stand-in's GRoot never resizes.
        public void AddRelation(GObject target, RelationType relationType, bool usePercent)
        {
        }
    }

    public class GTextField : GObject
    {
    }

    public class GSlider : GObject
    {
        public double value;
    }

    public class GComponent : GObject
    {
        readonly List<GObject> _children = new List<GObject>();
        internal readonly List<Controller> controllers = new List<Controller>();

        public int numChildren
        {
            get { return _children.Count; }
        }

        public GObject GetChildAt(int index)
        {
            return _children[index];
        }

        public GObject GetChild(string name)
        {
            return _children.Find(c => c.name == name);
        }

        public Controller GetController(string name)
        {
            return controllers.Find(c => c.name == name);
        }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, _children.Count);
        }

        public GObject AddChildAt(GObject child, int index)
        {
            child.RemoveFromParent();
            // An index past the end is clamped to an append here, where FairyGUI throws on an
            // invalid child index.
            _children.Insert(Math.Min(index, _children.Count), child);
            child.SetParent(this);
            return child;
        }

        public void RemoveChild(GObject child)
        {
            if (_children.Remove(child))
            {
                child.SetParent(null);
            }
        }
    }

    public class GButton : GComponent
    {
    }

    public class GList : GComponent
    {
        internal string defaultItem;
        readonly Stack<GObject> _pool = new Stack<GObject>();

        public void RemoveChildrenToPool()
        {
            while (numChildren > 0)
            {
                GObject item = GetChildAt(0);
                RemoveChild(item);
                _pool.Push(item);
            }
        }

        public GObject AddItemFromPool()
        {
            return AddChild(_pool.Count > 0 ? _pool.Pop() : UIPackage.CreateObjectFromURL(defaultItem));
        }
    }

    public class GRoot : GComponent
    {
        public static GRoot inst { get; } = new GRoot { width = Screen.width };
    }

    public class Stage
    {
        static Stage _inst;
        AudioSource _audio;
        public float soundVolume;

        public static Stage inst
        {
            get { return _inst ??= new Stage { _audio = new GameObject("Stage").AddComponent<AudioSource>() }; }
        }

        public void PlayOneShotSound(AudioClip clip)
        {
            _audio.PlayOneShot(clip, soundVolume);
        }
    }

    // Fonts belong to the renderer, and the stand-in draws no text: there is no font cache.
    public static class FontManager
    {
        public static void Clear()
        {
        }
    }

    public static class UIPackage
    {
        static readonly Dictionary<string, JsonElement> _packages = new Dictionary<string, JsonElement>();

        public static void AddPackage(string assetPath)
        {
            string file = Path.Combine(AppContext.BaseDirectory, assetPath + ".json");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("FairyGUI: Cannot load ui package in '" + assetPath + "'", file);
            }
            _packages[Path.GetFileName(assetPath)] = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        }

        public static void RemoveAllPackages()
        {
            _packages.Clear();
        }

        public static GObject CreateObjectFromURL(string url)
        {
            string[] parts = url.Substring("ui://".Length).Split('/');
            if (!_packages.TryGetValue(parts[0], out JsonElement package) || !package.TryGetProperty(parts[1], out JsonElement item))
            {
                return null;
            }
            // Every package item becomes a plain GComponent here, while FairyGUI creates the
            // item's own type, such as a GButton for a button component.
            GComponent component = new GComponent { name = parts[1], width = item.TryGetProperty("width", out JsonElement w) ? w.GetSingle() : 0 };
            foreach (JsonElement controller in item.GetProperty("controllers").EnumerateArray())
            {
                component.controllers.Add(new Controller { name = controller.GetString() });
            }
            foreach (JsonProperty child in item.GetProperty("children").EnumerateObject())
            {
                string[] type = child.Value.GetString().Split(' ');
                GObject obj = type[0] switch
                {
                    "text" => new GTextField(),
                    "slider" => new GSlider(),
                    "button" => new GButton(),
                    "list" => new GList { defaultItem = type[1] },
                    _ => new GObject()
                };
                obj.name = child.Name;
                component.AddChild(obj);
            }
            return component;
        }
    }
}
