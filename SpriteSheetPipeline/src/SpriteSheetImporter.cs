/*
 * Turns a .spritesheet XML file into a SpriteSheetMiddleman holding file entries and animations.
 * Import walks the document with one shared reader and hands it to ReadAnimation or ReadFile on
 * those elements. Each helper reads on until its own closing tag and returns, so the outer loop
 * resumes after that element. ReadAnimation calls ReadFrame for each frame. Element names are
 * lowercased before matching, and a text node goes to whichever element opened last.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using System.ComponentModel;
using System.Xml;

using TImport = SpriteSheetPipeline.SpriteSheetMiddleman;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace SpriteSheetPipeline
{
    /// <summary>
    /// Registers the importer for .spritesheet files and pairs it by default with
    /// SpriteSheetProcessor.
    /// </summary>
    [ContentImporter(".spritesheet", DefaultProcessor = "SpriteSheetProcessor", DisplayName = "Spritesheet Importer")]
    class SpriteSheetImporter : ContentImporter<TImport>
    {

        /// <summary>
        /// Shared by Import and the Read* helpers, which advance it in turn, so they must work on
        /// this one reader.
        /// </summary>
        XmlTextReader read;

        /// <summary>
        /// Carry-over for ReadFrame, starting as empty and 0; they are not reset between
        /// animations, so a frame can inherit from the previous animation's last frame.
        /// </summary>
        String lastFile = "";
        int lastLength;

        TImport ret;

        public override TImport Import(string filename, ContentImporterContext context)
        {
            read = new XmlTextReader(filename);
            // Closed in finally, so XML or a value that fails to parse does not leave the file open.
            try
            {
                // External resources such as DTDs are not resolved.
                read.XmlResolver = null;
                read.WhitespaceHandling = WhitespaceHandling.None;
                // Positions on the root element; the loop's first Read moves past it, so the
                // root's name is never checked.
                read.MoveToContent();

                ret = new TImport();

                String lastElement = "spritesheet";

                while (read.Read())
                {
                    if (read.NodeType == XmlNodeType.Element)
                    {
                        switch (read.LocalName.ToLower())
                        {
                            case "animation":
                                ret.AddAnimation(ReadAnimation());
                                break;
                            case "file":
                                ret.AddFile(ReadFile());
                                break;
                            default:
                                lastElement = read.LocalName.ToLower();
                                break;
                        }
                    }
                }
            }
            finally
            {
                read.Close();
            }
            return ret;
        }

        private Animation ReadAnimation()
        {
            Animation animation = new Animation();
            String lastElement = "animation";

            while (read.Read())
            {
                if (read.NodeType == XmlNodeType.Element)
                {
                    switch (read.LocalName.ToLower())
                    {
                        case "frame":
                            animation.AddFrame(ReadFrame());
                            break;
                        default:
                            lastElement = read.LocalName.ToLower();
                            break;
                    }
                }
                else if (read.NodeType == XmlNodeType.Text)
                {
                    switch (lastElement)
                    {
                        case "name":
                            animation.name = read.Value;
                            break;
                    }
                }
                else if (read.NodeType == XmlNodeType.EndElement)
                {
                    // Returning here leaves the reader on the end tag, so the caller's next Read
                    // continues with the following sibling.
                    if (read.LocalName.ToLower() == "animation")
                        return animation;
                }
            }

            // Reached only if the document ends before the closing animation tag.
            return null;
        }

        private File ReadFile()
        {
            File file = new File();
            String lastElement = "file";

            while (read.Read())
            {
                if (read.NodeType == XmlNodeType.Element)
                {
                    // Every child element only sets lastElement, so nested tags feed this file's
                    // fields directly.
                    lastElement = read.LocalName.ToLower();
                }
                else if (read.NodeType == XmlNodeType.Text)
                {
                    switch (lastElement)
                    {
                        case "filename":
                            file.name = read.Value;
                            break;
                        case "normals":
                            file.normals = read.Value;
                            break;
                        case "width":
                            // int.Parse throws on non-numeric or out-of-range text, which aborts
                            // the import; Import's finally still closes the reader.
                            file.width = int.Parse(read.Value);
                            break;
                        case "height":
                            file.height = int.Parse(read.Value);
                            break;
                        case "offsetx":
                            file.offx = int.Parse(read.Value);
                            break;
                        case "offsety":
                            file.offy = int.Parse(read.Value);
                            break;
                    }
                }
                else if (read.NodeType == XmlNodeType.EndElement)
                {
                    if (read.LocalName.ToLower() == "file")
                        return file;
                }
            }

            return null;
        }

        private Frame ReadFrame()
        {
            Frame frame = new Frame();
            String lastElement = "frame";

            while (read.Read())
            {
                if (read.NodeType == XmlNodeType.Element)
                {
                    lastElement = read.LocalName.ToLower();
                }
                else if (read.NodeType == XmlNodeType.Text)
                {
                    switch (lastElement)
                    {
                        case "id":
                            frame.id = Convert.ToInt32(read.Value);
                            break;
                        case "length":
                            frame.length = Convert.ToInt32(read.Value);
                            // Recorded even when the text is 0.
                            lastLength = frame.length;
                            break;
                        case "filename":
                            frame.file = read.Value;
                            lastFile = frame.file;
                            break;
                    }
                }
                else if (read.NodeType == XmlNodeType.EndElement)
                {
                    // A 0 length counts as missing, but an explicit 0 has already replaced
                    // lastLength. Lengths 4, none, 0, none come out as 4, 4, 0, 0.
                    if (read.LocalName.ToLower() == "frame")
                    {
                        // frames without their own length or file reuse the previous ones
                        if (frame.length == 0)
                            frame.length = lastLength;
                        if (String.IsNullOrEmpty(frame.file))
                            frame.file = lastFile;
                        return frame;
                    }
                }
            }

            return null;
        }
    }
}
