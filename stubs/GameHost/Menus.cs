// Stand-in for the game's menu base classes, its small font and its drawing, with the real MonoGame
// types. The font is baked at start from DejaVu Sans so text measures as text; textures (the font's,
// the 1x1 fill rectangles, the blank cursor and item sprites) exist only once a graphics device does.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StbTrueTypeSharp;

namespace StardewValley.Menus
{
    public class ClickableComponent
    {
        public Rectangle bounds;
        public string name;
        public int myID = -500, leftNeighborID = -1, rightNeighborID = -1, upNeighborID = -1, downNeighborID = -1;
        public ClickableComponent(Rectangle bounds, string name) { this.bounds = bounds; this.name = name; }
        public bool containsPoint(int x, int y) => bounds.Contains(x, y);
    }

    public class ClickableTextureComponent : ClickableComponent
    {
        public ClickableTextureComponent(Rectangle bounds, string name) : base(bounds, name) { }

        /// <summary>The close button: a red square with a white cross (the cursor art is missing).</summary>
        public void draw(SpriteBatch b)
        {
            b.Draw(Game1.staminaRect, bounds, new Color(178, 34, 34));
            for (int i = 8; i < bounds.Width - 8; i++)
            {
                b.Draw(Game1.staminaRect, new Rectangle(bounds.X + i, bounds.Y + i, 3, 3), Color.White);
                b.Draw(Game1.staminaRect, new Rectangle(bounds.Right - i - 3, bounds.Y + i, 3, 3), Color.White);
            }
        }
    }

    public class CharacterCustomization { }

    public abstract class IClickableMenu
    {
        public int xPositionOnScreen, yPositionOnScreen, width, height;
        public ClickableTextureComponent? upperRightCloseButton;
        public List<ClickableComponent> allClickableComponents = new();
        public ClickableComponent? currentlySnappedComponent;

        protected IClickableMenu(int x, int y, int width, int height, bool showUpperRightCloseButton = false)
        {
            (xPositionOnScreen, yPositionOnScreen, this.width, this.height) = (x, y, width, height);
            if (showUpperRightCloseButton)
                initializeUpperRightCloseButton();
        }

        public void initializeUpperRightCloseButton()
            => upperRightCloseButton = new ClickableTextureComponent(new Rectangle(xPositionOnScreen + width - 36, yPositionOnScreen - 8, 48, 48), "close");

        public virtual void gameWindowSizeChanged(Rectangle oldBounds, Rectangle newBounds) { }
        public virtual void receiveLeftClick(int x, int y, bool playSound = true) { }
        public virtual void receiveScrollWheelAction(int direction) { }

        /// <summary>B closes the menu; other buttons do nothing here.</summary>
        public virtual void receiveGamePadButton(Buttons b)
        {
            if (b == Buttons.B)
                exitThisMenu();
        }

        public virtual void snapToDefaultClickableComponent() { }

        public void snapCursorToCurrentSnappedComponent()
        {
            if (currentlySnappedComponent is { } component)
                Game1.setMousePosition(component.bounds.Center.X, component.bounds.Center.Y);
        }

        /// <summary>
        /// Here this only plays the sound and clears the active menu; the game's version also runs
        /// cleanupBeforeExit and the menu's exitFunction.
        /// </summary>
        public void exitThisMenu(bool playSound = true)
        {
            if (playSound)
                Game1.playSound("bigDeSelect");
            if (Game1.activeClickableMenu == this)
                Game1.activeClickableMenu = null;
        }

        public virtual void draw(SpriteBatch b) { }

        /// <summary>The pointer: a small dark square at the mouse position.</summary>
        public void drawMouse(SpriteBatch b) => b.Draw(Game1.staminaRect, new Rectangle(Game1.getMouseX(), Game1.getMouseY(), 8, 8), Color.Black);
    }
}

namespace StardewValley
{
    internal static class FontBaker
    {
        private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        private const int First = 32, Count = 95 + 96, ExtraFirst = 0x2010, ExtraCount = 24, AtlasSize = 512;
        private const float PixelHeight = 22f;
        private static byte[]? atlas;
        private static StbTrueType.stbtt_bakedchar[]? glyphs;

        /// <summary>Bakes printable ASCII and Latin-1 at 22 px; the texture is added once a device exists.</summary>
        internal static SpriteFont BakeSmallFont(GraphicsDevice? device = null)
        {
            if (atlas is null)
            {
                byte[] ttf = File.ReadAllBytes(FontFile);
                atlas = new byte[AtlasSize * AtlasSize];
                glyphs = new StbTrueType.stbtt_bakedchar[Count];
                StbTrueType.stbtt_BakeFontBitmap(ttf, 0, PixelHeight, atlas, AtlasSize, AtlasSize, First, Count, glyphs);
                // Punctuation from U+2010 (dashes, quotes, ellipsis) goes in the atlas's last rows.
                byte[] extra = new byte[AtlasSize * 64];
                var extraGlyphs = new StbTrueType.stbtt_bakedchar[ExtraCount];
                StbTrueType.stbtt_BakeFontBitmap(ttf, 0, PixelHeight, extra, AtlasSize, 64, ExtraFirst, ExtraCount, extraGlyphs);
                Array.Copy(extra, 0, atlas, AtlasSize * (AtlasSize - 64), extra.Length);
                glyphs = glyphs.Concat(extraGlyphs.Select(g => { g.y0 += AtlasSize - 64; g.y1 += AtlasSize - 64; return g; })).ToArray();
            }
            Texture2D? texture = null;
            if (device is not null)
            {
                texture = new Texture2D(device, AtlasSize, AtlasSize);
                texture.SetData(atlas.Select(alpha => new Color(alpha, alpha, alpha, alpha)).ToArray());
            }
            var bounds = new List<Rectangle>();
            var cropping = new List<Rectangle>();
            var characters = new List<char>();
            var kerning = new List<Vector3>();
            int ascent = (int)Math.Round(PixelHeight * 0.8f);
            for (int i = 0; i < glyphs!.Length; i++)
            {
                var g = glyphs[i];
                characters.Add((char)(i < Count ? First + i : ExtraFirst + i - Count));
                bounds.Add(new Rectangle(g.x0, g.y0, g.x1 - g.x0, g.y1 - g.y0));
                cropping.Add(new Rectangle((int)Math.Round(g.xoff), ascent + (int)Math.Round(g.yoff), g.x1 - g.x0, g.y1 - g.y0));
                kerning.Add(new Vector3(0, g.xadvance, 0));
            }
            // Characters 127-159 are not printable; they are baked but never drawn.
            return new SpriteFont(texture!, bounds, cropping, characters, (int)PixelHeight + 4, 0, kerning, '?');
        }
    }

    /// <summary>The graphics device, made only when the host draws (it needs a display, e.g. xvfb-run).</summary>
    public static class GraphicsHost
    {
        private static Game? game;
        internal static SpriteBatch Batch = null!;
        private static Texture2D? itemSprite;
        internal static Texture2D ItemSprite => itemSprite!;

        /// <summary>Draws the active menu once into a PNG of the UI viewport's size.</summary>
        public static void DrawMenuToPng(string path)
        {
            EnsureDevice();
            GraphicsDevice device = Game1.graphicsDevice!;
            using var target = new RenderTarget2D(device, Game1.uiViewport.Width, Game1.uiViewport.Height);
            device.SetRenderTarget(target);
            device.Clear(new Color(60, 90, 60));
            Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            Game1.activeClickableMenu?.draw(Batch);
            Batch.End();
            device.SetRenderTarget(null);
            using var stream = File.Create(path);
            target.SaveAsPng(stream, target.Width, target.Height);
        }

        private static void EnsureDevice()
        {
            if (Game1.graphicsDevice is not null)
                return;
            game = new Game();
            var manager = new GraphicsDeviceManager(game);
            ((IGraphicsDeviceManager)manager).CreateDevice();
            GraphicsDevice device = game.GraphicsDevice;
            Game1.graphicsDevice = device;
            Batch = new SpriteBatch(device);
            Game1.smallFont = FontBaker.BakeSmallFont(device);
            Game1.fadeToBlackRect = Solid(device, 1, Color.White);
            Game1.staminaRect = Solid(device, 1, Color.White);
            Game1.mouseCursors = Solid(device, 16, new Color(200, 200, 200));
            itemSprite = Solid(device, 16, new Color(235, 235, 235));
        }

        private static Texture2D Solid(GraphicsDevice device, int size, Color color)
        {
            var texture = new Texture2D(device, size, size);
            texture.SetData(Enumerable.Repeat(color, size * size).ToArray());
            return texture;
        }
    }
}
