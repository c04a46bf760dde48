using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentGen
{
    /// <summary>
    /// Writes the game's missing art and sounds as blank placeholders, in MonoGame 3.8's
    /// uncompressed XNB format: a sprite sheet per list section and asset size, the particle
    /// textures, blank, the sound table and one silent sound.
    /// Usage: ContentGen &lt;folder of lists&gt; &lt;output Content folder&gt;
    /// </summary>
    static class Program
    {
        // The reader type names carry the assemblies that hold SpriteSheet and SoundEffect.
        const string SpriteSheetType = "Tanks2WP8.Core.Sprites.SpriteSheet, Tanks2WP8";
        const string SoundEffectType = "SerializationTypes.SoundEffect, SerializationTypes";
        const string SoundDefinitionType = "SerializationTypes.SoundDefinition, SerializationTypes";
        const string Readers = "Microsoft.Xna.Framework.Content.";
        const string SilenceName = "Silence";

        static int Main(string[] args)
        {
            string lists = args[0];
            string output = args[1];
            int[] sizes = File.ReadAllText(Path.Combine(lists, "AssetSizes.txt"))
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            List<Sheet> sheets = ReadSheets(Lines(Path.Combine(lists, "Sprites.txt")));
            List<string[]> textures = Lines(Path.Combine(lists, "Textures.txt"));

            foreach (int size in sizes)
            {
                foreach (Sheet sheet in sheets)
                    WriteSpriteSheet(Path.Combine(output, "Sprites", sheet.File + "-" + size + ".xnb"), sheet, size);

                foreach (string[] texture in textures)
                    WriteTexture(Path.Combine(output, "Textures", texture[0] + "-" + size + ".xnb"), Disc(ToPixels(int.Parse(texture[1]), size)));
            }

            WriteTexture(Path.Combine(output, "blank.xnb"), new Image(1, 1, 0xFFFFFFFF));
            WriteSoundTable(Path.Combine(output, "Sounds", "Sounds.xnb"), Lines(Path.Combine(lists, "Sounds.txt")));
            WriteSilence(Path.Combine(output, "Sounds", SilenceName + ".xnb"));
            // The theme music the sound provider loops in the menus is silent too.
            WriteSilence(Path.Combine(output, "Sounds", "Theme.xnb"));
            return 0;
        }

        /// <summary>The words of each line that is neither blank nor a # comment.</summary>
        static List<string[]> Lines(string path)
        {
            return File.ReadAllLines(path)
                .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .ToList();
        }

        class Entry
        {
            public string Name;
            public int Width;
            public int Height;
            public uint? Color;
        }

        class Sheet
        {
            public string File;
            public uint Color;
            public List<Entry> Entries = new List<Entry>();
        }

        static List<Sheet> ReadSheets(List<string[]> lines)
        {
            var sheets = new List<Sheet>();
            var groups = new Dictionary<string, List<Entry>>();
            List<Entry> current = null;
            foreach (string[] words in lines)
            {
                if (words[0].StartsWith("["))
                {
                    var sheet = new Sheet { File = words[0].Substring(1), Color = ParseColor(words[1].TrimEnd(']')) };
                    sheets.Add(sheet);
                    current = sheet.Entries;
                }
                else if (words[0].StartsWith("{"))
                {
                    current = groups[words[0].Trim('{', '}')] = new List<Entry>();
                }
                else if (words[0].StartsWith("@"))
                {
                    current.AddRange(groups[words[0].Substring(1)]);
                }
                else
                {
                    current.Add(new Entry
                    {
                        Name = words[0],
                        Width = int.Parse(words[1]),
                        Height = int.Parse(words[2]),
                        Color = words.Length > 3 ? ParseColor(words[3]) : (uint?)null
                    });
                }
            }
            return sheets;
        }

        /// <summary>RRGGBB or RRGGBBAA, as RGBA bytes in a uint (R in the low byte).</summary>
        static uint ParseColor(string hex)
        {
            uint value = Convert.ToUInt32(hex, 16);
            if (hex.Length == 6)
                value = (value << 8) | 0xFF;
            return Rgba((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        static uint Rgba(int r, int g, int b, int a)
        {
            return (uint)(r | g << 8 | b << 16 | a << 24);
        }

        /// <summary>
        /// Vixels to pixels of an asset size. At 2048 SpriteSheet trims one pixel off each sprite,
        /// so a 108-vixel map tile is stored 115 px wide and drawn 114, the cell MapControl uses.
        /// </summary>
        static int ToPixels(int vixels, int size)
        {
            return Math.Max(2, vixels * size / 1920);
        }

        /// <summary>A sheet colour shaded by the sprite name, so neighbouring sprites differ.</summary>
        static uint Shade(uint color, string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
                hash = (hash ^ c) * 16777619;
            float factor = 0.8f + (hash % 41) / 100f;
            Func<int, int> channel = shift => Math.Min(255, (int)(((color >> shift) & 0xFF) * factor));
            return Rgba(channel(0), channel(8), channel(16), (int)(color >> 24));
        }

        class Image
        {
            public readonly int Width;
            public readonly int Height;
            public readonly uint[] Pixels;

            public Image(int width, int height, uint fill = 0)
            {
                Width = width;
                Height = height;
                Pixels = Enumerable.Repeat(fill, width * height).ToArray();
            }

            public void Fill(int x, int y, int width, int height, uint color)
            {
                for (int row = y; row < y + height; row++)
                    Array.Fill(Pixels, color, row * Width + x, width);
            }
        }

        /// <summary>
        /// Each colour gets one flat rectangle as large as its largest sprite, and every sprite of
        /// that colour is drawn from its top-left corner. The rectangles are packed into the smallest
        /// texture, within 2048x2048 where they fit, each with a one-pixel border of its own colour
        /// so filtering at the edges stays flat.
        /// </summary>
        static void WriteSpriteSheet(string path, Sheet sheet, int size)
        {
            var cells = new Dictionary<uint, int[]>();
            var sprites = new List<(uint Color, int Width, int Height)>();
            foreach (Entry entry in sheet.Entries)
            {
                var sprite = (entry.Color ?? Shade(sheet.Color, entry.Name), ToPixels(entry.Width, size), ToPixels(entry.Height, size));
                if (!cells.TryGetValue(sprite.Item1, out int[] cell))
                    cell = cells[sprite.Item1] = new int[4];
                cell[2] = Math.Max(cell[2], sprite.Item2);
                cell[3] = Math.Max(cell[3], sprite.Item3);
                sprites.Add(sprite);
            }

            int minWidth = cells.Values.Max(c => c[2]) + 2;
            var best = new[] { cells.Values.OrderByDescending(c => c[3]).ToArray(), cells.Values.OrderByDescending(c => c[2]).ToArray() }
                .SelectMany(order => Enumerable.Range(minWidth, Math.Max(1, 4097 - minWidth)).Select(w => (Order: order, Width: w, Height: Pack(order, w))))
                .OrderBy(p => Math.Max(p.Width, p.Height) > 2048).ThenBy(p => (long)p.Width * p.Height).First();
            var image = new Image(best.Width, Pack(best.Order, best.Width));
            foreach (var cell in cells)
                image.Fill(cell.Value[0] - 1, cell.Value[1] - 1, cell.Value[2] + 2, cell.Value[3] + 2, cell.Key);

            using (var xnb = new XnbWriter(path,
                Readers + "ReflectiveReader`1[[" + SpriteSheetType + "]]",
                Readers + "Texture2DReader",
                Readers + "ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]",
                Readers + "RectangleReader",
                Readers + "DictionaryReader`2[[System.String, mscorlib],[System.Int32, mscorlib]]",
                Readers + "StringReader",
                Readers + "Int32Reader"))
            {
                // ReflectiveReader reads the [ContentSerializer] fields in order: texture,
                // spriteRectangles, spriteNames. Rectangles and ints are value types: no reader index.
                xnb.Reader(1);
                xnb.Reader(2);
                xnb.Texture(image);
                xnb.Reader(3);
                xnb.Out.Write(sprites.Count);
                foreach (var sprite in sprites)
                {
                    xnb.Out.Write(cells[sprite.Color][0]);
                    xnb.Out.Write(cells[sprite.Color][1]);
                    xnb.Out.Write(sprite.Width);
                    xnb.Out.Write(sprite.Height);
                }
                xnb.Reader(5);
                xnb.Out.Write(sprites.Count);
                for (int i = 0; i < sprites.Count; i++)
                {
                    xnb.Reader(6);
                    xnb.Out.Write(sheet.Entries[i].Name + "0");
                    xnb.Out.Write(i);
                }
            }
        }

        /// <summary>
        /// Places the cells, tallest first, in rows of the given width: a cell goes under an
        /// earlier cell of its row when it fits there, else beside the last column, else it starts
        /// a new row. Returns the height used.
        /// </summary>
        static int Pack(int[][] cells, int width)
        {
            int x = 0, y = 0, rowHeight = 0;
            var columns = new List<int[]>();
            foreach (int[] c in cells)
            {
                int w = c[2] + 2, h = c[3] + 2;
                int[] column = columns.FirstOrDefault(col => w <= col[1] && col[2] + h <= rowHeight);
                if (column == null)
                {
                    if (x + w > width)
                    {
                        x = 0;
                        y += rowHeight;
                        rowHeight = 0;
                        columns.Clear();
                    }
                    rowHeight = Math.Max(rowHeight, h);
                    column = new[] { x, w, 0 };
                    columns.Add(column);
                    x += w;
                }
                c[0] = column[0] + 1;
                c[1] = y + column[2] + 1;
                column[2] += h;
            }
            return y + rowHeight;
        }

        /// <summary>A white disc fading to transparent at its edge, for particles to tint.</summary>
        static Image Disc(int size)
        {
            var image = new Image(size, size);
            float radius = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = x + 0.5f - radius, dy = y + 0.5f - radius;
                    int a = (int)(255 * Math.Clamp(1 - Math.Sqrt(dx * dx + dy * dy) / radius, 0, 1));
                    image.Pixels[y * size + x] = Rgba(a, a, a, a);
                }
            }
            return image;
        }

        static void WriteTexture(string path, Image image)
        {
            using (var xnb = new XnbWriter(path, Readers + "Texture2DReader"))
            {
                xnb.Reader(1);
                xnb.Texture(image);
            }
        }

        static void WriteSoundTable(string path, List<string[]> lines)
        {
            using (var xnb = new XnbWriter(path,
                Readers + "ArrayReader`1[[" + SoundEffectType + "]]",
                Readers + "ReflectiveReader`1[[" + SoundEffectType + "]]",
                Readers + "StringReader",
                Readers + "BooleanReader",
                Readers + "ArrayReader`1[[" + SoundDefinitionType + "]]",
                Readers + "ReflectiveReader`1[[" + SoundDefinitionType + "]]",
                Readers + "DoubleReader"))
            {
                // Properties in order: Name, IsDialog (a value type, no reader index), Sounds; each
                // effect plays the silent sound with probability 1.
                xnb.Reader(1);
                xnb.Out.Write((uint)lines.Count);
                foreach (string[] words in lines)
                {
                    bool dialog = words[0] == "dialog";
                    string name = dialog ? words[1] : words[0] == "\"\"" ? "" : words[0];
                    xnb.Reader(2);
                    xnb.Reader(3);
                    xnb.Out.Write(name);
                    xnb.Out.Write(dialog);
                    xnb.Reader(5);
                    xnb.Out.Write(1u);
                    xnb.Reader(6);
                    xnb.Reader(3);
                    xnb.Out.Write(SilenceName);
                    xnb.Out.Write(1.0);
                }
            }
        }

        /// <summary>A tenth of a second of 16-bit mono PCM silence at 22050 Hz.</summary>
        static void WriteSilence(string path)
        {
            const int rate = 22050, samples = rate / 10;
            using (var xnb = new XnbWriter(path, Readers + "SoundEffectReader"))
            {
                xnb.Reader(1);
                xnb.Out.Write(18);
                xnb.Out.Write((short)1);
                xnb.Out.Write((short)1);
                xnb.Out.Write(rate);
                xnb.Out.Write(rate * 2);
                xnb.Out.Write((short)2);
                xnb.Out.Write((short)16);
                xnb.Out.Write((short)0);
                xnb.Out.Write(samples * 2);
                xnb.Out.Write(new byte[samples * 2]);
                xnb.Out.Write(0);
                xnb.Out.Write(samples);
                xnb.Out.Write(samples * 1000 / rate);
            }
        }

        /// <summary>
        /// An uncompressed XNB file: the header with its type readers and no shared resources,
        /// then the body written to Out; the file size is filled in on Dispose.
        /// </summary>
        sealed class XnbWriter : IDisposable
        {
            readonly FileStream _file;
            public readonly BinaryWriter Out;

            public XnbWriter(string path, params string[] readers)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                _file = File.Create(path);
                Out = new BinaryWriter(_file);
                Out.Write("XNBd"u8);
                Out.Write((byte)5);
                Out.Write((byte)0);
                Out.Write(0u);
                Out.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    Out.Write(reader);
                    Out.Write(0);
                }
                Out.Write7BitEncodedInt(0);
            }

            /// <summary>The 1-based index of the reader for the next object.</summary>
            public void Reader(int index)
            {
                Out.Write7BitEncodedInt(index);
            }

            /// <summary>Texture2DReader: Color format, one mip level, premultiplied RGBA.</summary>
            public void Texture(Image image)
            {
                Out.Write(0);
                Out.Write(image.Width);
                Out.Write(image.Height);
                Out.Write(1);
                Out.Write(image.Pixels.Length * 4);
                foreach (uint pixel in image.Pixels)
                {
                    int a = (int)(pixel >> 24);
                    Out.Write((byte)((pixel & 0xFF) * a / 255));
                    Out.Write((byte)(((pixel >> 8) & 0xFF) * a / 255));
                    Out.Write((byte)(((pixel >> 16) & 0xFF) * a / 255));
                    Out.Write((byte)a);
                }
            }

            public void Dispose()
            {
                Out.Flush();
                _file.Position = 6;
                Out.Write((uint)_file.Length);
                Out.Dispose();
            }
        }
    }
}
