using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace LimboExample
{
    /// <summary>
    /// The example's own plain kinds, so that a zone's lists can pick one by its full type name.
    /// Each is an 8x8 hitbox that draws itself as a filled square of its colour.
    /// </summary>
    public abstract class PlainEntity : Entity
    {
        private readonly Color color;

        protected PlainEntity(EntityData data, Vector2 offset, Color color)
            : base(data.Position + offset)
        {
            this.color = color;
            Collider = new Hitbox(8, 8);
        }

        public override void Render()
        {
            Draw.Rect(Collider.Bounds, color);
        }
    }

    [CustomEntity("example/crate")]
    public class Crate : PlainEntity
    {
        public Crate(EntityData data, Vector2 offset)
            : base(data, offset, Color.SaddleBrown)
        {
        }
    }

    [CustomEntity("example/barrel")]
    public class Barrel : PlainEntity
    {
        public Barrel(EntityData data, Vector2 offset)
            : base(data, offset, Color.SteelBlue)
        {
        }
    }
}
