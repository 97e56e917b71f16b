using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Sprites {
	/// <summary>
	/// Every constructed sprite registers itself here, so Update steps all live sprites once per
	/// game tick. Sprites are held weakly, so one that the game drops is collected and its
	/// finalizer, on the finalizer thread, takes it out; the lock keeps that apart from Update.
	/// </summary>
	public static class SpriteManager {
		static List<WeakReference<Sprite>> sprites;

		static SpriteManager() {
			sprites = new List<WeakReference<Sprite>>();
		}

		public static void AddSprite(Sprite sprite) {
			lock (sprites)
				sprites.Add(new WeakReference<Sprite>(sprite));
		}

		public static void RemoveSprite(Sprite sprite) {
			// A finalized sprite's reference is already empty, so empty references go as well.
			lock (sprites)
				sprites.RemoveAll(reference => !reference.TryGetTarget(out Sprite target) || target == sprite);
		}

		public static void Update(GameTime gameTime) {
			// Adding or removing a sprite during this loop would throw, because the list cannot
			// change while enumerated.
			lock (sprites)
				foreach (WeakReference<Sprite> reference in sprites) {
					if (reference.TryGetTarget(out Sprite sprite))
						sprite.Update(gameTime);
				}
		}
	}
}
