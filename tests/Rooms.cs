using System.Collections.Generic;
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

// The host's state (DeltaTime, GFX.Game, the recorded draws) is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LimboTests
{
    public class Shell : Entity
    {
        public Shell(float x, float y)
            : base(new Vector2(x, y))
        {
            Collider = new Hitbox(8, 8);
        }
    }

    public class Pebble : Entity
    {
        public Pebble(float x, float y)
            : base(new Vector2(x, y))
        {
            Collider = new Hitbox(8, 8);
        }
    }

    /// <summary>
    /// Joins the mod's code as the example's host part does: a Level from a map and room name, a
    /// zone from EntityData, and frames of Update then Render.
    /// </summary>
    public static class Rooms
    {
        public const float Frame = 0.125f;

        public static Level Make(string room, params Entity[] entities)
        {
            return Make("Celeste/lvl_editor", room, entities);
        }

        public static Level Make(string room, Entity zone, IEnumerable<Entity> entities)
        {
            return Make(room, entities.Prepend(zone).ToArray());
        }

        public static Level Make(string sid, string room, params Entity[] entities)
        {
            var level = new Level(new Session(new AreaKey(sid), room));
            foreach (var entity in entities)
            {
                level.Add(entity);
            }
            level.UpdateLists();
            return level;
        }

        /// <summary>
        /// A zone at (0, 0) whose delays are one frame unless the attributes say otherwise.
        /// </summary>
        public static Entity Zone(int width, int height, params (string Key, object Value)[] attributes)
        {
            var data = new EntityData { Width = width, Height = height };
            data.Values["preStartDelay"] = 0f;
            data.Values["highlightDuration"] = Frame;
            data.Values["shuffleDelay"] = Frame;
            data.Values["moveDelay"] = Frame;
            foreach (var (key, value) in attributes)
            {
                data.Values[key] = value;
            }
            return new Celeste.Mod.limboObjects.Entities.SwitchLimbo(data, Vector2.Zero);
        }

        public static void Step(Level level, int frames)
        {
            Engine.DeltaTime = Frame;
            for (int i = 0; i < frames; i++)
            {
                level.Update();
                level.Render();
            }
        }

        public static Vector2[] Positions(params Entity[] entities)
        {
            return entities.Select(e => e.Position).ToArray();
        }
    }
}
