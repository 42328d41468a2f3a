/*
 * Drives the graphics pack editor window directly from xUnit tests. Controls are looked up by name
 * on the form, menu items are clicked by name, the private pack field is read by reflection, and
 * protected mouse handlers are invoked as the window would invoke them. Modal file dialogs and
 * message boxes are answered by a Windows Forms timer that ticks while the dialog pumps messages.
 * Tests that call Show need a display, and the zoom test also needs xdotool to hold Ctrl on the X
 * server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using TachyonLink;
using Xunit;

public class EditorTests
{
	/// <summary>
	/// Only direct children of the form are searched. A name that is not found gives null, since
	/// the indexer returns null and the cast passes it through.
	/// </summary>
	static T Control<T>(GPEdit form, string name) where T : Control => (T)form.Controls[name];

	/// <summary>
	/// Only one level of drop-down items is searched, and Single throws unless exactly one item
	/// carries the name.
	/// </summary>
	static void Click(GPEdit form, string name) =>
		form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(menu => menu.DropDownItems.OfType<ToolStripItem>()).Single(item => item.Name == name).PerformClick();

	/// <summary>
	/// The field name "pack" is looked up as a string, so renaming that private field breaks every
	/// test that uses this.
	/// </summary>
	static GraphicsPack Pack(GPEdit form) => (GraphicsPack)typeof(GPEdit).GetField("pack", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

	/// <summary>
	/// Raises a protected mouse event handler (OnMouseMove, OnMouseDown, ...) as the window would.
	/// </summary>
	static void Raise(Control control, string handler, MouseButtons button, int x, int y, int delta = 0)
	{
		// The lookup is made on Control, and Invoke dispatches virtually, so the overrides in
		// GPEdit or GraphicView run. The click count is always 0, and delta matters only for wheel
		// events.
		typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(control, new object[] { new MouseEventArgs(button, 0, x, y, delta) });
	}

	[Fact]
	public void WindowOpensWithItsIcon()
	{
		using (var form = new GPEdit())
		{
			form.Show();
			Assert.True(form.Visible);
			Assert.Equal("Graphics Pack Editor", form.Text);
			Assert.Equal(16, form.Icon.Width);
		}
	}

	[Fact]
	public void NewFromTemplateCopiesStockGraphicsIntoCustomPack()
	{
		GraphicsPack template = Samples.Firmware().originalGrapics;
		using (var form = new GPEdit())
		{
			form.NewFromTemplate(template);
			GraphicsPack pack = Pack(form);
			Assert.Equal(EGraphicsPackType.Custom, pack.type);
			// The bitmaps are compared by content, while NotSame on the first one shows the new
			// pack owns its own array, so editing it leaves the template unchanged.
			Assert.Equal(template.graphics.Select(g => g.bitmap), pack.graphics.Select(g => g.bitmap));
			Assert.NotSame(template.graphics[0].bitmap, pack.graphics[0].bitmap);
			Assert.Same(pack.graphics[0], Control<GraphicView>(form, "graphicView1").DisplayedGraphic);
			Assert.Equal("Template: SampleFirmware-1.0.0.tfpk", Control<Label>(form, "labelTemplate").Text);
		}
	}

	[Fact]
	public void SavedPackOpensWithItsGraphicsListed()
	{
		using (var form = new GPEdit())
		using (var other = new GPEdit())
		{
			form.NewFromTemplate(Samples.Firmware().originalGrapics);
			// Save's own serializer; what it writes is read back with GraphicsPack.Load.
			var stream = new MemoryStream();
			// This writes with the serializer Save uses and then loads through GraphicsPack.Load,
			// so the test covers the file round trip without a dialog.
			new XmlSerializer(typeof(GraphicsPack)).Serialize(stream, Pack(form));
			stream.Position = 0;
			other.Open(GraphicsPack.Load(stream));

			Assert.Equal(new[] { "logo", "icons", "digits" }, Control<ComboBox>(other, "graphicSelect").Items.Cast<string>());
			// The logo is one element of 16 by 8 pixels, and the label shows that as "(16 x 8) x
			// 1".
			Assert.Equal("(16 x 8) x 1", Control<Label>(other, "labelGraphicInfo").Text);
			Assert.Equal(Pack(form).graphics[0].bitmap, Control<GraphicView>(other, "graphicView1").DisplayedGraphic.bitmap);
			Assert.Equal(EGraphicsPackType.Custom, Pack(other).type);
		}
	}

	/// <summary>
	/// Answers the next file dialog with path, then closes each message box, recording its caption.
	/// </summary>
	static Timer AnswerDialogs(string path, List<string> captions)
	{
		// The Windows Forms timer ticks on the UI thread, so it keeps firing while a modal dialog
		// runs its own message loop; disposing it at the end of the caller's using block stops it.
		var timer = new Timer { Interval = 100 };
		timer.Tick += (sender, e) =>
		{
			// The list is copied first because closing a form changes Application.OpenForms during
			// the loop.
			foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
			{
				var controls = Descendants(open).ToList();
				// A form holding a "File name:" label is taken for the file dialog, and any other
				// form except GPEdit for a message box.
				Label label = controls.OfType<Label>().FirstOrDefault(l => l.Text == "File name:");
				if (label != null && path != null)
				{
					// The file's folder first: Mono's dialog refuses any file while the folder it shows is gone.
					foreach (string text in new[] { Path.GetDirectoryName(path), path })
					{
						// The name box is the combo box level with the label; the folder is typed
						// and opened first, then the file.
						controls.OfType<ComboBox>().Single(box => box.Top == label.Top).Text = text;
						controls.OfType<Button>().Single(button => button.Text == "Open").PerformClick();
					}
					// Clearing path answers only one file dialog. A later file dialog still has
					// its label, so the else branch leaves it open.
					path = null;
				}
				else if (!(open is GPEdit) && label == null)
				{
					captions.Add(open.Text);
					open.Close();
				}
			}
		};
		timer.Start();
		return timer;
	}

	/// <summary>
	/// Depth-first, each control comes before its own children.
	/// </summary>
	static IEnumerable<Control> Descendants(Control control) =>
		control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));

	[Fact]
	public void OpenDialogOpensPackAndReportsUnreadableFile()
	{
		// GetTempFileName creates both files empty on disk.
		string good = Path.GetTempFileName(), bad = Path.GetTempFileName();
		using (var stream = File.Create(good))
			new XmlSerializer(typeof(GraphicsPack)).Serialize(stream, Samples.Firmware().originalGrapics);
		File.WriteAllText(bad, "not a graphics pack");
		var captions = new List<string>();
		using (var form = new GPEdit())
		{
			form.Show();
			// OpenFile_Dialog blocks in the modal dialog until the timer answers it.
			using (AnswerDialogs(good, captions))
				form.OpenFile_Dialog();
			Assert.Equal(new[] { "logo", "icons", "digits" }, Control<ComboBox>(form, "graphicSelect").Items.Cast<string>());

			using (AnswerDialogs(bad, captions))
				form.OpenFile_Dialog();
			// Both calls share one caption list, so this also shows the good file raised no
			// message box.
			Assert.Equal(new[] { "Open failed" }, captions);
			// After the failed open, the earlier pack with its three graphics is still loaded.
			Assert.Equal(3, Pack(form).graphics.Length);
		}
		File.Delete(good);
		File.Delete(bad);
	}

	[Fact]
	public void ImportReadsTilesAndRejectsWrongSizeOrNonImage()
	{
		string right = Path.GetTempFileName(), wrong = Path.GetTempFileName(), notImage = Path.GetTempFileName();
		// Two 8 x 8 tiles side by side: the first is white (on), the second black (off).
		using (var bitmap = new Bitmap(16, 8))
		{
			using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.Black);
				graphics.FillRectangle(Brushes.White, 0, 0, 8, 8);
			}
			bitmap.Save(right, System.Drawing.Imaging.ImageFormat.Png);
		}
		using (var bitmap = new Bitmap(10, 10))
			bitmap.Save(wrong, System.Drawing.Imaging.ImageFormat.Png);
		File.WriteAllText(notImage, "not an image");
		var captions = new List<string>();
		using (var form = new GPEdit())
		{
			form.Show();
			// Two 8 by 8 elements in two columns make a 16 by 8 grid, matching the image drawn
			// above.
			form.Open(new GraphicsPack { graphics = new[] { new Graphic("tiles", 8, 8, 2) { columns = 2 } } });
			Graphic graphic = Control<GraphicView>(form, "graphicView1").DisplayedGraphic;
			using (AnswerDialogs(right, captions))
				Click(form, "importFromImageToolStripMenuItem");
			// Pixel (3, 5) lies in the white tile for element 0, giving 1, and in the black tile
			// for element 1, giving 0.
			Assert.Equal(new[] { 1, 0 }, new[] { 0, 1 }.Select(element => graphic.GetPixel(new GraphicPixel(3, 5, element))));

			// This copy lets the test show that both failed imports leave the bitmap unchanged.
			byte[] imported = (byte[])graphic.bitmap.Clone();
			foreach (string path in new[] { wrong, notImage })
				using (AnswerDialogs(path, captions))
					Click(form, "importFromImageToolStripMenuItem");
			Assert.Equal(new[] { "Import Failed", "Import Failed" }, captions);
			Assert.Equal(imported, graphic.bitmap);
		}
		foreach (string path in new[] { right, wrong, notImage })
			File.Delete(path);
	}

	[Fact]
	public void MouseWheelSelectsGraphics()
	{
		using (var form = new GPEdit())
		{
			form.Open(Samples.Firmware().originalGrapics);
			var select = Control<ComboBox>(form, "graphicSelect");
			// Scrolling down moves forward through the three graphics and stops at the last index,
			// 2, as the further notch below shows.
			Raise(form, "OnMouseWheel", MouseButtons.None, 0, 0, -120);
			Raise(form, "OnMouseWheel", MouseButtons.None, 0, 0, -360);
			Assert.Equal(2, select.SelectedIndex);
			Raise(form, "OnMouseWheel", MouseButtons.None, 0, 0, -120);
			Assert.Equal(2, select.SelectedIndex);
			// The third graphic is ten elements of 5 by 7 pixels.
			Assert.Equal("(5 x 7) x 10", Control<Label>(form, "labelGraphicInfo").Text);
			Raise(form, "OnMouseWheel", MouseButtons.None, 0, 0, 120);
			Assert.Equal(1, select.SelectedIndex);

			// A focused list takes the wheel itself; the form leaves it alone.
			form.Show();
			// A control can take focus only once the form is shown, which is why Show comes first.
			select.Focus();
			Raise(form, "OnMouseWheel", MouseButtons.None, 0, 0, -120);
			Assert.Equal(1, select.SelectedIndex);
		}
	}

	[Fact]
	public void ControlWheelZooms()
	{
		using (var form = new GPEdit())
		{
			form.Show();
			form.Open(Samples.Firmware().originalGrapics);
			var view = Control<GraphicView>(form, "graphicView1");
			// Control is held down on the X display, as the user's keyboard would.
			Xdotool($"windowfocus --sync {form.Handle} keydown ctrl");
			try
			{
				// Messages are pumped for up to 100 × 20 ms, two seconds in all, until the form
				// sees Ctrl down.
				for (int i = 0; i < 100 && System.Windows.Forms.Control.ModifierKeys != Keys.Control; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				Raise(form, "OnMouseWheel", MouseButtons.None, 0, 0, 120);
			}
			finally
			{
				// Releasing in finally keeps a held Ctrl from leaking into later tests when the
				// raise throws.
				Xdotool("keyup ctrl");
			}
			// With Ctrl held, one notch up zooms to PixelSize 11 and leaves the selection at 0.
			Assert.Equal(11, view.PixelSize);
			Assert.Equal(0, Control<ComboBox>(form, "graphicSelect").SelectedIndex);
		}
	}

	static void Xdotool(string arguments)
	{
		// The call waits for xdotool to exit so the key event is sent before the test goes on.
		using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
			process.WaitForExit();
	}

	[Fact]
	public void LeftButtonDrawsAndRightButtonClears()
	{
		using (var form = new GPEdit())
		{
			// Four 8 by 8 elements in two columns make a 16 by 16 grid of 2 by 2 tiles.
			form.Open(new GraphicsPack { graphics = new[] { new Graphic("blank", 8, 8, 4) { columns = 2 } } });
			var view = Control<GraphicView>(form, "graphicView1");
			Graphic graphic = view.DisplayedGraphic;

			// PixelSize 10: (15, 95) is pixel (1, 1) of element 2, the first tile of the second row.
			Raise(view, "OnMouseMove", MouseButtons.None, 15, 95);
			// The label shows pixel coordinates one higher than GraphicPixel's, but the element
			// number as it is.
			Assert.Equal("2, 2 [2]", Control<Label>(form, "labelPosition").Text);
			Raise(view, "OnMouseDown", MouseButtons.Left, 15, 95);
			// Dragging from x 15 to x 25 sets pixels 1 and 2. After the button is released, moving
			// to x 35 leaves pixel 3 clear.
			Raise(view, "OnMouseMove", MouseButtons.Left, 25, 95);
			Raise(view, "OnMouseUp", MouseButtons.Left, 25, 95);
			Raise(view, "OnMouseMove", MouseButtons.None, 35, 95);
			Assert.Equal(new[] { 1, 1, 0 }, new[] { 1, 2, 3 }.Select(x => graphic.GetPixel(new GraphicPixel(x, 1, 2))));

			Raise(view, "OnMouseMove", MouseButtons.None, 25, 95);
			// The right button clears only the pixel under the pointer, so pixel 1 stays set.
			Raise(view, "OnMouseDown", MouseButtons.Right, 25, 95);
			Assert.Equal(0, graphic.GetPixel(new GraphicPixel(2, 1, 2)));
			Assert.Equal(1, graphic.GetPixel(new GraphicPixel(1, 1, 2)));

			// At x 165 the pixel column is 16, past the 16-pixel-wide grid, so the position label
			// is emptied.
			Raise(view, "OnMouseMove", MouseButtons.None, 165, 5);
			Assert.Equal("", Control<Label>(form, "labelPosition").Text);
		}
	}

	[Fact]
	public void InvertAndGridMenusChangeTheView()
	{
		using (var form = new GPEdit())
		{
			form.Open(Samples.Firmware().originalGrapics);
			var view = Control<GraphicView>(form, "graphicView1");
			byte[] before = (byte[])view.DisplayedGraphic.bitmap.Clone();
			Click(form, "invertColorToolStripMenuItem");
			Assert.Equal(before.Select(b => (byte)~b), view.DisplayedGraphic.bitmap);

			// Both grids start on, and each menu item turns off only its own grid.
			Assert.True(view.DrawPixelGrid && view.DrawElementGrid);
			Click(form, "gridToolStripMenuItem");
			Assert.False(view.DrawPixelGrid);
			Click(form, "elementGridToolStripMenuItem");
			Assert.False(view.DrawElementGrid);
		}
	}
}
