// Part of the stand-in for the Unity engine: input devices and actions.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private bool down;
        private int pressedFrame = -1;

        public bool isPressed => down;
        public bool wasPressedThisFrame => pressedFrame == Host.Frame;

        internal void Set(bool value)
        {
            // The host changes input between frames, so the press belongs to the next frame.
            if (value && !down)
            {
                pressedFrame = Host.Frame + 1;
            }
            down = value;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public sealed class Keyboard
    {
        internal static readonly Keyboard instance = new Keyboard();

        public static Keyboard current => Application.isPlaying ? instance : null;

        /// <summary>
        /// Only these six keys exist in this stub; Unity's Keyboard has a control for every key.
        /// </summary>
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();

        private Keyboard() { }
    }

    public sealed class Mouse
    {
        internal static readonly Mouse instance = new Mouse();

        public static Mouse current => Application.isPlaying ? instance : null;

        public ButtonControl leftButton { get; } = new ButtonControl();

        private Mouse() { }
    }

    internal static class InputState
    {
        // Binding paths, as .inputactions files spell them.
        private static readonly Dictionary<string, ButtonControl> paths = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase)
        {
            ["<Keyboard>/w"] = Keyboard.instance.wKey,
            ["<Keyboard>/a"] = Keyboard.instance.aKey,
            ["<Keyboard>/s"] = Keyboard.instance.sKey,
            ["<Keyboard>/d"] = Keyboard.instance.dKey,
            ["<Keyboard>/e"] = Keyboard.instance.eKey,
            ["<Keyboard>/escape"] = Keyboard.instance.escapeKey,
            ["<Mouse>/leftButton"] = Mouse.instance.leftButton,
        };

        // Host key names, as the typed commands spell them: w a s d e esc mouse.
        internal static void SetKey(string key, bool down)
        {
            string path = key == "mouse" ? "<Mouse>/leftButton" : "<Keyboard>/" + (key == "esc" ? "escape" : key);
            ButtonControl control = FindControl(path);
            if (control == null) throw new ArgumentException($"Unknown key '{key}'.", nameof(key));
            control.Set(down);
        }

        internal static void ReleaseAll()
        {
            foreach (ButtonControl control in paths.Values) control.Set(false);
        }

        internal static ButtonControl FindControl(string path)
        {
            return path != null && paths.TryGetValue(path, out ButtonControl control) ? control : null;
        }
    }

    public sealed class InputActionAsset : Object
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        public static InputActionAsset FromJson(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }

            InputActionAsset asset = new InputActionAsset();
            using JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip,
            });
            JsonElement root = document.RootElement;
            asset.name = GetString(root, "name") ?? "";

            if (!root.TryGetProperty("maps", out JsonElement maps) || maps.ValueKind != JsonValueKind.Array)
            {
                return asset;
            }

            foreach (JsonElement map in maps.EnumerateArray())
            {
                string mapName = GetString(map, "name") ?? "";
                List<InputAction> mapActions = new List<InputAction>();
                if (map.TryGetProperty("actions", out JsonElement actionList) && actionList.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement action in actionList.EnumerateArray())
                    {
                        mapActions.Add(new InputAction(mapName, GetString(action, "name") ?? ""));
                    }
                }

                if (map.TryGetProperty("bindings", out JsonElement bindings) && bindings.ValueKind == JsonValueKind.Array)
                {
                    // Part bindings follow the composite binding they belong to.
                    InputAction.Composite composite = null;
                    foreach (JsonElement binding in bindings.EnumerateArray())
                    {
                        string path = GetString(binding, "path") ?? "";
                        // Only 2DVector and Dpad composites are kept. A binding straight to a
                        // button, or any other composite, is dropped, so such an action reads zero
                        // here, unlike in Unity.
                        if (GetBool(binding, "isComposite"))
                        {
                            composite = null;
                            InputAction owner = FindInMap(mapActions, GetString(binding, "action"));
                            if (owner != null && (path.StartsWith("2DVector", StringComparison.OrdinalIgnoreCase) ||
                                                  path.StartsWith("Dpad", StringComparison.OrdinalIgnoreCase)))
                            {
                                composite = new InputAction.Composite();
                                owner.composites.Add(composite);
                            }
                        }
                        else if (GetBool(binding, "isPartOfComposite"))
                        {
                            composite?.AddPart(GetString(binding, "name"), InputState.FindControl(path));
                        }
                        else
                        {
                            composite = null;
                        }
                    }
                }

                asset.actions.AddRange(mapActions);
            }

            return asset;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // "Map/Action", or an action name searched in every map.
            int slash = actionNameOrId.IndexOf('/');
            string mapName = slash >= 0 ? actionNameOrId.Substring(0, slash) : null;
            // Action ids are not read from the JSON, so searching by id finds nothing here, though
            // Unity's FindAction accepts ids.
            InputAction found = FindInMap(actions, actionNameOrId.Substring(slash + 1), mapName);
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'.", nameof(actionNameOrId));
            }
            return found;
        }

        private static InputAction FindInMap(List<InputAction> mapActions, string actionName, string mapName = null)
        {
            foreach (InputAction action in mapActions)
            {
                if (string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase) &&
                    (mapName == null || string.Equals(action.mapName, mapName, StringComparison.OrdinalIgnoreCase)))
                {
                    return action;
                }
            }
            return null;
        }

        private static string GetString(JsonElement element, string property)
        {
            return element.ValueKind == JsonValueKind.Object &&
                   element.TryGetProperty(property, out JsonElement value) &&
                   value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static bool GetBool(JsonElement element, string property)
        {
            return element.ValueKind == JsonValueKind.Object &&
                   element.TryGetProperty(property, out JsonElement value) &&
                   value.ValueKind == JsonValueKind.True;
        }
    }

    public sealed class InputAction
    {
        internal sealed class Composite
        {
            internal readonly List<ButtonControl> up = new List<ButtonControl>();
            internal readonly List<ButtonControl> down = new List<ButtonControl>();
            internal readonly List<ButtonControl> left = new List<ButtonControl>();
            internal readonly List<ButtonControl> right = new List<ButtonControl>();

            internal void AddPart(string part, ButtonControl control)
            {
                if (control == null || part == null)
                {
                    return;
                }
                switch (part.ToLowerInvariant())
                {
                    case "up": up.Add(control); break;
                    case "down": down.Add(control); break;
                    case "left": left.Add(control); break;
                    case "right": right.Add(control); break;
                }
            }

            internal Vector2 Read()
            {
                float x = (AnyDown(right) ? 1f : 0f) - (AnyDown(left) ? 1f : 0f);
                float y = (AnyDown(up) ? 1f : 0f) - (AnyDown(down) ? 1f : 0f);
                // Digital-normalized mode: diagonals have length 1.
                float length = MathF.Sqrt(x * x + y * y);
                return length > 1f ? new Vector2(x / length, y / length) : new Vector2(x, y);
            }

            private static bool AnyDown(List<ButtonControl> controls)
            {
                foreach (ButtonControl control in controls)
                {
                    if (control.isPressed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal readonly string mapName;
        internal readonly List<Composite> composites = new List<Composite>();

        public string name { get; }
        public bool enabled { get; private set; }

        internal InputAction(string mapName, string name)
        {
            this.mapName = mapName;
            this.name = name;
        }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) != typeof(Vector2))
            {
                throw new InvalidOperationException($"Action '{name}' gives Vector2 values only in this stand-in.");
            }

            Vector2 value = Vector2.zero;
            if (enabled)
            {
                // The composite whose value is largest wins, as when several bindings drive one action.
                foreach (Composite composite in composites)
                {
                    Vector2 candidate = composite.Read();
                    if (candidate.sqrMagnitude > value.sqrMagnitude)
                    {
                        value = candidate;
                    }
                }
            }
            return (TValue)(object)value;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// The body is empty in this stub, so it turns no input into UI events, unlike Unity's module.
    /// Host.Point and Host.Click deliver pointer enter, pointer exit and clicks instead.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour
    {
    }
}
