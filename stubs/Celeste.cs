// Stand-in for the game, namespace Celeste: the level, its session and the map's entity data, with only
// what the mod and the example's host part use.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Level : Scene
    {
        public Session Session;

        public Level(Session session)
        {
            Session = session;
        }
    }

    public class Session
    {
        public AreaKey Area;
        /// <summary>
        /// The room's name.
        /// </summary>
        public string Level;
        public HashSet<string> Flags = new HashSet<string>();

        public Session(AreaKey area, string level)
        {
            Area = area;
            Level = level;
        }

        public bool GetFlag(string flag)
        {
            return Flags.Contains(flag);
        }

        public void SetFlag(string flag, bool setTo = true)
        {
            if (setTo)
            {
                Flags.Add(flag);
            }
            else
            {
                Flags.Remove(flag);
            }
        }
    }

    public struct AreaKey
    {
        /// <summary>
        /// The map's id, such as "Celeste/1-ForsakenCity".
        /// </summary>
        public string SID;

        public AreaKey(string sid)
        {
            SID = sid;
        }

        /// <summary>
        /// The part of the SID before its last '/'.
        /// </summary>
        public string GetLevelSet()
        {
            int slash = SID.LastIndexOf('/');
            return slash < 0 ? "" : SID.Substring(0, slash);
        }
    }

    /// <summary>
    /// One entity as the map places it: its position in the room, its size and its other
    /// attributes, each read with a default for when it is absent.
    /// </summary>
    public class EntityData
    {
        public string Name;
        public Vector2 Position;
        public int Width;
        public int Height;
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public string Attr(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public int Int(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public float Float(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public bool Bool(string key, bool defaultValue = false)
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public T Enum<T>(string key, T defaultValue = default) where T : struct
        {
            return Values.TryGetValue(key, out var value) ? System.Enum.Parse<T>(Convert.ToString(value, CultureInfo.InvariantCulture), true) : defaultValue;
        }
    }

    public static class GFX
    {
        /// <summary>
        /// The gameplay atlas; the host builds it from Graphics/Atlases/Gameplay.
        /// </summary>
        public static Atlas Game;
    }
}
