/*
 * Draws a nine-slice frame over a SwitchLimbo zone. The constructor loads nine tiles into a 3x3
 * grid. Render reads the zone's collider bounds and passes them to RenderExtendedTexture, which
 * draws the corners at natural size and tiles the edge and centre pieces between them, squashing
 * the last tile of each run so it ends flush with the inner corner edge. Inside a Level, nothing
 * is drawn unless the room is an editor room.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.limboObjects.Entities
{
    /// <summary>
    /// Renderizador que desenha as bordas graficas da área do SwitchLimbo
    /// </summary>
    [Tracked(false)]
    public class SwitchLimboRenderer : Entity
    {
        /// <summary>
        /// Read on every Render, so the frame follows the zone's collider bounds as they are at
        /// draw time.
        /// </summary>
        private readonly SwitchLimbo switchLimbo;
        /// <summary>
        /// Indexed [column, row]: [0,0] is the top-left corner, [1,0] the top edge, [1,1] the
        /// interior tile and [2,2] the bottom-right corner.
        /// </summary>
        private MTexture[,] textures;
        
        public SwitchLimboRenderer(SwitchLimbo switchLimbo)
        {
            this.switchLimbo = switchLimbo;
            Depth = -1000001; // Renderiza à frente do próprio SwitchLimbo
            
            LoadTextures();
        }
        
        private void LoadTextures()
        {
            // Carrega a textura 3x3 do caminho objects/limboObjects/switchLimbo
            textures = new MTexture[3, 3];
            
            string basePath = "objects/limboObjects/switchLimbo/area";
            
            // Carrega as 9 partes da textura
            for (int i = 0; i < 9; i++)
            {
                // Row-major mapping: column is i % 3 and row is i / 3, so i=0 goes to [0,0], i=4
                // to [1,1] and i=8 to [2,2].
                int x = i % 3;
                int y = i / 3;
                
                // Names are numbered from 1, giving area1 through area9.
                string texturePath = basePath + (i + 1);
                // Only textures the game atlas contains are stored.
                if (GFX.Game.Has(texturePath))
                {
                    textures[x, y] = GFX.Game[texturePath];
                }
            }
        }
        
        /// <summary>
        /// Verifica se o level atual é um editor (levels lvl_editor-* do level set Celeste)
        /// </summary>
        private bool IsInEditor(Level level)
        {
            // The same test as in SwitchLimbo: the level set must be exactly "Celeste" and the
            // room name must start with lvl_editor-.
            return level.Session.Area.GetLevelSet() == "Celeste" && level.Session.Level.StartsWith("lvl_editor-");
        }
        
        public override void Render()
        {
            // Renderiza a textura apenas no editor
            if (Scene is Level level && !IsInEditor(level)) return;
            
            // A scene that is not a Level is not stopped by the check above and still draws; this
            // line returns only when the zone or its collider is absent.
            if (switchLimbo?.Collider == null) return;
            
            // Dimensões da área do SwitchLimbo
            Rectangle bounds = switchLimbo.Collider.Bounds;
            
            // Renderiza a textura estendida
            RenderExtendedTexture(bounds);
        }
        
        /// <summary>
        /// Worked example for a 36-pixel-wide zone with 8-pixel corners and an 8-pixel edge tile: x
        /// takes the values 8, 16 and 24. The tile at 24 would reach 32, past the limit of 36 - 8 =
        /// 28, so its scale becomes (28 - 24) / 8 = 0.5.
        /// </summary>
        private void RenderExtendedTexture(Rectangle bounds)
        {
            // Cantos (não escalados)
            // Canto superior esquerdo (0,0)
            textures[0, 0].Draw(new Vector2(bounds.Left, bounds.Top));
            
            // Canto superior direito (2,0)
            textures[2, 0].Draw(new Vector2(bounds.Right - textures[2, 0].Width, bounds.Top));
            
            // Canto inferior esquerdo (0,2)
            textures[0, 2].Draw(new Vector2(bounds.Left, bounds.Bottom - textures[0, 2].Height));
            
            // Canto inferior direito (2,2)
            textures[2, 2].Draw(new Vector2(bounds.Right - textures[2, 2].Width, bounds.Bottom - textures[2, 2].Height));
            
            // Lados
            int leftEdgeWidth = textures[0, 0].Width;
            // The insets come from the corner textures rather than the edge tiles, so each edge
            // run starts and stops flush with the corners.
            int rightEdgeWidth = textures[2, 0].Width;
            int topEdgeHeight = textures[0, 0].Height;
            int bottomEdgeHeight = textures[0, 2].Height;
            
            // Borda superior
            for (int x = bounds.Left + leftEdgeWidth; x < bounds.Right - rightEdgeWidth; x += textures[1, 0].Width)
            {
                float scaleX = 1f;
                // Only the last tile of a run can cross the limit, because each step advances x by
                // one full tile width.
                if (x + textures[1, 0].Width > bounds.Right - rightEdgeWidth)
                {
                    scaleX = (float)(bounds.Right - rightEdgeWidth - x) / textures[1, 0].Width;
                }
                
                textures[1, 0].Draw(new Vector2(x, bounds.Top), Vector2.Zero, Color.White, new Vector2(scaleX, 1f));
            }
            
            // Borda inferior
            for (int x = bounds.Left + leftEdgeWidth; x < bounds.Right - rightEdgeWidth; x += textures[1, 2].Width)
            {
                float scaleX = 1f;
                if (x + textures[1, 2].Width > bounds.Right - rightEdgeWidth)
                {
                    scaleX = (float)(bounds.Right - rightEdgeWidth - x) / textures[1, 2].Width;
                }
                
                // Each tile is lifted by its own height, so its lower edge sits on bounds.Bottom.
                textures[1, 2].Draw(new Vector2(x, bounds.Bottom - textures[1, 2].Height), Vector2.Zero, Color.White, new Vector2(scaleX, 1f));
            }
            
            // Borda esquerda
            for (int y = bounds.Top + topEdgeHeight; y < bounds.Bottom - bottomEdgeHeight; y += textures[0, 1].Height)
            {
                // The vertical runs mirror the horizontal ones, shrinking only the height of the
                // final tile.
                float scaleY = 1f;
                if (y + textures[0, 1].Height > bounds.Bottom - bottomEdgeHeight)
                {
                    scaleY = (float)(bounds.Bottom - bottomEdgeHeight - y) / textures[0, 1].Height;
                }
                
                textures[0, 1].Draw(new Vector2(bounds.Left, y), Vector2.Zero, Color.White, new Vector2(1f, scaleY));
            }
            
            // Borda direita
            for (int y = bounds.Top + topEdgeHeight; y < bounds.Bottom - bottomEdgeHeight; y += textures[2, 1].Height)
            {
                float scaleY = 1f;
                if (y + textures[2, 1].Height > bounds.Bottom - bottomEdgeHeight)
                {
                    scaleY = (float)(bounds.Bottom - bottomEdgeHeight - y) / textures[2, 1].Height;
                }
                
                textures[2, 1].Draw(new Vector2(bounds.Right - textures[2, 1].Width, y), Vector2.Zero, Color.White, new Vector2(1f, scaleY));
            }
            
            // Parte interior
            for (int x = bounds.Left + leftEdgeWidth; x < bounds.Right - rightEdgeWidth; x += textures[1, 1].Width)
            {
                // The interior fills column by column, and the tile in the last column and last
                // row can be shrunk on both axes.
                for (int y = bounds.Top + topEdgeHeight; y < bounds.Bottom - bottomEdgeHeight; y += textures[1, 1].Height)
                {
                    float scaleX = 1f;
                    float scaleY = 1f;
                    
                    // Verifica se é a última coluna/linha
                    if (x + textures[1, 1].Width > bounds.Right - rightEdgeWidth)
                    {
                        scaleX = (float)(bounds.Right - rightEdgeWidth - x) / textures[1, 1].Width;
                    }
                    
                    if (y + textures[1, 1].Height > bounds.Bottom - bottomEdgeHeight)
                    {
                        scaleY = (float)(bounds.Bottom - bottomEdgeHeight - y) / textures[1, 1].Height;
                    }
                    
                    textures[1, 1].Draw(new Vector2(x, y), Vector2.Zero, Color.White, new Vector2(scaleX, scaleY));
                }
            }
        }
    }
}
