/*
 * Defines the intermediate sprite sheet model and serializes it into compiled content.
 * SpriteSheetProcessor returns the imported object unchanged, so the writer emits what the
 * importer built. The writer writes files, then animations, each list prefixed by its count. The
 * runtime reader named in GetRuntimeReader must read the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using System.ComponentModel;

namespace SpriteSheetPipeline
{
    [ContentProcessor(DisplayName = "Spritesheet Processor")]
    class SpriteSheetProcessor : ContentProcessor<SpriteSheetMiddleman, SpriteSheetMiddleman>
    {
        public override SpriteSheetMiddleman Process(SpriteSheetMiddleman input, ContentProcessorContext context)
        {
            return input;
        }
    }
    /// <summary>
    /// Both lists are created empty, so the Add calls and the writer's Count never meet null.
    /// </summary>
    class SpriteSheetMiddleman
    {
        public List<File> files; 
        public List<Animation> animations;
        public SpriteSheetMiddleman()
        {
            this.animations = new List<Animation>();
            this.files = new List<File>();
        }

        public void AddAnimation(Animation animation)
        {
            this.animations.Add(animation);
        }

        public void AddFile(File file)
        {
            this.files.Add(file);
        }
    }
    class File
    {
        /// <summary>
        /// Empty defaults keep the writer from getting null for a file with no filename or normals
        /// element.
        /// </summary>
        public String name = ""; 
        public String normals = "";
        public int width;
        public int height;
        public int offx;
        public int offy;
    }
    class Animation
    {
        public List<Frame> frames;
        public string name = "";

        public Animation()
        {
            this.frames = new List<Frame>();
        }

        public void AddFrame(Frame frame)
        {
            this.frames.Add(frame);
        }
    }
    class Frame
    {
        public int id;
        public int length;
        /// <summary>
        /// Null until ReadFrame sets it, at least to the carried-over empty string.
        /// </summary>
        public string file;
    }
    [ContentTypeWriter]
    class SpriteSheetWriter : ContentTypeWriter<SpriteSheetMiddleman>
    {

        protected override void Write(ContentWriter output, SpriteSheetMiddleman value)
        {
           // Each file is written as two strings then four ints: width, height, offx, offy.
           output.Write(value.files.Count);

            foreach (File file in value.files)
            {
                output.Write(file.name);
                output.Write(file.normals);
                output.Write(file.width);
                output.Write(file.height);
                output.Write(file.offx);
                output.Write(file.offy);
            }

            output.Write(value.animations.Count);

            foreach (Animation animation in value.animations)
            {
                // An animation with no name element is written with an empty name.
                output.Write(animation.name);
                // Each frame follows as int id, int length, string file.
                output.Write(animation.frames.Count);

                foreach (Frame frame in animation.frames)
                {
                    output.Write(frame.id);
                    output.Write(frame.length);
                    // Empty when neither this frame nor any earlier frame in the sheet named a
                    // file.
                    output.Write(frame.file);
                }
            }

        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return typeof(SpriteSheetMiddleman).AssemblyQualifiedName;

        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // The reader is named only by this string, which must match the runtime reader's
            // namespace, class and assembly.
            return "Sprites.SpriteSheetReader, SpriteSheets, Version=1.0.0.0, Culture=neutral";
        }

    }
}
