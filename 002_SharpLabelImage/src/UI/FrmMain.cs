/*
 * Hosts a zoomable picture box on which rectangular tags are drawn, resized, named, renamed and
 * deleted over one loaded image, with a checkable list of the tag names that shows or hides them.
 * The current image and its tags live in one TagsContainer: every action that brings in another
 * image (capture, load, previous, next, edit window) saves the current container first, and
 * LoadContainer then replaces and disposes it. The mouse handlers share _tag, _cursorPosition and
 * the two mode flags: MouseDown starts a tag, MouseMove either finds the tag under the cursor or
 * resizes it, and MouseUp names or discards the new tag or opens the rename/delete menu. Most
 * handlers call StopAll first, so a pending draw or resize mode does not carry over into a dialog
 * or a new image.
 */
using Geonoesis.WinForm.Controls;
using SharpLabelImage.ApplicationStorage;
using SharpLabelImage.Components;
using SharpLabelImage.Extensions;
using SharpLabelImage.Properties;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SharpLabelImage.UI
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Created in the constructor and docked over panelPictureBox. Mouse locations go through
        /// its CurrentViewToPicture before they reach a Tag.
        /// </summary>
        private readonly ZoomablePictureBox _pcbCapture;
        /// <summary>
        /// The tag being drawn, or the tag last found by the hover scan in MouseMove. It is cleared
        /// when a new tag is cancelled or when all tags are deleted.
        /// </summary>
        private Tag _tag;
        /// <summary>
        /// Owned by the form: LoadContainer disposes the previous one and FormClosing disposes the
        /// last one.
        /// </summary>
        private TagsContainer _container;
        /// <summary>
        /// The part of _tag that was under the cursor at the last hover scan. It is passed to
        /// ResizeBasedOn while resizing.
        /// </summary>
        private CursorPosition _cursorPosition;

        /// <summary>
        /// StartDrawing and StartResizing each clear the other flag, so the two modes are never on
        /// together.
        /// </summary>
        private bool _drawingEnabled;
        private bool _resizingEnabled;

        #region c-tor

        public FrmMain()
        {
            InitializeComponent();
            // Parent is set in the initializer and the box is also added to the panel's Controls.
            // Dock Fill makes it follow the anchored panel when the form resizes.
            _pcbCapture = new ZoomablePictureBox() { Parent = panelPictureBox };
            panelPictureBox.Controls.Add(_pcbCapture);
            _pcbCapture.Dock = DockStyle.Fill;
            _pcbCapture.MouseDown += PbCapture_MouseDown;
            _pcbCapture.MouseMove += PbCapture_MouseMove;
            _pcbCapture.MouseUp += PbCapture_MouseUp;
            listViewLabels.ItemChecked += ListViewLabels_ItemChecked;
            listViewLabels.SelectedIndexChanged += ListViewLabels_SelectedIndexChanged;
            // Must run after InitializeComponent, because it reads the button height that the
            // designer sets.
            SetArrowButtons();
            SetImageSaveFolderLabel();
            SetSampleSaveFolderToolTip();
            // Capture and Draw Tag stay disabled until both save folders exist; the two calls
            // above ask for missing folders, so this comes after them.
            SetButtonsEnableStatus();
        }

        #endregion c-tor

        #region helpers

        /// <summary>
        /// Leaves draw and resize mode together. It is called first in nearly every handler, so a
        /// button click or a dialog cancels any half-finished mouse operation.
        /// </summary>
        private void StopAll()
        {
            StopDrawing();
            StopResizing();
        }

        /// <summary>
        /// After this, the next left MouseDown on the picture creates a new tag.
        /// </summary>
        private void StartDrawing()
        {
            Cursor = Cursors.Cross;
            _drawingEnabled = true;
            _resizingEnabled = false;
        }

        /// <summary>
        /// StopResizing does not touch the cursor; the next hover scan in MouseMove sets it again.
        /// </summary>
        private void StopDrawing()
        {
            Cursor = Cursors.Default;
            _drawingEnabled = false;
        }

        private void StartResizing()
        {
            _drawingEnabled = false;
            _resizingEnabled = true;
        }

        private void StopResizing()
        {
            _resizingEnabled = false;
        }

        /// <summary>
        /// ListViewItem.Name is the key, so each label appears only once. For example, "cat",
        /// "cat", "dog" gives two items. The ItemChecked handler is detached while items are added
        /// with Checked = true, so adding a label does not toggle tag visibility or borders.
        /// </summary>
        private void UpdateListViewLabels(params string[] labels)
        {
            listViewLabels.ItemChecked -= ListViewLabels_ItemChecked; // not needed for new items
            foreach (string label in labels)
            {
                if (!listViewLabels.Items.ContainsKey(label))
                {
                    listViewLabels.Items.Add(new ListViewItem()
                    {
                        Text = label,
                        Name = label,
                        Checked = true
                    });
                }
            }
            listViewLabels.ItemChecked += ListViewLabels_ItemChecked;
        }

        private void SetButtonsEnableStatus()
        {
            btnCapture.Enabled = btnDrawTag.Enabled = Storage.CaptureFolderExists &&
                                                      Storage.SamplesFolderExists;
        }

        /// <summary>
        /// A null container leaves the current image, borders, list and labels untouched. Otherwise
        /// the picture box is switched to the new image and borders before the old container is
        /// disposed. Callers must save the old container before calling this, because it is
        /// disposed here.
        /// </summary>
        private void LoadContainer(TagsContainer container)
        {
            if (container != null)
            {
                _pcbCapture.Lines.Clear();

                _pcbCapture.Image = container.Capture.CapturedImage;
                _pcbCapture.AddTagBorderLines(container.Tags);

                pcbSample.Image = null;
                _container?.Dispose();
                _container = container;

                // The list is rebuilt from the tag names of the new container. Every item is added
                // as checked.
                listViewLabels.Items.Clear();
                UpdateListViewLabels(_container.Tags.Select(tag => tag.Name).ToArray());

                SetImageLabel();
            }
        }

        private void SetImageSaveFolderLabel()
        {
            Text = $"Label Image {Storage.CaptureSaveFolder}";
        }

        private void SetSampleSaveFolderToolTip()
        {
            btnChangeSamplesSaveFolder.ToolTipText = Storage.SamplesSaveFolder;
        }

        /// <summary>
        /// Requires _container to be set. It is only called from LoadContainer after the
        /// assignment.
        /// </summary>
        private void SetImageLabel()
        {
            lblImageName.Text = $@"Loaded image: {_container.Capture.ImageFileName}";
        }

        /// <summary>
        /// Removes one tag after confirmation. The label item stays while another tag shares the
        /// name: with two "cat" tags, deleting one keeps "cat" in the list. Nothing is saved here.
        /// </summary>
        private void DeleteTag(Tag tag)
        {
            StopAll();
            if (MessageBox.Show("This tag will be deleted. Are you sure?", @"Label image", MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.OK)
            {
                _container.Tags.Remove(tag);
                _pcbCapture.RemoveTagBorders(tag);
                if (_container.Tags.Where(t => t.Name == tag.Name).Count() == 0)
                {
                    listViewLabels.Items.RemoveByKey(tag.Name);
                }
            }
        }

        /// <summary>
        /// The label dialog opens pre-filled with the current name. Cancelling leaves newName equal
        /// to oldName, so nothing changes.
        /// </summary>
        private void RenameTag(Tag tag)
        {
            StopAll();
            if (_container != null)
            {
                string oldName = tag.Name;
                string newName = tag.Name;
                using (FrmLabelImage frm = new FrmLabelImage(tag.ThumbNail, tag.Name))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        newName = frm.SelectedLabel;
                    }
                }
                if (oldName != newName)
                {
                    _pcbCapture.RenameTags(newName, tag);
                    // The list is rebuilt from the container's tag names, and every item starts
                    // checked.
                    listViewLabels.Items.Clear();
                    UpdateListViewLabels(_container.Tags.Select(t => t.Name).ToArray());
                    // With the handler detached, unchecking items only syncs the checkboxes and
                    // does not change tag visibility. An item ends unchecked if any tag with that
                    // name is hidden.
                    listViewLabels.ItemChecked -= ListViewLabels_ItemChecked;
                    foreach (Tag t in _container.Tags.Where(t => !t.Visible).ToList())
                    {
                        int index = listViewLabels.Items.IndexOfKey(t.Name);
                        listViewLabels.Items[index].Checked = false;
                    }
                    listViewLabels.ItemChecked += ListViewLabels_ItemChecked;
                }
            }
        }

        /// <summary>
        /// Does nothing when no image has been loaded yet.
        /// </summary>
        private void SavePreviousContainer()
        {
            _container?.Save();
        }

        private void SetArrowButtons()
        {
            btnLoadPrevious.Text = @"←";
            btnLoadNext.Text =@"→";
            // The font size is half the button height in points. With the designer height of 57,
            // integer division gives 28.
            btnLoadPrevious.Font = btnLoadNext.Font =
                new Font("Microsoft Sans Serif", btnLoadPrevious.Height / 2);
            btnLoadPrevious.TextAlign = btnLoadNext.TextAlign = ContentAlignment.TopCenter;
        }

        /// <summary>
        /// Sets Visible on every tag whose name matches the toggled item, then adds or removes the
        /// border lines of those same tags.
        /// </summary>
        private void ListViewLabels_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            StopAll();
            string name = e.Item.Text;
            bool isVisible = e.Item.Checked;
            // Deferred query: it is enumerated again by AddTagBorderLines or RemoveTagBorders
            // after the loop below.
            var tags = _container.Tags.Where(tag => tag.Name == name);
            foreach (Tag tag in tags)
            {
                tag.Visible = isVisible;
            }

            if (isVisible)
            {
                _pcbCapture.AddTagBorderLines(tags);
            }
            else
            {
                _pcbCapture.RemoveTagBorders(tags);
            }
        }

        /// <summary>
        /// When the selection becomes empty, the previous sample image stays in pcbSample.
        /// </summary>
        private void ListViewLabels_SelectedIndexChanged(object sender, EventArgs e)
        {
            StopAll();
            var selectedItems = listViewLabels.SelectedItems;
            string sampleLabel = selectedItems.Count > 0 ? selectedItems[0].Text : string.Empty;
            if (!string.IsNullOrEmpty(sampleLabel))
            {
                pcbSample.SetImageFromFile(Storage.GetSampleImageFile(sampleLabel, true));
            }
        }

        #endregion helpers

        #region Events

        #region Form

        /// <summary>
        /// Ctrl+S, Ctrl+L, Ctrl+N and Ctrl+D run only when their button or menu item is enabled,
        /// matching a click. Ctrl+E and the arrow keys are not gated. The key is always passed on
        /// to the base implementation afterwards.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Control | Keys.S:
                    if (btnSave.Enabled)
                    {
                        BtnSave_Click(btnSave, EventArgs.Empty);
                    }
                    break;
                case Keys.Control | Keys.L:
                    if (btnLoadImage.Enabled)
                    {
                        BtnLoadImage_Click(btnLoadImage, EventArgs.Empty);
                    }
                    break;
                case Keys.Control | Keys.N:
                    if (btnCapture.Enabled)
                    {
                        BtnCapture_Click(btnCapture, EventArgs.Empty);
                    }
                    break;
                case Keys.Control | Keys.D:
                    if (btnDrawTag.Enabled)
                    {
                        BtnDrawTag_Click(btnDrawTag, EventArgs.Empty);
                    }
                    break;
                case Keys.Control | Keys.E:
                    BtnReport_Click(btnReport, EventArgs.Empty);
                    break;
                case Keys.Left:
                    BtnLoadPrevious_Click(btnLoadPrevious, EventArgs.Empty);
                    break;
                case Keys.Right:
                    BtnLoadNext_Click(btnLoadNext, EventArgs.Empty);
                    break;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Only releases the container and the displayed image. Tags are written only by Save, by
        /// Delete all tags, or when another image is loaded.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            _container?.Dispose();
            _pcbCapture.Image?.Dispose();
        }

        #endregion Form

        #region Form Controls

        private void BtnSave_Click(object sender, EventArgs e)
        {
            StopAll();
            _container?.Save();
        }

        /// <summary>
        /// The current container is saved and replaced only when the area selection is confirmed.
        /// The factory runs inside the using block, so the form is still alive when it is read.
        /// </summary>
        private void BtnCapture_Click(object sender, EventArgs e)
        {
            StopAll();
            using (FrmSelectArea frm = new FrmSelectArea())
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    SavePreviousContainer();
                    LoadContainer(TagsContainer.FromScreenShot(frm));
                }
            }
        }

        private void BtnLoadImage_Click(object sender, EventArgs e)
        {
            StopAll();
            SavePreviousContainer();
            LoadContainer(TagsContainer.FromJpg());
        }

        private void BtnLoadPrevious_Click(object sender, EventArgs e)
        {
            StopAll();
            SavePreviousContainer();
            // Passes null when nothing is loaded. The current file name is read before
            // LoadContainer replaces _container.
            LoadContainer(TagsContainer.FromPreviousJpg(_container?.Capture?.ImageFileName));
        }

        private void BtnLoadNext_Click(object sender, EventArgs e)
        {
            StopAll();
            SavePreviousContainer();
            LoadContainer(TagsContainer.FromNextJpg(_container?.Capture?.ImageFileName));
        }

        /// <summary>
        /// The folder choice can change whether Capture and Draw Tag are allowed, so the enable
        /// state is computed again.
        /// </summary>
        private void BtnChangeImageSaveFolder_Click(object sender, EventArgs e)
        {
            StopAll();
            Storage.AskForCaptureImageSaveFolder();
            Text = $"Label Image - {Storage.CaptureSaveFolder}";
            SetButtonsEnableStatus();
            SetImageSaveFolderLabel();
        }

        private void BtnChangeSamplesSaveFolder_Click(object sender, EventArgs e)
        {
            StopAll();
            Storage.AskForSamplesSaveFolder();
            SetButtonsEnableStatus();
            SetSampleSaveFolderToolTip();
        }

        private void BtnDrawTag_Click(object sender, EventArgs e)
        {
            StartDrawing();
        }

        /// <summary>
        /// Clears the borders, the list, the tags, the current tag and the sample image. It then
        /// saves at once, unlike the single-tag delete.
        /// </summary>
        private void BtnDeleteTags_Click(object sender, EventArgs e)
        {
            StopAll();
            if (_container != null && MessageBox.Show("All screen shot tags will be deleted. Are you sure?", "Label image", MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.OK)
            {
                _pcbCapture.ClearAllBorders();
                listViewLabels.Items.Clear();
                _container.Tags.Clear();
                _tag = null;
                pcbSample.FreeImageResources();
                SavePreviousContainer();
            }
        }

        /// <summary>
        /// Opens a modeless edit window, and each call opens a new one. Before a label changes the
        /// current container is saved; afterwards the same image file is reloaded from disk, so the
        /// edited labels appear.
        /// </summary>
        private void BtnReport_Click(object sender, EventArgs e)
        {
            FrmEdit frm = new FrmEdit();
            frm.ReportImageChanged += Frm_ReportImageChanged;
            frm.LabelChanging += (s, args) => SavePreviousContainer();
            frm.LabelChanged += (s, args) => LoadContainer(TagsContainer.FromJpg(_container?.Capture.ImageFullPath));
            frm.Show();
        }

        /// <summary>
        /// The chosen folder is remembered in the settings as soon as it is picked. The import then
        /// runs on the UI thread, and the progress bar is visible only for its duration.
        /// </summary>
        private void BtnImportImages_Click(object sender, EventArgs e)
        {
            StopAll();
            string folder = string.Empty;
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = @"Select images folder for import";
                fbd.ShowNewFolderButton = false;
                fbd.SelectedPath = Settings.Default.ImportFolder;
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    folder = fbd.SelectedPath;
                    Settings.Default.ImportFolder = fbd.SelectedPath;
                    Settings.Default.Save();
                }
            }
            if (!string.IsNullOrEmpty(folder))
            {
                progressBar.Visible = true;
                string errors = Storage.ImportTaggedImages(folder, progressBar);
                // An empty error text means every image was imported without errors.
                string message = string.IsNullOrEmpty(errors)
                    ? "Images loaded"
                    : "Images loaded with errors\n\n" + errors;
                progressBar.Visible = false;
                MessageBox.Show(message, "SharpLabel Image", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// String.Equals compares ordinally, so a path that differs only in letter case still
        /// causes a reload. When nothing is loaded, the right side is null, Equals returns false
        /// and the file is loaded.
        /// </summary>
        private void Frm_ReportImageChanged(object sender, ReportImageChangedEventArgs e)
        {
            if (!e.ReportImageFile.Equals(_container?.Capture.ImageFullPath))
            {
                _container?.Save();
                LoadContainer(TagsContainer.FromJpg(e.ReportImageFile));
            }
        }

        #endregion Form Controls

        #region Picture Box

        /// <summary>
        /// Only the left button starts a tag, and only in draw mode with an image loaded.
        /// </summary>
        private void PbCapture_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (_drawingEnabled && _container != null)
            {
                // Pressing again while in draw mode starts a new tag; the previous one is disposed
                // here unless it is still in the container, as a hovered or named tag is.
                if (!_container.Tags.Contains(_tag))
                {
                    _tag?.Dispose();
                }
                _tag = new Tag(_pcbCapture.CurrentViewToPicture(e.Location.X, e.Location.Y));
                // The tag is added to the container right away, so MouseMove can resize it and
                // MouseUp can remove it again on cancel.
                _container.Tags.Add(_tag);
            }
        }

        private void PbCapture_MouseMove(object sender, MouseEventArgs e)
        {
            var position = _pcbCapture.CurrentViewToPicture(e.X, e.Y);
            // Hover scan: runs only with no button pressed and outside draw mode. It decides which
            // tag and which edge or corner a following drag will resize.
            if (!_drawingEnabled && e.Button == MouseButtons.None && _container != null) // Update cursor shape and position
            {
                var cursor = Cursors.Default;
                CursorPosition cp = CursorPosition.IsAway;
                Tag sizingTag = null;

                // Tags are tested in list order and the scan stops at the first hit, so for
                // overlapping tags the earliest one wins.
                for (int i = 0; i < (_container?.Tags.Count ?? 0) && cp == CursorPosition.IsAway; i++) // all while under mouse position
                {
                    sizingTag = _container.Tags[i];
                    cp = sizingTag.GetCursorPosition(position, out cursor);
                }

                // sizingTag is null only when there are no tags. With tags but no hit, it holds
                // the last tag scanned, and _cursorPosition stays IsAway.
                _tag = sizingTag ?? _tag;
                _cursorPosition = cp;
                Cursor = cursor;

                if (_cursorPosition != CursorPosition.IsAway)
                {
                    StartResizing();
                }
            }
            // Drag phase: draw mode stretches the new tag to the cursor, and resize mode moves the
            // edge or corner stored in _cursorPosition. Hidden tags are left unchanged.
            if (e.Button == MouseButtons.Left && (_drawingEnabled || _resizingEnabled))
            {
                if (_tag != null && _tag.Visible)
                {
                    if (_drawingEnabled)
                    {
                        _tag.ResizeBasedOn(position);
                        Cursor = Cursors.Cross;
                    }
                    else if (_resizingEnabled)
                    {
                        _tag.ResizeBasedOn(position, _cursorPosition);
                    }
                    _pcbCapture.AddTagBorderLines(_tag);
                }
            }
        }

        private void PbCapture_MouseUp(object sender, MouseEventArgs e)
        {
            if (_drawingEnabled && _tag != null && e.Button == MouseButtons.Left)
            {
                // The thumbnail is cut from the captured image so that the label dialog can show
                // the tagged region.
                _tag.SetThumbnail((Bitmap)_container?.Capture.CapturedImage);

                using (FrmLabelImage frm = new FrmLabelImage(_tag.ThumbNail, ""))
                {
                    // Cancelling or choosing an empty label discards the new tag and its borders.
                    if (frm.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(frm.SelectedLabel))
                    {
                        // Clears the list selection and the sample image, so no sample of another
                        // label stays on screen next to the new tag.
                        listViewLabels.SelectedItems.Clear();
                        _tag.Name = frm.SelectedLabel;
                        _pcbCapture.AddTagBorderLines(_tag);
                        UpdateListViewLabels(frm.SelectedLabel);
                        pcbSample.Image = null;
                    }
                    else
                    {
                        _container.Tags.Remove(_tag);
                        _pcbCapture.RemoveTagBorders(_tag);
                        _tag = null;
                    }
                }
            }

            // Both modes end on every mouse-up, whatever the button: one drag draws or resizes one
            // tag.
            StopDrawing();
            StopResizing();

            if (e.Button == MouseButtons.Right && _container != null) // show menu, rename or delete
            {
                var positionInPicture = _pcbCapture.CurrentViewToPicture(e.Location.X, e.Location.Y);
                // Only a visible tag under the pointer gets the menu. When several overlap, the
                // first one in the list is used.
                var tag = _container.Tags.Where(t => t.IsPointWithinBounds(positionInPicture) && t.Visible).FirstOrDefault();
                if (tag != null && _container != null)
                {
                    var menu = new ContextMenuStrip();
                    var renameTag = new ToolStripMenuItem() { Text = @"Rename" };
                    var deleteTag = new ToolStripMenuItem() { Text = @"Delete" };

                    // The lambdas keep the tag found at click time, so Rename and Delete act on
                    // that tag even if _tag changes meanwhile.
                    renameTag.Click += (s, args) => RenameTag(tag);
                    deleteTag.Click += (s, args) => DeleteTag(tag);

                    menu.Items.AddRange(new[] { renameTag, deleteTag });
                    menu.Show(_pcbCapture, e.X, e.Y - 5);
                }
            }
        }

        #endregion Picture Box

        #endregion Events
    }
}
