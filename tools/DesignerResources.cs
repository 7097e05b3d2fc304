// Makes the designer program's binary resources: MainForm.resources (the image lists imagesMain,
// imageList1 and imagesToolBar, blank placeholder images, as many as the Consts.img* indexes and
// the toolbar buttons use), three cursors and the program icon. There is no art: each image is an
// empty square outline, each cursor a plain line shape, the icon a plain square.
// Run from the project's root (Mono's mcs and mono):
//   mcs -r:System.Windows.Forms -r:System.Drawing -out:/tmp/dr.exe tools/DesignerResources.cs && mono /tmp/dr.exe src/C1/Data/Designer/Resources
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

class DesignerResources
{
	static void Main(string[] args)
	{
		string dir = args[0];
		using (ResourceWriter w = new ResourceWriter(Path.Combine(dir, "MainForm.resources")))
		{
			w.AddResource("imagesMain.ImageStream", Images(16, 40));	// Consts.imgNewTable .. imgRetrieveFields
			w.AddResource("imageList1.ImageStream", Images(12, 1));	// the tab close button
			w.AddResource("imagesToolBar.ImageStream", Images(16, 8));	// the main toolbar's eight buttons
		}
		File.WriteAllBytes(Path.Combine(dir, "View.cur"), Cursor((x, y) => x == 15 || y == 15));
		File.WriteAllBytes(Path.Combine(dir, "Relationship.cur"), Cursor((x, y) => (x == 15 || y == 15) || (x >= 20 && x <= 27 && (y == 20 || y == 27)) || (y >= 20 && y <= 27 && (x == 20 || x == 27))));
		File.WriteAllBytes(Path.Combine(dir, "Relationship_Ignore.cur"), Cursor((x, y) => x == y || x == 31 - y));
		File.WriteAllBytes(Path.Combine(dir, "Infinity.ico"), Icon());
	}

	static ImageListStreamer Images(int size, int count)
	{
		ImageList list = new ImageList();
		list.ColorDepth = ColorDepth.Depth8Bit;
		list.ImageSize = new Size(size, size);
		list.TransparentColor = Color.Magenta;
		for (int i = 0; i < count; i++)
		{
			Bitmap b = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.Magenta);
				g.DrawRectangle(Pens.Gray, 2, 2, size - 5, size - 5);
			}
			list.Images.Add(b);
		}
		ImageListStreamer stream = list.ImageStream;
		// Mono's streamer made from a list leaves its image size and image array empty and then
		// fails to write itself; both are given to it here.
		Image[] images = new Image[count];
		for (int i = 0; i < count; i++)
			images[i] = list.Images[i];
		typeof(ImageListStreamer).GetField("image_size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, list.ImageSize);
		typeof(ImageListStreamer).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, images);
		return stream;
	}

	// A 32x32 monochrome cursor (hot spot in the middle): black where shape(x, y), transparent elsewhere.
	static byte[] Cursor(Func<int, int, bool> shape)
	{
		MemoryStream s = new MemoryStream();
		BinaryWriter w = new BinaryWriter(s);
		w.Write((short) 0); w.Write((short) 2); w.Write((short) 1);	// reserved, type 2 = cursor, one image
		w.Write((byte) 32); w.Write((byte) 32); w.Write((byte) 2); w.Write((byte) 0);	// size, two colours
		w.Write((short) 15); w.Write((short) 15);	// hot spot
		w.Write(40 + 8 + 128 + 128); w.Write(22);	// image bytes, offset
		w.Write(40); w.Write(32); w.Write(64); w.Write((short) 1); w.Write((short) 1);	// BITMAPINFOHEADER, height counts both masks
		w.Write(0); w.Write(256); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
		w.Write(0); w.Write(0x00FFFFFF);	// palette: black, white
		for (int pass = 0; pass < 2; pass++)	// XOR mask (all black), then AND mask (0 where the shape is)
			for (int y = 31; y >= 0; y--)
				for (int x = 0; x < 32; x += 8)
				{
					int b = 0;
					for (int i = 0; i < 8; i++)
						if (pass == 1 && !shape(x + i, y)) b |= 0x80 >> i;
					w.Write((byte) b);
				}
		return s.ToArray();
	}

	// A 32x32 icon, 32 bits a pixel: a plain square.
	static byte[] Icon()
	{
		MemoryStream s = new MemoryStream();
		BinaryWriter w = new BinaryWriter(s);
		w.Write((short) 0); w.Write((short) 1); w.Write((short) 1);	// reserved, type 1 = icon, one image
		w.Write((byte) 32); w.Write((byte) 32); w.Write((byte) 0); w.Write((byte) 0);
		w.Write((short) 1); w.Write((short) 32);	// planes, bits a pixel
		w.Write(40 + 32 * 32 * 4 + 128); w.Write(22);
		w.Write(40); w.Write(32); w.Write(64); w.Write((short) 1); w.Write((short) 32);
		w.Write(0); w.Write(32 * 32 * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
		for (int i = 0; i < 32 * 32; i++)
			w.Write(unchecked((int) 0xFF4060A0));	// opaque, one colour
		w.Write(new byte[128]);	// AND mask: all shown
		return s.ToArray();
	}
}
