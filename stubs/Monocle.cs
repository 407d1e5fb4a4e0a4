// Stand-in for the game's engine, namespace Monocle: only what the mod and the example's host part use.
// No GPU runs here, so drawing is recorded in Draw.Calls instead of rendered.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Entity
    {
        public Vector2 Position;
        public Scene Scene { get; private set; }
        public int Depth;
        private Collider collider;

        public Entity()
        {
        }

        public Entity(Vector2 position)
        {
            Position = position;
        }

        public float X => Position.X;
        public float Y => Position.Y;

        public Collider Collider
        {
            get => collider;
            set
            {
                collider = value;
                if (value != null)
                {
                    value.Entity = this;
                }
            }
        }

        public virtual void Added(Scene scene)
        {
            Scene = scene;
        }

        public virtual void Awake(Scene scene)
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Render()
        {
        }
    }

    public class Scene
    {
        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<Entity> toAdd = new List<Entity>();

        public IReadOnlyList<Entity> Entities => entities;

        public void Add(Entity entity)
        {
            toAdd.Add(entity);
        }

        /// <summary>
        /// Takes in the entities added since the last call as one batch: all join the list, each
        /// gets Added, then each gets Awake. Entities added meanwhile make the next batch.
        /// </summary>
        public void UpdateLists()
        {
            while (toAdd.Count > 0)
            {
                var batch = toAdd.ToList();
                toAdd.Clear();
                entities.AddRange(batch);
                foreach (var entity in batch)
                {
                    entity.Added(this);
                }
                foreach (var entity in batch)
                {
                    entity.Awake(this);
                }
            }
        }

        public virtual void Update()
        {
            UpdateLists();
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i].Update();
            }
        }

        /// <summary>
        /// Starts a new recorded frame and draws back to front: the highest Depth first.
        /// </summary>
        public virtual void Render()
        {
            Draw.Calls.Clear();
            foreach (var entity in entities.OrderByDescending(e => e.Depth))
            {
                entity.Render();
            }
        }
    }

    public abstract class Collider
    {
        public Entity Entity;
        public Vector2 Position;
        public float Width;
        public float Height;

        public float AbsoluteLeft => Entity.Position.X + Position.X;
        public float AbsoluteTop => Entity.Position.Y + Position.Y;

        public Rectangle Bounds => new Rectangle((int)Math.Floor(AbsoluteLeft), (int)Math.Floor(AbsoluteTop), (int)Math.Ceiling(Width), (int)Math.Ceiling(Height));

        public bool Collide(Collider other)
        {
            return AbsoluteLeft < other.AbsoluteLeft + other.Width && other.AbsoluteLeft < AbsoluteLeft + Width
                && AbsoluteTop < other.AbsoluteTop + other.Height && other.AbsoluteTop < AbsoluteTop + Height;
        }
    }

    public class Hitbox : Collider
    {
        public Hitbox(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    public static class Engine
    {
        /// <summary>
        /// Seconds of the current frame; the host's loop sets it.
        /// </summary>
        public static float DeltaTime;
    }

    public static class Ease
    {
        public static float SineInOut(float t)
        {
            return (1f - (float)Math.Cos(Math.PI * t)) / 2f;
        }

        public static float CubeInOut(float t)
        {
            return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(2f - 2f * t, 3) / 2f;
        }

        /// <summary>
        /// Pulls back below 0 before leaving and overshoots past 1 before settling.
        /// </summary>
        public static float BackInOut(float t)
        {
            const float s = 1.70158f * 1.525f;
            float u = 2f * t;
            if (u < 1f)
            {
                return u * u * ((s + 1f) * u - s) / 2f;
            }
            u -= 2f;
            return (u * u * ((s + 1f) * u + s) + 2f) / 2f;
        }

        /// <summary>
        /// Springs past 1 and swings back, shrinking, until it rests there.
        /// </summary>
        public static float ElasticOut(float t)
        {
            if (t <= 0f || t >= 1f)
            {
                return t <= 0f ? 0f : 1f;
            }
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
        }

        /// <summary>
        /// Falls to 1 and rebounds in ever smaller hops.
        /// </summary>
        public static float BounceOut(float t)
        {
            const float k = 7.5625f;
            if (t < 1f / 2.75f)
            {
                return k * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return k * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return k * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return k * t * t + 0.984375f;
        }
    }

    /// <summary>
    /// One recorded draw: what was drawn (Rect, HollowRect or a texture's path), where, the size it
    /// covers, its scale and its colour.
    /// </summary>
    public record DrawCall(string What, Vector2 Position, Vector2 Size, Vector2 Scale, Color Color);

    public static class Draw
    {
        /// <summary>
        /// The calls of the frame that was rendered last.
        /// </summary>
        public static readonly List<DrawCall> Calls = new List<DrawCall>();

        public static void Rect(Rectangle rect, Color color)
        {
            Record("Rect", rect, color);
        }

        public static void HollowRect(Rectangle rect, Color color)
        {
            Record("HollowRect", rect, color);
        }

        private static void Record(string what, Rectangle rect, Color color)
        {
            Calls.Add(new DrawCall(what, new Vector2(rect.X, rect.Y), new Vector2(rect.Width, rect.Height), Vector2.One, color));
        }
    }

    public class MTexture
    {
        public string Path { get; }
        public int Width { get; }
        public int Height { get; }

        public MTexture(string path, int width, int height)
        {
            Path = path;
            Width = width;
            Height = height;
        }

        public void Draw(Vector2 position)
        {
            Draw(position, Vector2.Zero, Color.White, Vector2.One);
        }

        public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale)
        {
            Monocle.Draw.Calls.Add(new DrawCall(Path, position - origin * scale, new Vector2(Width * scale.X, Height * scale.Y), scale, color));
        }
    }

    public class Atlas
    {
        private readonly Dictionary<string, MTexture> textures = new Dictionary<string, MTexture>();

        /// <summary>
        /// Every PNG file below the folder, keyed by its path from there without the extension,
        /// with its size read from the file's header.
        /// </summary>
        public static Atlas FromDirectory(string directory)
        {
            var atlas = new Atlas();
            foreach (string file in Directory.GetFiles(directory, "*.png", SearchOption.AllDirectories))
            {
                string key = System.IO.Path.ChangeExtension(System.IO.Path.GetRelativePath(directory, file), null).Replace('\\', '/');
                byte[] header = new byte[24];
                using (var stream = File.OpenRead(file))
                {
                    stream.ReadExactly(header);
                }
                // The IHDR chunk follows the 8-byte signature: width and height, big-endian.
                int width = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16));
                int height = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20));
                atlas.textures[key] = new MTexture(key, width, height);
            }
            return atlas;
        }

        public bool Has(string id)
        {
            return textures.ContainsKey(id);
        }

        public MTexture this[string id] => textures[id];
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAttribute : Attribute
    {
        public bool Inherited;

        public TrackedAttribute(bool inherited = false)
        {
            Inherited = inherited;
        }
    }
}
