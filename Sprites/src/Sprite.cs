/*
 * Plays one animation of a sprite sheet on a single instance. It keeps the current animation name,
 * the frame index and the time left on that frame, and advances them in Update, which the sprite
 * manager calls on every tick for each sprite it holds. Construction registers the instance and
 * leaves it paused on frame 0 of the first animation that the sheet's dictionary enumerates.
 * Drawing and pixel lookups pass the current animation and frame on to the sheet, and shift the
 * position so that frames of other sizes stay centred on the first frame's size.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Sprites {
	public class Sprite {
		#region Events
		/// <summary>
		/// Raised with the old and new index when playback moves to a different frame, but not when
		/// a non-looping animation stops on its last frame.
		/// </summary>
		public delegate void FrameChangedDelegate(int lastFrame, int newFrame);
		
		public event FrameChangedDelegate FrameChanged;
		#endregion

		#region Public fields
		private SpriteSheet type;

		public Vector2 position;
		/// <summary>
		/// Index into the current animation's frame list; SetFrame changes it and also stops
		/// playback.
		/// </summary>
		public int frame;
		
		public int Width { get { return type.Width(animation, frame); } }
		public int Height { get { return type.Height(animation, frame); } }

		public bool HasAnimation(string anim) { return type.HasAnimation(anim); }
		#endregion

		#region Private fields
		/// <summary>
		/// Time left before the current frame advances.
		/// </summary>
		private TimeSpan thisFrame;
		/// <summary>
		/// Total duration asked for by the timed PlayAnimation; null means each frame keeps its own
		/// length.
		/// </summary>
		private TimeSpan? animationLength;
		/// <summary>
		/// Size of the first frame at construction; later frames are centred against it.
		/// </summary>
		private Vector2 rootSize;

		#region Properties
		public string animation { get; private set; }
		public bool isPlaying { get; private set; }
		public bool isLooping { get; private set; }

		private Vector2 sizeChangeCompensation {
			get {
				// Half the size difference, plus the file's offset. For example, a root of 32x32,
				// a current frame of 16x16 and a zero offset give (8,8).
				return (rootSize - new Vector2(Width, Height)) / 2 +
				 type.files[type.animations[animation].frames[frame].file].centeringOffset;
			}
		}
		#endregion
		#endregion
		
		public Sprite(SpriteSheet type) {
			this.type = type;
			// Takes the first key the dictionary enumerates; a sheet with no animations throws
			// here.
			SetFrame(type.animations.Keys.ElementAt(0), 0);
			rootSize = new Vector2(Width, Height);
			Stop();
			SpriteManager.AddSprite(this);
		}
		public Sprite(SpriteSheet type, Vector2 position) {
			this.type = type;
			this.position = position;
			SetFrame(type.animations.Keys.ElementAt(0), 0);
			rootSize = new Vector2(Width, Height);
			Stop();
			SpriteManager.AddSprite(this);
		}
		/// <summary>
		/// The manager holds sprites weakly, so this finalizer runs once the game drops the sprite.
		/// </summary>
		~Sprite() {
			SpriteManager.RemoveSprite(this);
		}

		/// <summary>
		/// Also clears looping and any requested duration, so Loop has to be called again after
		/// each play.
		/// </summary>
		public void Stop() {
			thisFrame = TimeSpan.Zero;
			isPlaying = false;
			animationLength = null;
			isLooping = false;
		}
		/// <summary>
		/// Call this after PlayAnimation, since every play starts with Stop, which clears this
		/// flag.
		/// </summary>
		public void Loop() {
			isLooping = true;
		}

		public void Update(GameTime gameTime) {
			if (isPlaying) {
				// While more time remains than has passed, only the countdown shrinks; at most one
				// frame advances per call.
				if (thisFrame > gameTime.ElapsedGameTime)
					thisFrame -= gameTime.ElapsedGameTime;
				else {
					int last = frame;
					frame++;

					// Past the end, a looping animation wraps to 0; otherwise it stays on the last
					// frame and stops, and the event is not raised.
					if (frame >= type.animations[animation].frames.Count) {
						if (isLooping)
							frame = 0;
						else {
							frame = type.animations[animation].frames.Count - 1;
							Stop();
							return;
						}
					}
					
					if (FrameChanged != null && last !=  frame)
						FrameChanged.Invoke(last, frame);

					// Carries the overshoot into the next frame. For example, with 10ms left, 16ms
					// elapsed and a 100ms next frame, 94ms remain.
					thisFrame = FrameLength() - (gameTime.ElapsedGameTime - thisFrame);
				}
			}
		}
		/// <summary>
		/// The current frame's length, scaled so that the whole animation takes the length given to
		/// PlayAnimation while one is set.
		/// </summary>
		private TimeSpan FrameLength() {
			TimeSpan length = type.animations[animation].frames[frame].length;
			if (animationLength.HasValue)
				return length * (animationLength.Value / type.animations[animation].Length);
			return length;
		}

		public void SetFrame(string animation, int frame) {
			this.animation = animation;
			this.frame = frame;
			Stop();
		}
		public void PlayAnimation(string animation) {
			// An unknown name is ignored here, while the timed overload throws when it looks the
			// name up.
			if (!type.animations.ContainsKey(animation))
				return;
			Stop();
			isPlaying = true;
			this.animation = animation;
			animationLength = null;
			frame = 0;
			thisFrame = type.animations[animation].frames[frame].length;
		}
		public void PlayAnimation(string animation, TimeSpan length) {
			Stop();
			this.animation = animation;
			// Set after Stop, which clears it, and before FrameLength scales the first frame.
			animationLength = length;
			frame = 0;
			isPlaying = true;
			thisFrame = FrameLength();
		}

		public void Draw(SpriteBatch batch, Vector2 position, Color color, float rotation, Vector2 origin, float scale) {
			// The centring shift is multiplied by scale so it grows with the drawn size.
			type.Draw(batch, position + sizeChangeCompensation * scale, type.animations[animation].frames[frame].file,
			 type.animations[animation].frames[frame].id, color, rotation, origin,
			 scale, SpriteEffects.None);
		}
		public void Draw(SpriteBatch batch, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects) {
			type.Draw(batch, position + sizeChangeCompensation * scale, type.animations[animation].frames[frame].file,
			 type.animations[animation].frames[frame].id, color, rotation, origin,
			 scale, effects);
		}
		/// <summary>
		/// Draws at the sprite's own position field.
		/// </summary>
		public void Draw(SpriteBatch batch, Color color, float rotation, Vector2 origin, float scale) {
			type.Draw(batch, position + sizeChangeCompensation * scale, type.animations[animation].frames[frame].file,
			 type.animations[animation].frames[frame].id, color, rotation, origin,
			 scale, SpriteEffects.None);
		}
		/// <summary>
		/// Draws the frame's normal map; the sheet throws if the file has none.
		/// </summary>
		public void DrawNormal(SpriteBatch batch, Color color, float rotation, Vector2 origin, float scale) {
			type.DrawNormal(batch, position + sizeChangeCompensation * scale, type.animations[animation].frames[frame].file,
			 type.animations[animation].frames[frame].id, color, rotation, origin,
			 scale, SpriteEffects.None);
		}

		/// <summary>
		/// Returns the frame-local coordinates of the first pixel that exactly matches, or null if
		/// none does.
		/// </summary>
		public Vector2? FindPixel(Color color) {
			return type.FindPixel(animation, frame, color);
		}
	}
}
