/*
 * Runs a room of the mod headlessly from a JSON file. It registers the module, loads the gameplay
 * atlas and builds a Level from the file's sid and room. It creates each listed entity through the
 * class whose CustomEntity attribute names it, then steps the level frame by frame. Each frame
 * applies the flag changes scheduled for it, updates, reports newly set flags and the end of any
 * movement, then renders, printing the recorded draw calls on requested frames. Times in the file
 * are seconds, converted at a fixed 60 frames per second, so ToFrame, Time and DeltaTime all share
 * that rate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.limboObjects;
using Microsoft.Xna.Framework;
using Monocle;

namespace LimboExample
{
    /// <summary>
    /// Does the host's part: registers the module, builds a room from a file and steps it at 60
    /// frames a second, printing the flags, the entities' positions and the recorded draw calls.
    /// </summary>
    public static class Program
    {
        private const int FramesPerSecond = 60;

        /// <summary>
        /// Returns 0 after the last frame, or 2 when not given exactly one path; a missing required
        /// property (sid, room, entities, seconds) or an entity name with no matching class throws
        /// instead.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example ROOM.json");
                return 2;
            }

            var module = new limboObjectsModule();
            // Register fills the module's settings, session and save data with new instances of
            // its declared types and then calls Load, so it has to come before anything reads
            // them.
            Everest.Register(module);
            Console.WriteLine($"registered {module.GetType().Name}: {limboObjectsModule.Settings.GetType().Name}, {limboObjectsModule.Session.GetType().Name}, {limboObjectsModule.SaveData.GetType().Name}");

            // As the loader would, from where a mod keeps its gameplay art.
            GFX.Game = Atlas.FromDirectory(Path.Combine(AppContext.BaseDirectory, "Graphics", "Atlases", "Gameplay"));

            using var room = JsonDocument.Parse(File.ReadAllText(args[0]));
            JsonElement root = room.RootElement;
            var level = new Level(new Session(new AreaKey(root.GetProperty("sid").GetString()), root.GetProperty("room").GetString()));
            Console.WriteLine($"room {level.Session.Level} of {level.Session.Area.SID}");

            // Ids from both assemblies share one map, so the example's own kinds sit beside the
            // mod's; if two classes claim one id, whichever GetTypes yields last wins.
            var entityTypes = FindCustomEntities(typeof(limboObjectsModule).Assembly, typeof(Program).Assembly);
            var entities = new List<Entity>();
            foreach (JsonElement element in root.GetProperty("entities").EnumerateArray())
            {
                EntityData data = ReadEntityData(element);
                // An unknown name throws KeyNotFoundException. The zero offset keeps each entity
                // at the room coordinates the file gives.
                var entity = (Entity)Activator.CreateInstance(entityTypes[data.Name], data, Vector2.Zero);
                entities.Add(entity);
                // Add only queues the entity; the whole batch joins, gets Added and then Awake at
                // the start of the first level.Update, so the start positions printed below are
                // the constructed ones.
                level.Add(entity);
            }

            // Each entry is {at, flag, on}, with on defaulting to true. at is rounded to a frame,
            // e.g. 0.51 s gives round(30.6) = frame 31; since the loop runs frames 1 to lastFrame,
            // an entry rounding to 0 or past the end is never applied.
            var flagTimes = root.TryGetProperty("flags", out var flags)
                ? flags.EnumerateArray().Select(f => (Frame: ToFrame(f.GetProperty("at").GetDouble()), Flag: f.GetProperty("flag").GetString(), On: !f.TryGetProperty("on", out var on) || on.GetBoolean())).ToList()
                : new List<(int Frame, string Flag, bool On)>();
            var drawFrames = root.TryGetProperty("printDrawsAt", out var drawTimes)
                ? drawTimes.EnumerateArray().Select(t => ToFrame(t.GetDouble())).ToHashSet()
                : new HashSet<int>();
            // For example, seconds 2.5 gives 150 frames to run.
            int lastFrame = ToFrame(root.GetProperty("seconds").GetDouble());

            PrintPositions(0, "start", entities);
            var flagsOn = new HashSet<string>();
            var lastPositions = entities.Select(e => e.Position).ToList();
            bool moving = false;
            Engine.DeltaTime = 1f / FramesPerSecond;
            for (int frame = 1; frame <= lastFrame; frame++)
            {
                // Applied before Update so entities see the change in the same frame; with several
                // entries for one flag on one frame, the one listed last wins.
                foreach (var set in flagTimes.Where(f => f.Frame == frame))
                {
                    level.Session.SetFlag(set.Flag, set.On);
                }

                level.Update();

                // Reports any flag on now that was not on after the previous frame, whether the
                // schedule or an entity set it; a flag turned off and back on within one frame is
                // not reported.
                foreach (string flag in level.Session.Flags.Except(flagsOn).ToList())
                {
                    Console.WriteLine($"{Time(frame)} flag on: {flag}");
                }
                // A copy, not the session's live set: keeping a reference would make the next
                // Except compare the set with itself and report nothing.
                flagsOn = new HashSet<string>(level.Session.Flags);

                // A move has ended on the first frame in which nothing moved after something did.
                var positions = entities.Select(e => e.Position).ToList();
                // Exact comparison of every entity's position in file order; e.g. entities moving
                // on frames 10 to 20 and still on 21 print "move ended" at frame 21 with their
                // resting positions.
                bool moved = !positions.SequenceEqual(lastPositions);
                if (moving && !moved)
                {
                    PrintPositions(frame, "move ended", entities);
                }
                moving = moved;
                lastPositions = positions;

                // Render clears Draw.Calls first, so the list printed below holds only this
                // frame's draws, in back-to-front order.
                level.Render();
                if (drawFrames.Contains(frame))
                {
                    Console.WriteLine($"{Time(frame)} draws:");
                    foreach (DrawCall call in Draw.Calls)
                    {
                        Console.WriteLine($"  {call.What} at {Format(call.Position)} size {Format(call.Size)} scale {Format(call.Scale)} colour {call.Color.R},{call.Color.G},{call.Color.B},{call.Color.A}");
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps each id listed in a CustomEntity attribute to its class; classes without the
        /// attribute add nothing.
        /// </summary>
        private static Dictionary<string, Type> FindCustomEntities(params Assembly[] assemblies)
        {
            var types = new Dictionary<string, Type>();
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                foreach (string id in type.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? Array.Empty<string>())
                {
                    types[id] = type;
                }
            }
            return types;
        }

        /// <summary>
        /// name, x, y, width and height as a map gives them; every other property is an attribute.
        /// </summary>
        private static EntityData ReadEntityData(JsonElement element)
        {
            // width and height default to 0 and must be JSON integers; x and y are read as floats.
            var data = new EntityData
            {
                Name = element.GetProperty("name").GetString(),
                Position = new Vector2(element.GetProperty("x").GetSingle(), element.GetProperty("y").GetSingle()),
                Width = element.TryGetProperty("width", out var width) ? width.GetInt32() : 0,
                Height = element.TryGetProperty("height", out var height) ? height.GetInt32() : 0
            };
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.Name is "name" or "x" or "y" or "width" or "height") continue;
                // Every number is stored as a double, so EntityData's Int converts on read and
                // rounds half to even (2.5 gives 2); a null, array or object value makes GetDouble
                // throw.
                data.Values[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString(),
                    JsonValueKind.True or JsonValueKind.False => property.Value.GetBoolean(),
                    _ => property.Value.GetDouble()
                };
            }
            return data;
        }

        private static void PrintPositions(int frame, string what, List<Entity> entities)
        {
            // Entities are numbered from 1 in file order, e.g. "0.000s start: #1 Crate (0, 8), #2
            // Barrel (12.5, 8)".
            Console.WriteLine($"{Time(frame)} {what}: " + string.Join(", ", entities.Select((e, i) => $"#{i + 1} {e.GetType().Name} {Format(e.Position)}")));
        }

        private static int ToFrame(double seconds)
        {
            // Rounds to the nearest frame with midpoints going to even: 0.125 s is 7.5 frames and
            // becomes 8, while 0.375 s is 22.5 and becomes 22.
            return (int)Math.Round(seconds * FramesPerSecond);
        }

        private static string Time(int frame)
        {
            // Frame 90 prints as 1.500s; the invariant culture keeps the decimal point whatever
            // the locale.
            return ((double)frame / FramesPerSecond).ToString("0.000s", CultureInfo.InvariantCulture);
        }

        private static string Format(Vector2 v)
        {
            // Up to two decimals with trailing zeros dropped: (12.5, 3) rather than (12.50, 3.00).
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", v.X, v.Y);
        }
    }
}
