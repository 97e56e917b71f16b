/*
 * Builds sprite sheets through the pipeline extension and checks the loaded result: the fixture's
 * shared sheet for its files, animations and frames, a minimal sheet with missing names, and a
 * sheet whose malformed number must fail the build.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;

using Sprites;
using Xunit;

namespace Tests {
	[Collection("Game")]
	public class PipelineTests {
		readonly GameFixture fixture;

		public PipelineTests(GameFixture fixture) { this.fixture = fixture; }

		[Fact]
		public void CompiledSheetLoadsEveryFileAndAnimation() {
			SpriteSheet sheet = fixture.Content().Load<SpriteSheet>("sheet");

			SpriteFile big = sheet.files["big"], small = sheet.files["small"];
			// Keys keep the XML's file order even though the two file elements differ in letter
			// case.
			Assert.Equal(new[] { "big", "small" }, sheet.files.Keys);
			Assert.Equal(("big", "big_normal", 4, 4, Vector2.Zero), (big.name, big.normalName, big.width, big.height, big.centeringOffset));
			// small has no Normals element, so its normal name loads as an empty string.
			Assert.Equal(("small", "", 2, 2, new Vector2(1, 0)), (small.name, small.normalName, small.width, small.height, small.centeringOffset));
			Assert.Equal(new[] { "walk", "bad" }, sheet.animations.Keys);
			Assert.Equal(new[] { new Frame(0, 100, "big"), new Frame(1, 100, "big"), new Frame(1, 50, "small") }, sheet.animations["walk"].frames);
			// bad's lone frame takes length 50 and file small from walk's last frame, so
			// inheritance crosses animations.
			Assert.Equal(new[] { new Frame(2, 50, "small") }, sheet.animations["bad"].frames);
		}

		[Fact]
		public void AnimationWithoutNameAndFrameWithoutFileTakeEmptyNames() {
			fixture.Build("unnamed", "<spritesheet><animation><frame><id>0</id><length>10</length></frame></animation></spritesheet>");

			SpriteSheet sheet = fixture.Content().Load<SpriteSheet>("unnamed");
			Assert.Equal(new[] { new Frame(0, 10, "") }, sheet.animations[""].frames);
		}

		[Fact]
		public void ImportWithNonNumericWidthFailsTheBuild() {
			PipelineException error = Assert.Throws<PipelineException>(
			 () => fixture.Build("broken", GameFixture.Sheet.Replace("<Width>4</Width>", "<Width>four</Width>")));
			Assert.IsType<FormatException>(error.InnerException);
			Assert.False(File.Exists(Path.Combine(fixture.directory, "broken.xnb")));
		}
	}
}
