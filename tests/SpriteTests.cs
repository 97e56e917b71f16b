/*
 * Exercises Sprite, SpriteSheet and SpriteManager against the fixture's built sheet: frame timing,
 * the FrameChanged event, looping and stretched lengths, and drawing read back from the fixture's
 * 16x16 render target. Tick feeds a chosen elapsed time, and anything touching textures goes
 * through fixture.Run or Render so it executes on the device's thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sprites;
using Xunit;

namespace Tests {
	[Collection("Game")]
	public class SpriteTests {
		readonly GameFixture fixture;

		public SpriteTests(GameFixture fixture) { this.fixture = fixture; }

		/// <summary>
		/// Only the elapsed part is set; total time stays zero, so the tests step sprites by exact
		/// millisecond amounts.
		/// </summary>
		static GameTime Tick(int milliseconds) { return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)); }

		// The sheet's first animation, walk, has frames of 100, 100 and 50 ms.
		Sprite Walker() { return new Sprite(fixture.Content().Load<SpriteSheet>("sheet")); }

		[Fact]
		public void LoadContentLoadsStripsAndNormalMaps() {
			SpriteSheet sheet = fixture.LoadWithTextures();

			// Strips hold their frames side by side: 8 is two 4-wide frames of big, and small's 4
			// is two 2-wide frames.
			Assert.Equal((8, 4), (sheet.files["big"].totalwidth, sheet.files["big"].totalheight));
			Assert.Equal((8, 4), (sheet.files["big"].normal.Width, sheet.files["big"].normal.Height));
			Assert.Equal((4, 2), (sheet.files["small"].totalwidth, sheet.files["small"].totalheight));
			Assert.Null(sheet.files["small"].normal);
		}

		[Fact]
		public void UpdateStepsFramesByTheirLengthsAndStopsOnTheLast() {
			Sprite sprite = Walker();
			List<(int, int)> changes = new List<(int, int)>();
			sprite.FrameChanged += (last, next) => changes.Add((last, next));

			sprite.PlayAnimation("walk");
			sprite.Update(Tick(90));
			sprite.Update(Tick(16));
			Assert.Equal(1, sprite.frame);
			// 10 ms were left of the first frame, so 6 came off the second: 94 ms remain.
			sprite.Update(Tick(93));
			Assert.Equal(1, sprite.frame);
			// The 93 ms left 1 of those 94, so this single millisecond ends the second frame.
			sprite.Update(Tick(1));
			Assert.Equal(2, sprite.frame);
			sprite.Update(Tick(50));
			// Without Loop the sprite stays on the last frame and stops, and stopping raises no
			// FrameChanged.
			Assert.Equal((2, false), (sprite.frame, sprite.isPlaying));
			Assert.Equal(new[] { (0, 1), (1, 2) }, changes);
		}

		[Fact]
		public void LoopedAnimationWraps() {
			Sprite sprite = Walker();
			List<(int, int)> changes = new List<(int, int)>();
			sprite.FrameChanged += (last, next) => changes.Add((last, next));

			sprite.PlayAnimation("walk");
			sprite.Loop();
			sprite.Update(Tick(100));
			sprite.Update(Tick(100));
			// 100 + 100 + 50 ms finish all three frames, so looping wraps to frame 0 and reports
			// the change as (2, 0).
			sprite.Update(Tick(50));
			Assert.Equal((0, true), (sprite.frame, sprite.isPlaying));
			Assert.Equal((2, 0), changes[2]);
		}

		[Fact]
		public void SetFrameStopsAndUnknownAnimationIsIgnored() {
			Sprite sprite = Walker();

			sprite.PlayAnimation("walk");
			sprite.PlayAnimation("run");
			Assert.Equal(("walk", true), (sprite.animation, sprite.isPlaying));
			sprite.SetFrame("walk", 1);
			// SetFrame stopped playback, so even a 1000 ms tick leaves frame 1 in place.
			sprite.Update(Tick(1000));
			Assert.Equal((1, false), (sprite.frame, sprite.isPlaying));
		}

		[Fact]
		public void SpriteManagerStepsEverySprite() {
			Sprite first = Walker(), second = Walker();

			first.PlayAnimation("walk");
			second.PlayAnimation("walk");
			// Neither sprite is passed to the manager; creating and playing them is enough for
			// this static update to step both.
			SpriteManager.Update(Tick(100));
			Assert.Equal((1, 1), (first.frame, second.frame));

			int changes = 0;
			DropPlayingWalker(() => changes++);
			// Once the dropped sprite is collected, the next update must not raise its event, so
			// the manager keeps no unreferenced sprite alive.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			SpriteManager.Update(Tick(100));
			Assert.Equal(0, changes);
		}

		/// <summary>
		/// Without inlining, the sprite is a local of this frame only and becomes unreachable when
		/// the call returns.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void DropPlayingWalker(Action changed) {
			Sprite sprite = Walker();
			sprite.FrameChanged += (last, next) => changed();
			sprite.PlayAnimation("walk");
		}

		[Fact]
		public void PlayAnimationOverALengthScalesItsFrames() {
			Sprite sprite = Walker();

			// Over 500 ms, walk's frames last 200, 200 and 100 ms.
			sprite.PlayAnimation("walk", TimeSpan.FromMilliseconds(500));
			sprite.Update(Tick(199));
			Assert.Equal(0, sprite.frame);
			sprite.Update(Tick(1));
			sprite.Update(Tick(199));
			Assert.Equal(1, sprite.frame);
			sprite.Update(Tick(1));
			sprite.Update(Tick(99));
			Assert.Equal((2, true), (sprite.frame, sprite.isPlaying));
			sprite.Update(Tick(1));
			Assert.False(sprite.isPlaying);
		}

		[Fact]
		public void DrawPlacesTheFrameWithSizeCompensation() {
			Sprite sprite = new Sprite(fixture.LoadWithTextures(), new Vector2(3, 3));

			// small's frame 1 is yellow with white at (1, 0). Against big's 4x4 first frame it moves
			// by ((4, 4) - (2, 2)) / 2 plus the offset (1, 0), times the scale 2: it lands at (7, 5).
			sprite.SetFrame("walk", 2);
			Color[] pixels = fixture.Render(batch => sprite.Draw(batch, Color.White, 0, Vector2.Zero, 2));
			// Scale 2 turns the 2x2 frame into a 4x4 block over x 7-10 and y 5-8; its white texel
			// (1, 0) covers x 9-10, y 5-6.
			Color[] expected = new Color[16 * 16];
			for (int y = 5; y < 9; y++)
				for (int x = 7; x < 11; x++)
					expected[y * 16 + x] = x >= 9 && y < 7 ? Color.White : Color.Yellow;
			Assert.Equal(expected, pixels);

			sprite.SetFrame("bad", 0);
			// small has two frames, so id 2 is out of range; the throw has to come before the null
			// batch is used.
			Assert.Throws<ArgumentOutOfRangeException>(() => sprite.Draw(null, Color.White, 0, Vector2.Zero, 1));
		}

		[Fact]
		public void DrawingTakesFramesStraightFromTheLoadedStrips() {
			SpriteSheet sheet = fixture.LoadWithTextures();
			Sprite sprite = new Sprite(sheet);

			fixture.Run(() => {
				GraphicsDevice device = sheet.files["big"].image.GraphicsDevice;
				using (SpriteBatch batch = new SpriteBatch(device)) {
					// Immediate mode sends each draw straight to the device, so texture slot 0
					// holds the texture that draw just used.
					batch.Begin(SpriteSortMode.Immediate);
					sprite.Draw(batch, Color.White, 0, Vector2.Zero, 1);
					Assert.Same(sheet.files["big"].image, device.Textures[0]);
					sprite.DrawNormal(batch, Color.White, 0, Vector2.Zero, 1);
					Assert.Same(sheet.files["big"].normal, device.Textures[0]);
					batch.End();
				}
			});
		}

		[Fact]
		public void DrawNormalInvertsChannelsForFlips() {
			SpriteSheet sheet = fixture.LoadWithTextures();
			Sprite sprite = new Sprite(sheet);

			// big's normal map is (200, 60, 255) in frame 0, the sprite's, and (100, 30, 255) in frame 1.
			Color[] pixels = fixture.Render(batch => {
				sprite.DrawNormal(batch, Color.White, 0, Vector2.Zero, 1);
				sheet.DrawNormal(batch, new Vector2(4, 0), "big", 1, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally);
				sheet.DrawNormal(batch, new Vector2(8, 0), "big", 1, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically);
				sheet.DrawNormal(batch, new Vector2(12, 0), "big", 1, Color.White, 0, Vector2.Zero, 1,
				 SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically);
			});
			// A horizontal flip inverts red and a vertical one green: 255 - 100 = 155 and 255 - 30
			// = 225, while blue stays 255.
			Assert.Equal(new[] { new Color(200, 60, 255), new Color(155, 30, 255), new Color(100, 225, 255), new Color(155, 225, 255) },
			 new[] { pixels[0], pixels[4], pixels[8], pixels[12] });
		}

		[Fact]
		public void FindPixelSearchesTheCurrentFrame() {
			Sprite sprite = new Sprite(fixture.LoadWithTextures());

			sprite.SetFrame("walk", 2);
			fixture.Run(() => {
				// Frame 2 of walk is small's frame 1, where white sits at (1, 0); reading texels
				// needs the device thread.
				Assert.Equal(new Vector2(1, 0), sprite.FindPixel(Color.White));
				// Blue is only in small's other frame.
				Assert.Null(sprite.FindPixel(Color.Blue));
			});
		}
	}
}
