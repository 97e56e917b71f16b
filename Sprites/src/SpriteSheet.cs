/*
 * Holds a sheet's strip files and the named animations that index into them, and answers per-frame
 * questions by going from animation to frame to file. Frame sizes, drawing and pixel search all
 * resolve a frame through that chain, so an unknown animation, frame index or file name ends in a
 * dictionary or list lookup exception. LoadContent has to run first so that the strip textures
 * exist.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Sprites {
	public class SpriteSheet {
		public Dictionary<string, SpriteAnimation> animations; // animation name to frames of animation
		public Dictionary<string, SpriteFile> files; // file name to file

		public int Width(string animation, int frame) {
			return files[animations[animation].frames[frame].file].width;
		}
		public int Height(string animation, int frame) {
			return files[animations[animation].frames[frame].file].height;
		}

		/// <summary>
		/// A linear scan over the keys, giving the same answer as ContainsKey.
		/// </summary>
		public bool HasAnimation(string anim) {
			foreach (string key in animations.Keys)
				if (key == anim)
					return true;
			return false;
		}


		#region Construction
		public SpriteSheet() {
			animations = new Dictionary<string, SpriteAnimation>();
			files = new Dictionary<string, SpriteFile>();
		}
		#endregion
		
		#region Methods
		public Vector2? FindPixel(string animation, int frame, Color color) {
			// Scans the frame row by row; index i maps to (i % width, i / width). For example,
			// width 16 and i = 35 give (3,2).
			Color[] data = new Color[Width(animation, frame) * Height(animation, frame)];
			// The cut copy is a new texture, so it is disposed after reading, and the strip itself
			// is not read directly.
			using (Texture2D cut = GetAnimationFrame(animation, frame))
				cut.GetData<Color>(data);
			for (int i = 0; i < data.Length; i++)
				if (data[i] == color)
					return new Vector2(i % Width(animation, frame), (int)Math.Floor((float)i / Width(animation, frame)));
			return null;
		}

		/// <summary>
		/// aframe is the position within the animation and frame is the cell index within the
		/// strip; the returned texture is a new copy owned by the caller.
		/// </summary>
		public Texture2D GetAnimationFrame(string animation, int aframe) {
			SpriteFile file = files[animations[animation].frames[aframe].file];
			int frame = animations[animation].frames[aframe].id;
			return file.GetFrame(frame);
		}

		public int FrameCount(string animation) { return animations[animation].frames.Count; }

		public void LoadContent(ContentManager content) {
			foreach (SpriteFile file in files.Values)
				file.LoadContent(content);
		}

		public void Draw(SpriteBatch batch, Vector2 position, string file, int frame, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects) {
			// Only cells that start inside the strip are accepted. For example, a 64-pixel strip
			// with 16-pixel cells allows frames 0 to 3.
			if (!(frame * files[file].width < files[file].totalwidth && frame >= 0))
				throw new ArgumentOutOfRangeException("frame");
			
			// The frame is drawn straight from the strip, and the layer depth is always 0.9.
			batch.Draw(files[file].image, position,
			 files[file].GetFrameRectangle(frame), color, rotation, origin, scale, effects, 0.9f);
		}
		public void DrawNormal(SpriteBatch batch, Vector2 position, string file, int frame, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects) {
			if (!(frame * files[file].width < files[file].totalwidth && frame >= 0 && files[file].normal != null))
				throw new ArgumentOutOfRangeException("frame");
			
			// Unflipped frames are drawn straight from the normal map; a flip needs a cut copy.
			Texture2D normalMap = effects == SpriteEffects.None ? files[file].normal : files[file].GetFrameNormalMap(frame);
			// A cut copy already holds only the cell, so it is drawn whole with no source
			// rectangle.
			Rectangle? source = effects == SpriteEffects.None ? files[file].GetFrameRectangle(frame) : null;
			// The red channel of the normal is inverted for a horizontal flip and green for a
			// vertical one, and both for both.
			if ((effects & SpriteEffects.FlipHorizontally) != 0) {
				Color[] data = new Color[normalMap.Width * normalMap.Height];
				normalMap.GetData<Color>(data);
				for (int i = 0; i < data.Length; i++) {
					data[i].R = (byte)(255 - data[i].R);
				}
				normalMap.SetData<Color>(data);
			}
			if ((effects & SpriteEffects.FlipVertically) != 0) {
				Color[] data = new Color[normalMap.Width * normalMap.Height];
				normalMap.GetData<Color>(data);
				for (int i = 0; i < data.Length; i++) {
					data[i].G = (byte)(255 - data[i].G);
				}
				normalMap.SetData<Color>(data);
			}

			batch.Draw(normalMap, position,
			 source, color, rotation, origin, scale, effects, 0.9f);
		}
		#endregion

		#region Load/save
		/// <summary>
		/// Dictionary.Add throws on a duplicate name, so names must be unique within a sheet.
		/// </summary>
		public void AddAnimation(SpriteAnimation animation) { animations.Add(animation.name, animation); }
		public void AddFile(SpriteFile file) { files.Add(file.name, file); }
		#endregion
	}
}
