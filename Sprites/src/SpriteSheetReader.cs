/*
 * Builds a sprite sheet from content. It reads a counted list of files, each as name, normal name,
 * cell width, cell height and x and y offsets, then a counted list of animations, each a name and
 * its counted frames as id, milliseconds and file. Textures are not loaded here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Sprites {
	public class SpriteSheetReader : ContentTypeReader<SpriteSheet> {
		protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance) {
			SpriteSheet sheet = new SpriteSheet();
			
			int numFiles = input.ReadInt32();
			for (int i = 0; i < numFiles; i++) {
				sheet.AddFile(new SpriteFile(input.ReadString(), input.ReadString(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
			}

			int numAnims = input.ReadInt32();
			for (int i = 0; i < numAnims; i++) {
				SpriteAnimation animation = new SpriteAnimation(input.ReadString());

				int numFrames = input.ReadInt32();
				for (int j = 0; j < numFrames; j++) {
					animation.AddFrame(new Frame(input.ReadInt32(), input.ReadInt32(), input.ReadString()));
				}

				sheet.AddAnimation(animation);
			}

			return sheet;
		}
	}
}
