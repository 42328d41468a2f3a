namespace TachyonLink
{
    partial class GPEdit
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GPEdit));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuGraphic = new System.Windows.Forms.ToolStripMenuItem();
            this.invertColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.importFromImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.elementGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.labelGraphic = new System.Windows.Forms.Label();
            this.graphicSelect = new System.Windows.Forms.ComboBox();
            this.labelGraphicInfo = new System.Windows.Forms.Label();
            this.labelPosition = new System.Windows.Forms.Label();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.labelTemplate = new System.Windows.Forms.Label();
            this.graphicView1 = new TachyonLink.GraphicView();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuFile,
            this.toolStripMenuGraphic,
            this.viewToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(784, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuFile
            // 
            this.toolStripMenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem});
            this.toolStripMenuFile.Name = "toolStripMenuFile";
            this.toolStripMenuFile.Size = new System.Drawing.Size(37, 20);
            this.toolStripMenuFile.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // toolStripMenuGraphic
            // 
            this.toolStripMenuGraphic.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.invertColorToolStripMenuItem,
            this.toolStripSeparator1,
            this.importFromImageToolStripMenuItem});
            this.toolStripMenuGraphic.Name = "toolStripMenuGraphic";
            this.toolStripMenuGraphic.Size = new System.Drawing.Size(60, 20);
            this.toolStripMenuGraphic.Text = "Graphic";
            // 
            // invertColorToolStripMenuItem
            // 
            this.invertColorToolStripMenuItem.Name = "invertColorToolStripMenuItem";
            this.invertColorToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.invertColorToolStripMenuItem.Text = "Invert Color";
            this.invertColorToolStripMenuItem.Click += new System.EventHandler(this.invertColorToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(216, 6);
            // 
            // importFromImageToolStripMenuItem
            // 
            this.importFromImageToolStripMenuItem.Name = "importFromImageToolStripMenuItem";
            this.importFromImageToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.importFromImageToolStripMenuItem.Text = "Import Graphic from image";
            this.importFromImageToolStripMenuItem.Click += new System.EventHandler(this.importFromImageToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.gridToolStripMenuItem,
            this.elementGridToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // gridToolStripMenuItem
            // 
            this.gridToolStripMenuItem.Checked = true;
            this.gridToolStripMenuItem.CheckOnClick = true;
            this.gridToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.gridToolStripMenuItem.Name = "gridToolStripMenuItem";
            this.gridToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.gridToolStripMenuItem.Text = "Pixel Grid";
            this.gridToolStripMenuItem.CheckedChanged += new System.EventHandler(this.drawPixelGridChanged);
            // 
            // elementGridToolStripMenuItem
            // 
            this.elementGridToolStripMenuItem.Checked = true;
            this.elementGridToolStripMenuItem.CheckOnClick = true;
            this.elementGridToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.elementGridToolStripMenuItem.Name = "elementGridToolStripMenuItem";
            this.elementGridToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.elementGridToolStripMenuItem.Text = "Element Grid";
            this.elementGridToolStripMenuItem.CheckedChanged += new System.EventHandler(this.drawElementGridChanged);
            // 
            // labelGraphic
            // 
            this.labelGraphic.AutoSize = true;
            this.labelGraphic.Location = new System.Drawing.Point(13, 28);
            this.labelGraphic.Name = "labelGraphic";
            this.labelGraphic.Size = new System.Drawing.Size(47, 13);
            this.labelGraphic.TabIndex = 3;
            this.labelGraphic.Text = "Graphic:";
            // 
            // graphicSelect
            // 
            this.graphicSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graphicSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.graphicSelect.FormattingEnabled = true;
            this.graphicSelect.Location = new System.Drawing.Point(66, 25);
            this.graphicSelect.Name = "graphicSelect";
            this.graphicSelect.Size = new System.Drawing.Size(600, 21);
            this.graphicSelect.TabIndex = 4;
            this.graphicSelect.SelectedIndexChanged += new System.EventHandler(this.selectedGraphicChanged);
            // 
            // labelGraphicInfo
            // 
            this.labelGraphicInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelGraphicInfo.Location = new System.Drawing.Point(672, 28);
            this.labelGraphicInfo.Name = "labelGraphicInfo";
            this.labelGraphicInfo.Size = new System.Drawing.Size(100, 13);
            this.labelGraphicInfo.TabIndex = 5;
            this.labelGraphicInfo.Text = "(128 x 128) x 99";
            this.labelGraphicInfo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelPosition
            // 
            this.labelPosition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelPosition.AutoSize = true;
            this.labelPosition.Location = new System.Drawing.Point(0, 744);
            this.labelPosition.Name = "labelPosition";
            this.labelPosition.Size = new System.Drawing.Size(25, 13);
            this.labelPosition.TabIndex = 7;
            this.labelPosition.Text = "0, 0";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // labelTemplate
            // 
            this.labelTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTemplate.Location = new System.Drawing.Point(491, 744);
            this.labelTemplate.Name = "labelTemplate";
            this.labelTemplate.Size = new System.Drawing.Size(281, 13);
            this.labelTemplate.TabIndex = 8;
            this.labelTemplate.Text = "Template:";
            // 
            // graphicView1
            // 
            this.graphicView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graphicView1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.graphicView1.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.graphicView1.DisplayedGraphic = null;
            this.graphicView1.DrawElementGrid = false;
            this.graphicView1.DrawPixelGrid = false;
            this.graphicView1.ElementGridColor = System.Drawing.Color.Red;
            this.graphicView1.ForegroundColor = System.Drawing.Color.Lime;
            this.graphicView1.HighlightColor = System.Drawing.Color.DarkSeaGreen;
            this.graphicView1.HighlightMouse = true;
            this.graphicView1.Location = new System.Drawing.Point(0, 50);
            this.graphicView1.Name = "graphicView1";
            this.graphicView1.OnMousePixelTransition = null;
            this.graphicView1.PixelGridColor = System.Drawing.Color.Black;
            this.graphicView1.PixelSize = 10;
            this.graphicView1.Size = new System.Drawing.Size(784, 687);
            this.graphicView1.TabIndex = 2;
            this.graphicView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.graphicViewMouseDown);
            this.graphicView1.MouseLeave += new System.EventHandler(this.graphicViewMouseLeave);
            this.graphicView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.graphicViewMouseUp);
            // 
            // GPEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 761);
            this.Controls.Add(this.labelTemplate);
            this.Controls.Add(this.labelPosition);
            this.Controls.Add(this.labelGraphicInfo);
            this.Controls.Add(this.graphicSelect);
            this.Controls.Add(this.labelGraphic);
            this.Controls.Add(this.graphicView1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "GPEdit";
            this.Text = "Graphics Pack Editor";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuFile;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuGraphic;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importFromImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gridToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem elementGridToolStripMenuItem;
        private GraphicView graphicView1;
        private System.Windows.Forms.ToolStripMenuItem invertColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Label labelGraphic;
        private System.Windows.Forms.ComboBox graphicSelect;
        private System.Windows.Forms.Label labelGraphicInfo;
        private System.Windows.Forms.Label labelPosition;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.Label labelTemplate;
    }
}
