/*
 * Describes one strip texture whose cells, each width by height, sit side by side from the left
 * edge, plus an optional normal map with the same layout. LoadContent must run before any cell is
 * read or drawn, because the textures are loaded only there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Sprites {
	/// <summary>
	/// Holds information about a sprite
	/// </summary>
	public class SpriteFile {
		#region Public fields
		public Texture2D image, normal;

		public string name, normalName;

		/// <summary>
		/// The width of each frame
		/// </summary>
		public int width, height;

		/// <summary>
		/// Added to a sprite's centring shift for every frame drawn from this file.
		/// </summary>
		public Vector2 centeringOffset;
		
		public int totalwidth { get { return image.Width; } }
		public int totalheight { get { return image.Height; } }
		#endregion

		public SpriteFile(string name, string normal, int width, int height, int offx, int offy) {
			this.name = name;
			normalName = normal;
			this.width = width;
			this.height = height;

			centeringOffset = new Vector2(offx, offy);
		}

		public void LoadContent(ContentManager content) {
			image = content.Load<Texture2D>(name);
			// The normal map is loaded only when a normal name was given; otherwise normal stays
			// null.
			if (normalName != "")
				normal = content.Load<Texture2D>(normalName);
		}
		
		public Texture2D GetFrame(int frame) { return GetFrame(image, frame); }
		public Texture2D GetFrameNormalMap(int frame) { return GetFrame(normal, frame); }
		/// <summary>
		/// Cell n starts at x = n * width on the top row. For example, frame 3 with width 16 gives
		/// (48,0,16,16).
		/// </summary>
		public Rectangle GetFrameRectangle(int frame) { return new Rectangle(frame * width, 0, width, height); }

		/// <summary>
		/// Copies one cell's pixels into a new cell-sized texture, which the caller owns and should
		/// dispose.
		/// </summary>
		private Texture2D GetFrame(Texture2D image, int frame) {
			Color[] data = new Color[width * height];
			image.GetData<Color>(0, GetFrameRectangle(frame), data, 0, data.Length);
			Texture2D ret = new Texture2D(image.GraphicsDevice, width, height);
			ret.SetData<Color>(data);
			return ret;
		}
	}
}
