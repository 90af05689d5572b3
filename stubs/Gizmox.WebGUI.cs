// Stand-in for the Gizmox.WebGUI (Visual WebGUI) web framework, which cannot be had here. Each
// Gizmox.WebGUI.Forms type the pop-ups use is a thin subclass of its System.Windows.Forms twin
// (Mono runs those), adding only the web-only members the forms set and the members whose types
// must be the framework's own. HtmlBox shows its Html as plain text: there is no renderer.
using System;
using SWF = System.Windows.Forms;

namespace Gizmox.WebGUI.Common
{
    public enum DownloadContentType
    {
        Excel
    }
}

namespace Gizmox.WebGUI.Forms
{
    // The values are those of the System.Windows.Forms twins, so a cast carries them over.
    [Flags]
    public enum AnchorStyles
    {
        Top = 1,
        Bottom = 2,
        Right = 8
    }

    public enum DockStyle
    {
        Top = 1
    }

    public enum FlatStyle
    {
        Flat = 0
    }

    public enum FormBorderStyle
    {
        Sizable = 4,
        FixedToolWindow = 5
    }

    public enum DataGridViewColumnHeadersHeightSizeMode
    {
        AutoSize = 2
    }

    public enum DataGridViewAutoSizeColumnMode
    {
        Fill = 16
    }

    public struct Padding
    {
        public Padding(int all)
        {
            All = all;
        }

        public int All { get; }
    }

    public class Form : SWF.Form
    {
        public string CustomTemplate { get; set; }

        // In the web framework a form's Size is the area its controls are laid out in.
        public new System.Drawing.Size Size
        {
            get { return ClientSize; }
            set { ClientSize = value; }
        }

        public new FormBorderStyle FormBorderStyle
        {
            get { return (FormBorderStyle)base.FormBorderStyle; }
            set { base.FormBorderStyle = (SWF.FormBorderStyle)value; }
        }
    }

    public class Button : SWF.Button
    {
        public string CustomTemplate { get; set; }

        public new AnchorStyles Anchor
        {
            get { return (AnchorStyles)base.Anchor; }
            set { base.Anchor = (SWF.AnchorStyles)value; }
        }
    }

    public class GroupBox : SWF.GroupBox
    {
        public new FlatStyle FlatStyle
        {
            get { return (FlatStyle)base.FlatStyle; }
            set { base.FlatStyle = (SWF.FlatStyle)value; }
        }
    }

    public class RadioButton : SWF.RadioButton
    {
    }

    public class CheckBox : SWF.CheckBox
    {
    }

    public class ToolTip : SWF.ToolTip
    {
    }

    public class DataGridViewRow : SWF.DataGridViewRow
    {
    }

    public class DataGridViewCellEventArgs : SWF.DataGridViewCellEventArgs
    {
        public DataGridViewCellEventArgs(int columnIndex, int rowIndex) : base(columnIndex, rowIndex)
        {
        }
    }

    public class DataGridView : SWF.DataGridView
    {
        public DataGridView()
        {
            // Added rows are clones of the template, so they are the framework's rows too.
            RowTemplate = new DataGridViewRow();
        }

        public bool AllowDrag { get; set; }

        public string CustomTemplate { get; set; }

        public bool UseInternalPaging { get; set; }

        public new DataGridViewColumnHeadersHeightSizeMode ColumnHeadersHeightSizeMode
        {
            get { return (DataGridViewColumnHeadersHeightSizeMode)base.ColumnHeadersHeightSizeMode; }
            set { base.ColumnHeadersHeightSizeMode = (SWF.DataGridViewColumnHeadersHeightSizeMode)value; }
        }

        public new event EventHandler<DataGridViewCellEventArgs> CellValueChanged;

        protected override void OnCellContentClick(SWF.DataGridViewCellEventArgs e)
        {
            base.OnCellContentClick(e);
            // As in the web framework, a tick is sent at once, not when the cell is left.
            if (CurrentCell is SWF.DataGridViewCheckBoxCell)
            {
                EndEdit();
            }
        }

        protected override void OnCellValueChanged(SWF.DataGridViewCellEventArgs e)
        {
            base.OnCellValueChanged(e);
            CellValueChanged?.Invoke(this, new DataGridViewCellEventArgs(e.ColumnIndex, e.RowIndex));
        }
    }

    public class DataGridViewColumn : SWF.DataGridViewColumn
    {
        public DataGridViewColumn(SWF.DataGridViewCell cellTemplate) : base(cellTemplate)
        {
        }
    }

    public class DataGridViewCheckBoxColumn : DataGridViewColumn
    {
        public DataGridViewCheckBoxColumn() : base(new SWF.DataGridViewCheckBoxCell())
        {
        }
    }

    public class DataGridViewTextBoxColumn : DataGridViewColumn
    {
        public DataGridViewTextBoxColumn() : base(new SWF.DataGridViewTextBoxCell())
        {
        }

        public new DataGridViewAutoSizeColumnMode AutoSizeMode
        {
            get { return (DataGridViewAutoSizeColumnMode)base.AutoSizeMode; }
            set { base.AutoSizeMode = (SWF.DataGridViewAutoSizeColumnMode)value; }
        }
    }

    public class LinkLabelLinkClickedEventArgs : SWF.LinkLabelLinkClickedEventArgs
    {
        public LinkLabelLinkClickedEventArgs(SWF.LinkLabel.Link link) : base(link)
        {
        }
    }

    public delegate void LinkLabelLinkClickedEventHandler(object sender, LinkLabelLinkClickedEventArgs e);

    public class LinkLabel : SWF.LinkLabel
    {
        public bool ClientMode { get; set; }

        public new event LinkLabelLinkClickedEventHandler LinkClicked;

        protected override void OnLinkClicked(SWF.LinkLabelLinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            LinkClicked?.Invoke(this, new LinkLabelLinkClickedEventArgs(e.Link));
        }
    }

    public class HtmlBox : SWF.TextBox
    {
        public HtmlBox()
        {
            Multiline = true;
            ReadOnly = true;
        }

        public string Html
        {
            get { return Text; }
            set { Text = value; }
        }

        public string ContentType { get; set; }

        public int Expires { get; set; }

        public new DockStyle Dock
        {
            get { return (DockStyle)base.Dock; }
            set { base.Dock = (SWF.DockStyle)value; }
        }

        public new Padding Padding
        {
            get { return new Padding(base.Padding.All); }
            set { base.Padding = new SWF.Padding(value.All); }
        }
    }
}
