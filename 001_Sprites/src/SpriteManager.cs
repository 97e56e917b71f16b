using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Sprites {
	/// <summary>
	/// Every constructed sprite registers itself here, so Update steps all live sprites once per
	/// game tick.
	/// </summary>
	public static class SpriteManager {
		static List<Sprite> sprites;

		static SpriteManager() {
			sprites = new List<Sprite>();
		}

		public static void AddSprite(Sprite sprite) {
			sprites.Add(sprite);
		}

		public static void RemoveSprite(Sprite sprite) {
			sprites.Remove(sprite);
		}

		public static void Update(GameTime gameTime) {
			// Adding or removing a sprite during this loop would throw, because the list cannot
			// change while enumerated.
			foreach (Sprite sprite in sprites) {
				sprite.Update(gameTime);
			}
		}
	}
}
