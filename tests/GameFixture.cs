using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Framework.Content.Pipeline.Builder;

using Sprites;
using Xunit;

namespace Tests {
	/// <summary>
	/// Builds the test sheet and its textures with MonoGame's content builder and the built
	/// extension, and keeps one game with its graphics device on a thread of its own, since GL calls
	/// must come from the thread that made the device.
	/// </summary>
	public class GameFixture : IDisposable {
		// Two files of different frame sizes; element names in mixed case; frames that take the
		// previous frame's length and file, across animations too.
		public const string Sheet = @"<?xml version=""1.0"" encoding=""utf-8""?>
<SpriteSheet>
  <File><FileName>big</FileName><Normals>big_normal</Normals><Width>4</Width><Height>4</Height><OffsetX>0</OffsetX><OffsetY>0</OffsetY></File>
  <file><filename>small</filename><width>2</width><height>2</height><offsetx>1</offsetx><offsety>0</offsety></file>
  <animation>
    <name>walk</name>
    <frame><id>0</id><length>100</length><filename>big</filename></frame>
    <frame><id>1</id></frame>
    <frame><id>1</id><length>50</length><filename>small</filename></frame>
  </animation>
  <animation><name>bad</name><frame><id>2</id></frame></animation>
</SpriteSheet>";

		public readonly string directory = Directory.CreateTempSubdirectory().FullName;
		readonly PipelineManager pipeline;
		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		Game game;

		public GameFixture() {
			pipeline = new PipelineManager(directory, directory, Path.Combine(directory, "obj")) {
				Platform = TargetPlatform.DesktopGL, Profile = GraphicsProfile.Reach
			};
			pipeline.AddAssembly(Path.Combine(AppContext.BaseDirectory, "SpriteSheetPipeline.dll"));
			Build("sheet", Sheet);
			foreach (string texture in new[] { "big", "big_normal", "small" })
				pipeline.BuildContent(Path.Combine(AppContext.BaseDirectory, "Content", texture + ".png"),
				 Path.Combine(directory, texture + ".xnb"), "TextureImporter", "TextureProcessor");

			new Thread(() => {
				foreach (Action action in work.GetConsumingEnumerable())
					action();
			}) { IsBackground = true }.Start();
			Run(() => {
				game = new Game();
				new GraphicsDeviceManager(game);
				game.RunOneFrame();
			});
		}

		/// <summary>
		/// Compiles a .spritesheet of the given text through the extension into NAME.xnb.
		/// </summary>
		public void Build(string name, string xml) {
			string source = Path.Combine(directory, name + ".spritesheet");
			File.WriteAllText(source, xml);
			pipeline.BuildContent(source, Path.Combine(directory, name + ".xnb"), "SpriteSheetImporter", "SpriteSheetProcessor");
		}

		public ContentManager Content() { return new ContentManager(game.Services, directory); }

		/// <summary>
		/// Loads the sheet and its textures on the device's thread.
		/// </summary>
		public SpriteSheet LoadWithTextures() {
			SpriteSheet sheet = null;
			Run(() => {
				ContentManager content = Content();
				sheet = content.Load<SpriteSheet>("sheet");
				sheet.LoadContent(content);
			});
			return sheet;
		}

		/// <summary>
		/// Runs the action on the device's thread and passes on what it throws.
		/// </summary>
		public void Run(Action action) {
			ExceptionDispatchInfo error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim()) {
				work.Add(() => {
					try {
						action();
					} catch (Exception e) {
						error = ExceptionDispatchInfo.Capture(e);
					}
					done.Set();
				});
				done.Wait();
			}
			error?.Throw();
		}

		/// <summary>
		/// Draws into a 16x16 render target cleared to transparent and reads its pixels back.
		/// </summary>
		public Color[] Render(Action<SpriteBatch> draw) {
			Color[] pixels = new Color[16 * 16];
			Run(() => {
				using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 16, 16))
				using (SpriteBatch batch = new SpriteBatch(game.GraphicsDevice)) {
					game.GraphicsDevice.SetRenderTarget(target);
					game.GraphicsDevice.Clear(Color.Transparent);
					batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);
					draw(batch);
					batch.End();
					game.GraphicsDevice.SetRenderTarget(null);
					target.GetData(pixels);
				}
			});
			return pixels;
		}

		public void Dispose() {
			Run(game.Dispose);
			work.CompleteAdding();
			Directory.Delete(directory, true);
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture> { }
}
