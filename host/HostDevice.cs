// The device's part of the start: the player's input lines played on the touch screen, the back key and the app's
// life, frames stepping between, and the screen printed as text. It touches; it never calls the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class HostDevice
{
    /// <summary>How far a dragged finger moves in a frame, in pixels.</summary>
    public const float DRAG_STEP = 20f;

    protected TextWriter m_Out;

    public HostDevice(TextWriter output)
    {
        m_Out = output;
    }

    /// <summary>
    /// Plays one line: tap X Y | drag X1 Y1 X2 Y2 … | pinch X Y FROM TO | hold X Y FRAMES | wait FRAMES | back |
    /// link URL | aim X Y | pause | resume | screen | quit; what follows a # is a comment. Screen pixels, origin
    /// bottom left. Returns false on quit.
    /// </summary>
    public bool
    Play(string line)
    {
        string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        if (words[0] == "link")
        {
            Application.OpenDeepLink(words[1]);
            EngineLoop.Step();
            return true;
        }
        float[] n = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "tap":
                Drag(new Vector2(n[0], n[1]));
                break;
            case "drag":
                Vector2[] points = new Vector2[n.Length / 2];
                for (int i = 0; i < points.Length; i++)
                {
                    points[i] = new Vector2(n[2 * i], n[2 * i + 1]);
                }
                Drag(points);
                break;
            case "pinch":
                Pinch(new Vector2(n[0], n[1]), n[2], n[3]);
                break;
            case "hold":
                Vector2 finger = new Vector2(n[0], n[1]);
                Input.QueueTouch(0, finger, TouchPhase.Began);
                EngineLoop.Step();
                for (int i = 0; i < (int)n[2]; i++)
                {
                    Input.QueueTouch(0, finger, TouchPhase.Stationary);
                    EngineLoop.Step();
                }
                Input.QueueTouch(0, finger, TouchPhase.Ended);
                EngineLoop.Step();
                break;
            case "aim":
                ARDevice.Aim(n[0], n[1]);
                EngineLoop.Step();
                break;
            case "wait":
                EngineLoop.Step((int)n[0]);
                break;
            case "back":
                Input.QueueKey(KeyCode.Escape);
                EngineLoop.Step();
                break;
            case "pause":
                EngineLoop.SendApplicationFocus(false);
                EngineLoop.SendApplicationPause(true);
                break;
            case "resume":
                EngineLoop.SendApplicationPause(false);
                EngineLoop.SendApplicationFocus(true);
                break;
            case "screen":
                PrintScreen();
                break;
            case "quit":
                EngineLoop.SendApplicationQuit();
                return false;
            default:
                throw new FormatException("unknown input: " + line);
        }
        return true;
    }

    /// <summary>
    /// A finger put down on the first point, moved through the others DRAG_STEP pixels a frame, lifted.
    /// </summary>
    protected void
    Drag(params Vector2[] points)
    {
        Input.QueueTouch(0, points[0], TouchPhase.Began);
        EngineLoop.Step();
        for (int p = 1; p < points.Length; p++)
        {
            int steps = Math.Max(1, (int)Math.Ceiling(Vector2.Distance(points[p - 1], points[p]) / DRAG_STEP));
            for (int i = 1; i <= steps; i++)
            {
                Input.QueueTouch(0, points[p - 1] + (points[p] - points[p - 1]) * ((float)i / steps), TouchPhase.Moved);
                EngineLoop.Step();
            }
        }
        Input.QueueTouch(0, points[points.Length - 1], TouchPhase.Ended);
        EngineLoop.Step();
    }

    /// <summary>
    /// Two fingers put down from pixels apart on either side of the centre, moved apart or together DRAG_STEP
    /// pixels a frame until they are to pixels apart, lifted.
    /// </summary>
    protected void
    Pinch(Vector2 centre, float from, float to)
    {
        int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(to - from) / DRAG_STEP));
        for (int i = 0; i <= steps; i++)
        {
            Vector2 half = new Vector2((from + (to - from) * i / steps) / 2f, 0f);
            TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
            Input.QueueTouch(0, centre - half, phase);
            Input.QueueTouch(1, centre + half, phase);
            EngineLoop.Step();
        }
        Input.QueueTouch(0, centre - new Vector2(to / 2f, 0f), TouchPhase.Ended);
        Input.QueueTouch(1, centre + new Vector2(to / 2f, 0f), TouchPhase.Ended);
        EngineLoop.Step();
    }

    /// <summary>
    /// What the player sees and hears, found in the scene by type: the open views, the parts a touch reaches, the texts,
    /// the boards, the trains, the sounds and the lights.
    /// </summary>
    public void
    PrintScreen()
    {
        m_Out.WriteLine("screen " + Screen.width + "x" + Screen.height + ", frame " + Time.frameCount);
        View current = FlowManager.IsInstanceNull ? null : FlowManager.Instance.CurrentView;
        List<View> views = UnityEngine.Object.FindObjectsOfType<View>().Where(v => !string.IsNullOrEmpty(v.ViewKey) && v != current).ToList();
        if (current != null)
        {
            views.Add(current);
        }
        for (int i = 0; i < views.Count; i++)
        {
            m_Out.WriteLine((i == 0 ? "view " : "popup ") + views[i].ViewKey + " (" + views[i].GetType().Name + ")");
        }

        // A part is listed through the camera that shows it biggest among those whose ray, at its centre or half way
        // to a corner, reaches it first.
        Camera[] cameras = Array.FindAll(Camera.allCameras, c => c.targetTexture == null);
        foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
        {
            Camera shownBy = null;
            Rect shown = default(Rect);
            foreach (Camera camera in cameras)
            {
                Rect? rect = OnScreen(camera, collider.bounds);
                if (rect != null && (shownBy == null || rect.Value.width * rect.Value.height > shown.width * shown.height) && Reaches(camera, collider, rect.Value))
                {
                    shownBy = camera;
                    shown = rect.Value;
                }
            }
            if (shownBy != null)
            {
                // The picture it shows, if it is a sprite.
                BudgeSprite sprite = collider.GetComponentInChildren<BudgeSprite>();
                string picture = sprite != null && !string.IsNullOrEmpty(sprite.CurrentSprite) ? " \"" + sprite.CurrentSprite + "\"" : "";
                m_Out.WriteLine("touch " + Place(shown) + " " + Path(collider.transform) + " [" + shownBy.name + "]" + picture);
            }
        }

        foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType<TextMesh>())
        {
            Renderer renderer = text.GetComponent<Renderer>();
            Rect? rect = string.IsNullOrEmpty(text.text) || (renderer != null && !renderer.enabled) ? null
                : cameras.Select(c => OnScreen(c, new Bounds(text.transform.position, Vector3.zero))).FirstOrDefault(r => r != null);
            if (rect != null)
            {
                Vector2 at = Centre(rect.Value);
                m_Out.WriteLine("text at " + Mathf.Round(at.x) + " " + Mathf.Round(at.y) + " " + Path(text.transform) + " \"" + text.text.Replace("\n", "\\n") + "\"");
            }
        }

        Grid[] grids = UnityEngine.Object.FindObjectsOfType<Grid>();
        foreach (Grid grid in grids)
        {
            m_Out.WriteLine("board " + grid.GridSizeParameters.GridWidth + "x" + grid.GridSizeParameters.GridDepth + " " + Path(grid.transform));
            // Where the tiles are on the screen, through the camera that shows the board: each piece on a line, the
            // empty tiles on one.
            Camera camera = cameras.FirstOrDefault(c => c.GetComponentInParent<BuilderCamera>() != null);
            List<string> empty = new List<string>();
            foreach (Tile tile in grid.TileList.Where(t => t != null))
            {
                Rect? place = camera != null ? OnScreen(camera, new Bounds(tile.transform.position, Vector3.zero)) : null;
                string at = place != null ? Mathf.Round(place.Value.x) + " " + Mathf.Round(place.Value.y) : "off screen";
                if (tile.SnappedObject == null)
                {
                    empty.Add(tile.TileIndex + " at " + at);
                    continue;
                }
                m_Out.WriteLine("  tile " + tile.TileIndex + " at " + at + " " + tile.SnappedObject.ObjectID + " rotation "
                    + Mathf.Round(tile.SnappedObject.transform.eulerAngles.y) + (tile.IsInGhostState ? " (ghost)" : ""));
            }
            m_Out.WriteLine("  empty tiles: " + string.Join(", ", empty));
        }
        foreach (BasicTrain train in UnityEngine.Object.FindObjectsOfType<BasicTrain>())
        {
            if (train.GetComponentInParent<TrainProjectionSetup>() != null)
            {
                continue; // the train button's picture is rendered from this one, off the board
            }
            Tile nearest = grids.SelectMany(g => g.TileList).Where(t => t != null)
                .OrderBy(t => Vector3.Distance(t.transform.position, train.transform.position)).FirstOrDefault();
            m_Out.WriteLine("train " + train.TrainId + " tile " + (nearest != null ? nearest.TileIndex.ToString() : "none")
                + " speed " + train.CurrentSpeed.ToString("0.###", CultureInfo.InvariantCulture));
        }

        // What the player hears: each clip a source started since the previous screen, then what keeps playing.
        AudioSource[] sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
        foreach (AudioSource source in sources)
        {
            foreach (AudioClip clip in source.TakeStartedClips().Where(c => c != null))
            {
                m_Out.WriteLine("sound " + clip.name + " " + Path(source.transform));
            }
        }
        foreach (AudioSource source in sources.Where(s => s.isPlaying && s.loop))
        {
            m_Out.WriteLine("playing " + source.clip.name + " " + Path(source.transform));
        }
        foreach (Light light in UnityEngine.Object.FindObjectsOfType<Light>().Where(l => l.isActiveAndEnabled))
        {
            m_Out.WriteLine("light " + Path(light.transform) + " intensity " + Number(light.intensity) + " colour "
                + Number(light.color.r) + " " + Number(light.color.g) + " " + Number(light.color.b));
        }
        m_Out.Flush();
    }

    /// <summary>
    /// The part of the screen the box covers through the camera, or null if it is not in front of it and on the screen.
    /// </summary>
    protected static Rect?
    OnScreen(Camera camera, Bounds bounds)
    {
        float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3((i & 1) == 0 ? bounds.min.x : bounds.max.x, (i & 2) == 0 ? bounds.min.y : bounds.max.y, (i & 4) == 0 ? bounds.min.z : bounds.max.z);
            Vector3 p = camera.WorldToScreenPoint(corner);
            if (!(p.z > camera.nearClipPlane))
            {
                return null;
            }
            xMin = Math.Min(xMin, p.x);
            yMin = Math.Min(yMin, p.y);
            xMax = Math.Max(xMax, p.x);
            yMax = Math.Max(yMax, p.y);
        }
        xMin = Math.Max(xMin, 0f);
        yMin = Math.Max(yMin, 0f);
        xMax = Math.Min(xMax, Screen.width);
        yMax = Math.Min(yMax, Screen.height);
        return xMin <= xMax && yMin <= yMax ? new Rect(xMin, yMin, xMax - xMin, yMax - yMin) : (Rect?)null;
    }

    protected static bool
    Reaches(Camera camera, Collider collider, Rect rect)
    {
        for (int i = 0; i < 5; i++)
        {
            Vector2 half = i == 0 ? Vector2.zero : new Vector2(i % 2 == 0 ? 0.25f : -0.25f, i < 3 ? 0.25f : -0.25f);
            RaycastHit hit;
            if (Physics.Raycast(camera.ScreenPointToRay(Centre(rect) + new Vector2(half.x * rect.width, half.y * rect.height)), out hit) && hit.collider == collider)
            {
                return true;
            }
        }
        return false;
    }

    protected static Vector2
    Centre(Rect rect)
    {
        return new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f);
    }

    protected static string
    Place(Rect rect)
    {
        Vector2 c = Centre(rect);
        return "at " + Mathf.Round(c.x) + " " + Mathf.Round(c.y) + " size " + Mathf.Round(rect.width) + "x" + Mathf.Round(rect.height);
    }

    protected static string
    Number(float value)
    {
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    protected static string
    Path(Transform t)
    {
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
