using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Runs the game as the engine's player would: the scene, a frame loop at a fixed step and the
    /// typed commands of the README. Tests drive the game through this class too.
    /// </summary>
    public class GameHost
    {
        public const float Step = 1f / 30f;

        readonly TextWriter output;

        public GameScene Scene { get; }

        public bool Quit { get; private set; }

        public GameHost(string persistentDataPath, TextWriter output)
        {
            this.output = output;
            Directory.CreateDirectory(persistentDataPath);
            EngineHost.SetPersistentDataPath(persistentDataPath);
            EngineHost.QuitRequested += () => Quit = true;
            Scene = GameScene.Build();
            // The pointer rests mid-screen, not on the edge where it would pan the camera.
            Input.SetMousePosition(new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0));
            Frame();
        }

        public void Frame()
        {
            EngineHost.Step(Step);
        }

        public void Wait(float seconds)
        {
            for (float t = 0; t < seconds && !Quit; t += Step)
            {
                Frame();
            }
        }

        /// <summary>Runs one command line; unknown commands print a short usage line.</summary>
        public void Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }
            string arg = parts.Length > 1 ? parts[1] : "";
            try
            {
                switch (parts[0])
                {
                    case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "key": PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
                    case "click": Click(string.Join(" ", parts.Skip(1))); break;
                    case "type": Type(arg, parts.Length > 2 ? parts[2] : ""); break;
                    case "point": Point(int.Parse(arg), int.Parse(parts[2])); break;
                    case "mouse": PressMouse(int.Parse(arg)); break;
                    case "screen": output.Write(Screen()); break;
                    case "map": output.Write(Map()); break;
                    default: output.WriteLine("commands: wait S, key K, click NAME, type NAME TEXT, point X Z, mouse B, screen, map"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                output.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
            catch (Exception e)
            {
                // As in the engine, an error in a handler is logged and the game goes on.
                Console.Error.WriteLine("Exception: " + e);
            }
        }

        public void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            Frame();
            Input.SetKey(key, false);
            Frame();
        }

        public void PressMouse(int button)
        {
            Input.SetMouseButton(button, true);
            Frame();
            Input.SetMouseButton(button, false);
            Frame();
        }

        /// <summary>Puts the pointer over the centre of a cell, off any UI.</summary>
        public void Point(int x, int z)
        {
            Vector3 world = World.inst.GetCellData(x, z).Center;
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
            EventSystem.SetPointerOverUI(false);
            Frame();
        }

        /// <summary>
        /// The shown UI object of that name (a clone answers to its prefab's name), or else the
        /// clickable object whose own label reads so, as the pointer finds it on screen.
        /// </summary>
        public GameObject FindUI(string name)
        {
            var shown = UIObjects().Where(Shown).ToList();
            var named = shown.Where(g => g.name == name || g.name == name + "(Clone)").ToList();
            return named.FirstOrDefault(Clickable) ?? named.FirstOrDefault()
                ?? shown.FirstOrDefault(g => Clickable(g) && (g.GetComponentsInChildren<Text>().Any(l => l.text == name)
                    || g.GetComponentsInChildren<TMP_Text>().Any(l => l.text == name)));
        }

        static bool Clickable(GameObject g)
        {
            return g.GetComponent<Selectable>() || g.GetComponent<EventTrigger>() || g.GetComponent<IPointerClickHandler>() != null || g.GetComponent<IPointerDownHandler>() != null;
        }

        /// <summary>
        /// Active, not moved far off screen (as the code hides some panels) and not shrunk to nothing
        /// by its own or a parent's scale.
        /// </summary>
        static bool Shown(GameObject g)
        {
            Vector3 p = g.transform.position;
            if (!g.activeInHierarchy || Mathf.Abs(p.x) > 10 * UnityEngine.Screen.width || Mathf.Abs(p.y) > 10 * UnityEngine.Screen.height)
            {
                return false;
            }
            for (var t = g.transform; t; t = t.parent)
            {
                if (t.localScale.x == 0 || t.localScale.y == 0)
                {
                    return false;
                }
            }
            return true;
        }

        IEnumerable<GameObject> UIObjects()
        {
            return Scene.Canvases.SelectMany(c => c.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject);
        }

        /// <summary>Presses the UI object as a pointer would: down, up and click, on its triggers, button or toggle.</summary>
        public void Click(string name)
        {
            var go = FindUI(name);
            if (!go)
            {
                output.WriteLine("no active UI object named " + name);
                return;
            }
            EventSystem.SetPointerOverUI(true);
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            // Triggers fire on a greyed-out button too; only the button and toggle refuse.
            var selectable = go.GetComponent<Selectable>();
            bool interactable = !selectable || selectable.interactable;
            Fire(go, EventTriggerType.PointerEnter, data);
            Fire(go, EventTriggerType.PointerDown, data);
            foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            Frame();
            Fire(go, EventTriggerType.PointerUp, data);
            Fire(go, EventTriggerType.PointerClick, data);
            foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
            var toggle = go.GetComponent<Toggle>();
            if (toggle && interactable)
            {
                toggle.isOn = !toggle.isOn;
            }
            var button = go.GetComponent<Button>();
            if (button && interactable)
            {
                button.onClick.Invoke();
            }
            Fire(go, EventTriggerType.PointerExit, data);
            Frame();
            EventSystem.SetPointerOverUI(false);
        }

        static void Fire(GameObject go, EventTriggerType type, BaseEventData data)
        {
            var trigger = go.GetComponent<EventTrigger>();
            if (!trigger)
            {
                return;
            }
            foreach (var entry in trigger.triggers.ToList())
            {
                if (entry.eventID == type)
                {
                    entry.callback.Invoke(data);
                }
            }
        }

        /// <summary>Types the text into an input field and ends the edit.</summary>
        public void Type(string name, string text)
        {
            var go = FindUI(name);
            var tmp = go ? go.GetComponent<TMP_InputField>() : null;
            var field = go ? go.GetComponent<InputField>() : null;
            if (tmp)
            {
                tmp.StartEdit();
                tmp.text = text;
                tmp.EndEdit();
            }
            else if (field)
            {
                field.text = text;
                field.EndEdit();
            }
            else
            {
                output.WriteLine("no input field named " + name);
                return;
            }
            Frame();
        }

        /// <summary>Each active panel with the texts and buttons it shows, indented by depth.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            foreach (var canvas in Scene.Canvases)
            {
                Describe(canvas.transform, 0, sb);
            }
            return sb.ToString();
        }

        static void Describe(Transform t, int depth, StringBuilder sb)
        {
            if (!Shown(t.gameObject))
            {
                return;
            }
            string text = t.GetComponent<Text>() ? t.GetComponent<Text>().text
                : t.GetComponent<TMP_Text>() ? t.GetComponent<TMP_Text>().text : null;
            string kind = t.GetComponent<Button>() ? "button" : t.GetComponent<Toggle>() ? "toggle"
                : t.GetComponent<InputField>() || t.GetComponent<TMP_InputField>() ? "input"
                : t.GetComponent<Slider>() ? "slider" : t.GetComponent<EventTrigger>() ? "trigger" : null;
            bool shown = text != null || kind != null || t.childCount > 0;
            if (shown)
            {
                sb.Append(' ', depth * 2).Append(t.name);
                if (kind != null) sb.Append(" [").Append(kind).Append(']');
                if (t.GetComponent<Toggle>()) sb.Append(t.GetComponent<Toggle>().isOn ? " on" : " off");
                if (!string.IsNullOrEmpty(text)) sb.Append(": ").Append(text.Replace("\n", " | "));
                sb.AppendLine();
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Describe(t.GetChild(i), depth + 1, sb);
            }
        }

        /// <summary>
        /// The grid, north row first: ~ water, # stone, % unusable stone, i iron, T trees, a building's
        /// first letter (upper case while unbuilt), . open land.
        /// </summary>
        public string Map()
        {
            var w = World.inst;
            var sb = new StringBuilder();
            for (int z = w.GridHeight - 1; z >= 0; z--)
            {
                for (int x = 0; x < w.GridWidth; x++)
                {
                    sb.Append(CellChar(w.GetCellData(x, z)));
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        static char CellChar(Cell c)
        {
            if (c.OccupyingStructure.Count > 0)
            {
                var b = c.OccupyingStructure[c.OccupyingStructure.Count - 1];
                char ch = b.UniqueName.Length > 0 ? b.UniqueName[0] : 'b';
                return b.IsBuilt() ? ch : char.ToUpperInvariant(ch);
            }
            if (c.TreeAmount > 0) return 'T';
            switch (c.Type)
            {
                case ResourceType.Water: return '~';
                case ResourceType.Stone: return '#';
                case ResourceType.UnusableStone: return '%';
                case ResourceType.IronDeposit: return 'i';
            }
            return '.';
        }
    }
}
