/*
 * Runs a MonoGame window around one sprite: LoadContent reads the compiled sheet, fetches its
 * textures and starts playback, Update advances the sprite only through the static SpriteManager,
 * and Draw renders it and its normal map scaled eightfold in one batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sprites;

namespace Example {
	/// <summary>
	/// Loads the sheet, loops its "pulse" animation and draws the sprite beside its normal map.
	/// </summary>
	public class ExampleGame : Game {
		GraphicsDeviceManager graphics;
		SpriteBatch batch;
		Sprite sprite;

		public ExampleGame() {
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
		}

		protected override void LoadContent() {
			batch = new SpriteBatch(GraphicsDevice);
			SpriteSheet sheet = Content.Load<SpriteSheet>("sheet");
			// The loaded sheet still needs this call to fetch its image strips and normal maps.
			sheet.LoadContent(Content);
			sprite = new Sprite(sheet, new Vector2(420, 180));
			sprite.PlayAnimation("pulse");
			sprite.Loop();
		}

		protected override void Update(GameTime gameTime) {
			SpriteManager.Update(gameTime);
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime) {
			GraphicsDevice.Clear(Color.CornflowerBlue);
			batch.Begin(samplerState: SamplerState.PointClamp);
			sprite.Draw(batch, new Vector2(220, 180), Color.White, 0, Vector2.Zero, 8);
			// This overload takes no position, so the normal map lands at the sprite's own (420,
			// 180), beside the copy drawn at 220.
			sprite.DrawNormal(batch, Color.White, 0, Vector2.Zero, 8);
			batch.End();
			base.Draw(gameTime);
		}

		static void Main() {
			using (ExampleGame game = new ExampleGame())
				game.Run();
		}
	}
}
