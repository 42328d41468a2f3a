/*
 * Hosts a WinForms editor for graphics packs, holding one GraphicsPack at a time in the pack
 * field. A pack comes in through Open, either from a saved pack file or as a copy of the graphics
 * inside a firmware package, and goes out again through XML serialization on save. The combo box
 * picks which Graphic the GraphicView shows. Mouse-down, pixel-transition and mouse-up/leave
 * handlers share the drawingPixels and clearingPixels flags to paint or erase while a button is
 * held. The mouse wheel either zooms the view or steps through the graphics.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;

namespace TachyonLink
{
    public partial class GPEdit : Form
    {
        public GPEdit() 
        {
            InitializeComponent();
            // The wheel is hooked on the form, so scrolling anywhere over the window reaches
            // mouseScroll.
            MouseWheel += mouseScroll;

            graphicView1.OnMousePixelTransition += graphicViewMousePixelTransition;
            // The designer leaves both view grid flags false while both menu items start checked,
            // so the view is synced to the menu here once.
            graphicView1.DrawPixelGrid = gridToolStripMenuItem.Checked;
            graphicView1.DrawElementGrid = elementGridToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Red channel cut-off used by image import: a pixel with R of 100 or more becomes 1, below
        /// that 0.
        /// </summary>
        private const byte colorThreshold = 100;

        /// <summary>
        /// Current pack; null until Open runs, and the selection handler indexes into it.
        /// </summary>
        private GraphicsPack pack;

        // Draw State
        private bool drawingPixels;
        /// <summary>
        /// Set by graphicViewMouseDown (left button draws, right clears) and reset by mouse-up and
        /// mouse-leave; while set, every pixel the mouse moves onto is painted or erased.
        /// </summary>
        private bool clearingPixels;

        public void Open(GraphicsPack pack)
        {
            this.pack = pack;
            // Clear resets SelectedIndex to -1, so the assignment to 0 below always raises
            // SelectedIndexChanged, and that handler puts the first graphic into the view.
            graphicSelect.Items.Clear();
            foreach (Graphic graphic in pack.graphics)
                graphicSelect.Items.Add(graphic.name);
            graphicSelect.SelectedIndex = 0;
            labelTemplate.Text = "Template: " + pack.template;
        }

        public void NewFromTemplate(GraphicsPack template)
        {
            // The template is passed to GraphicsPack's copy constructor and the copy is marked
            // Custom, so edits go to the new pack and not to the template object.
            GraphicsPack newPack = new GraphicsPack(template);
            newPack.type = EGraphicsPackType.Custom;
            Open(newPack);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = GraphicsPack.FileFilter;
            dialog.InitialDirectory = Application.StartupPath + "\\Graphics";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The whole pack, every graphic included, is written as XML to the chosen file.
                Stream stream = dialog.OpenFile();
                // Serialize the package
                XmlSerializer serializer = new XmlSerializer(typeof(GraphicsPack));
                serializer.Serialize(stream, pack);
                stream.Close();
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFile_Dialog();
        }

        public void OpenFile_Dialog()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = GraphicsPack.FileFilter;
            dialog.InitialDirectory = Application.StartupPath + "\\Graphics";
            dialog.Title = "Open Graphics Pack";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Stream stream = dialog.OpenFile();
                GraphicsPack pack;
                try
                {
                    // Only InvalidOperationException is caught here, which is what XmlSerializer
                    // throws on malformed input; the finally closes the stream on both paths
                    // before Open runs.
                    pack = GraphicsPack.Load(stream);
                }
                catch (InvalidOperationException ex)
                {
                    MessageBox.Show("Cannot open graphics pack: " + ex.Message, "Open failed");
                    return;
                }
                finally
                {
                    stream.Close();
                }
                Open(pack);
            }
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewFromTemplateFile_Dialog();
        }

        public void NewFromTemplateFile_Dialog()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = FirmwarePackage.FileFilter;
            dialog.InitialDirectory = Application.StartupPath + FirmwarePackage.FWDirectory;
            dialog.Title = "Select template Firmware Package";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Stream stream = dialog.OpenFile();
                FirmwarePackage package;
                try
                {
                    package = FirmwarePackage.Load(stream);
                }
                catch (InvalidOperationException ex)
                {
                    MessageBox.Show("Cannot open firmware package: " + ex.Message, "Open failed");
                    return;
                }
                finally
                {
                    stream.Dispose();
                }

                // The new pack is built from the firmware package's originalGrapics field.
                NewFromTemplate(package.originalGrapics);
            }
        }

        private void importFromImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Import writes into the graphic currently shown, so it needs one selected.
            if (graphicView1.DisplayedGraphic == null)
            {
                MessageBox.Show("Cannot to import image: no template is set.", "Import failed");
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Image (*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tiff;*.exif)|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tiff;*.exif|All files (*.*)|*.*";
            dialog.InitialDirectory = Application.StartupPath + "\\Graphics";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Stream stream = dialog.OpenFile();
                Bitmap image;
                try
                {
                    image = (Bitmap)Bitmap.FromStream(stream);
                }
                catch (ArgumentException)
                {
                    stream.Dispose();
                    MessageBox.Show("The file is not an image.", "Import Failed");
                    return;
                }
                Graphic graphic = graphicView1.DisplayedGraphic;

                int widthPixels = graphic.width * graphic.columns;
                int heightPixels = graphic.height * graphic.Rows();

                // The image must match the sheet exactly: width is element width times columns,
                // height is element height times Rows().
                if (image.Width != widthPixels || image.Height != heightPixels)
                {
                    image.Dispose();
                    stream.Dispose();
                    MessageBox.Show(
                        "Image dimensions are different than template dimensions.", 
                        "Import Failed");
                    return;
                }

                // The bitmap is replaced by a zeroed buffer of Bytecount bytes per element before
                // SetPixel fills it.
                graphic.bitmap = new byte[graphic.Bytecount * graphic.elements];
                int elRow = 0;
                int columnIndex = 0;
                // Elements are read from the image left to right in a grid, wrapping after the
                // last column; with width 8, height 8 and columns 4, element 5 lands at
                // columnIndex 1, elRow 1, so pixel (0,0) is read from image point (8, 8).
                for (int element = 0;  element < graphic.elements; element++)
                {
                    for (int y = 0; y < graphic.height; y++)
                    {
                        for (int x = 0; x < graphic.width; x++)
                        {
                            int imgx = x + graphic.width * columnIndex;
                            int imgy = y + elRow * graphic.height;
                            Color color = image.GetPixel(imgx, imgy);
                            bool on = color.R >= colorThreshold;
                            graphic.SetPixel(new GraphicPixel(x, y, element), on ? 1 : 0);
                        }
                    }

                    columnIndex++;
                    if (columnIndex >= graphic.columns)
                    {
                        columnIndex = 0;
                        elRow++;
                    }
                }
                image.Dispose();
                stream.Dispose();
                graphicView1.Invalidate();
            }
        }

        private void invertColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(graphicView1.DisplayedGraphic != null)
            {
                for (int k = 0; k < graphicView1.DisplayedGraphic.bitmap.Length; k++)
                {
                    // XOR with 0xFF flips every bit of every byte, inverting all elements of the
                    // graphic at once.
                    graphicView1.DisplayedGraphic.bitmap[k] ^= 0b11111111;
                }
                graphicView1.Invalidate();
            }
        }

        private void graphicViewMousePixelTransition(GraphicPixel newPixel, GraphicPixel oldPixel)
        {
            
            // Coordinates are shown 1-based, while the element index is shown as stored.
            if (newPixel.IsValidPixel)
                labelPosition.Text = string.Format("{0}, {1} [{2}]", newPixel.x + 1, newPixel.y + 1, newPixel.element);
            else
                labelPosition.Text = "";

            // Drag painting lives here rather than in MouseMove, so each pixel is set once as the
            // mouse enters it.
            if (graphicView1.DisplayedGraphic.ContainsPixel(newPixel))
            {
                if (drawingPixels)
                    graphicView1.SetPixel(newPixel, 1);
                else if (clearingPixels)
                    graphicView1.SetPixel(newPixel, 0);
            }
        }
        private void graphicViewMouseDown(object sender, MouseEventArgs e)
        {
            if (graphicView1.DisplayedGraphic == null)
                return;
            // The first pixel is painted on press, because the transition handler only fires when
            // the mouse moves to another pixel.
            if (graphicView1.DisplayedGraphic.ContainsPixel(graphicView1.MousePixelPosition))
            {
                if (e.Button == MouseButtons.Left)
                {
                    graphicView1.SetPixel(graphicView1.MousePixelPosition, 1);
                    drawingPixels = true;
                }
                else if (e.Button == MouseButtons.Right)
                {
                    graphicView1.SetPixel(graphicView1.MousePixelPosition, 0);
                    clearingPixels = true;
                }
            }
        }

        private void mouseScroll(object sender, MouseEventArgs e)
        {
            // Under Mono the wheel also reaches the form while the list has focus, and the list
            // already selects the next graphic itself.
            if (graphicSelect.Focused)
                return;
            bool zoom = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            // Delta is clamped to -1, 0 or 1, so one notch of 120 changes zoom or selection by
            // exactly one step.
            int scroll = Math.Min(1, Math.Max(-1, e.Delta));
            if (zoom)
                graphicView1.PixelSize += scroll;
            else
                graphicSelect.SelectedIndex = Math.Min(graphicSelect.Items.Count - 1, Math.Max(0, graphicSelect.SelectedIndex - scroll));
        }

        private void selectedGraphicChanged(object sender, EventArgs e)
        {
            // Runs on every SelectedIndex change, including the one from Open; it needs pack to be
            // set and the index to be in range.
            Graphic graphic = pack.graphics[graphicSelect.SelectedIndex];
            graphicView1.DisplayedGraphic = graphic;
            labelGraphicInfo.Text = string.Format("({0} x {1}) x {2}", graphic.width, graphic.height, graphic.elements);
        }

        private void drawPixelGridChanged(object sender, EventArgs e)
        {
            graphicView1.DrawPixelGrid = gridToolStripMenuItem.Checked;
        }

        private void drawElementGridChanged(object sender, EventArgs e)
        {
            graphicView1.DrawElementGrid = elementGridToolStripMenuItem.Checked;
        }

        private void graphicViewMouseLeave(object sender, EventArgs e)
        {
            // Leaving the view ends a stroke, so pressing outside and returning does not keep
            // drawing.
            drawingPixels = false;
            clearingPixels = false;
        }

        private void graphicViewMouseUp(object sender, MouseEventArgs e)
        {
            drawingPixels = false;
            clearingPixels = false;
        }
   
        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(
                "Use LMB to draw pixels\r\n" +
                "Use RMB to clear pixels\r\n" +
                "Use Mouse Wheel to cycle through graphics\r\n" +
                "Use CTRL+Mouse Wheel to zoom in and out", 
                "Help");
        }
    }
}
