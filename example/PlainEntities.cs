using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace LimboExample
{
    /// <summary>
    /// Two plain kinds of the example's own, so that a zone's lists can pick one by its full type
    /// name. Each is an 8x8 hitbox that draws itself as a filled square.
    /// </summary>
    [CustomEntity("example/crate")]
    public class Crate : Entity
    {
        public Crate(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            Collider = new Hitbox(8, 8);
        }

        public override void Render()
        {
            Draw.Rect(Collider.Bounds, Color.SaddleBrown);
        }
    }

    [CustomEntity("example/barrel")]
    public class Barrel : Entity
    {
        public Barrel(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            Collider = new Hitbox(8, 8);
        }

        public override void Render()
        {
            Draw.Rect(Collider.Bounds, Color.SteelBlue);
        }
    }
}
