// Stand-in for DevExpress WinForms v19.1 printing (DevExpress.XtraPrinting, .Preview): only the
// members this project calls. A link prints what its grid shows through System.Drawing.Printing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.StandIn;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraPrinting
{
    public interface IPrintingSystem { }

    public class XtraPageSettingsBase
    {
        public bool Landscape { get; set; }
    }

    public class PrintingSystemBase : Component, IPrintingSystem
    {
        public XtraPageSettingsBase PageSettings { get; } = new XtraPageSettingsBase();

        internal PrintDocument Document { get; set; }
    }

    /// <summary>Holds the document a link created; previews it or sends it to the printer.</summary>
    public class PrintingSystem : PrintingSystemBase
    {
        private PrintPreviewFormEx _preview;

        public PrintPreviewFormEx PreviewFormEx => _preview ?? (_preview = new PrintPreviewFormEx { Document = Document });

        public void Print() { Document?.Print(); }
    }

    public class XlsxExportOptions { }

    public class PdfExportOptions { }

    /// <summary>A grid or pivot grid that can hand over the rows and columns it shows.</summary>
    internal interface IPrintableTable
    {
        ExportTable GetExportTable();
        void OnPrintInitialize(PrintingSystemBase printingSystem);
    }

    /// <summary>Prints its Component's shown rows and columns with its page settings.</summary>
    public class PrintableComponentLink : Component
    {
        private readonly PrintingSystem _printingSystem;

        public PrintableComponentLink(PrintingSystem printingSystem) { _printingSystem = printingSystem; }

        public IComponent Component { get; set; }
        public bool Landscape { get; set; }
        public Margins Margins { get; set; } = new Margins(100, 100, 100, 100);
        public bool EnablePageDialog { get; set; }
        public PaperKind PaperKind { get; set; } = PaperKind.A4;

        public void CreateDocument()
        {
            var table = Component as IPrintableTable;
            table?.OnPrintInitialize(_printingSystem);
            var document = new TablePrintDocument(() => table?.GetExportTable() ?? new ExportTable(), this);
            _printingSystem.Document = document;
            _printingSystem.PreviewFormEx.Document = document;
        }

        internal bool IsLandscape => Landscape || _printingSystem.PageSettings.Landscape;

        /// <summary>The page in hundredths of an inch, turned for landscape.</summary>
        internal Size PageSize
        {
            get
            {
                var size = PaperKind == PaperKind.Letter ? new Size(850, 1100) : new Size(827, 1169);
                return IsLandscape ? new Size(size.Height, size.Width) : size;
            }
        }

        internal PageSettings Apply(PageSettings settings)
        {
            settings.Landscape = IsLandscape;
            settings.Margins = Margins;
            var size = settings.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(p => p.Kind == PaperKind);
            if (size != null) settings.PaperSize = size;
            return settings;
        }
    }

    /// <summary>Prints a table: the header on every page, rows below it, columns sharing the page width.</summary>
    internal sealed class TablePrintDocument : PrintDocument
    {
        private readonly Func<ExportTable> _table;
        private readonly PrintableComponentLink _link;
        private ExportTable _current;
        private int _row;

        public TablePrintDocument(Func<ExportTable> table, PrintableComponentLink link)
        {
            _table = table;
            _link = link;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            Start();
            _link.Apply(DefaultPageSettings);
        }

        protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
        {
            base.OnQueryPageSettings(e);
            e.PageSettings = _link.Apply(e.PageSettings);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // Drawn in points: in the printer's default unit (hundredths of an inch) libgdiplus misplaces text and clips it away.
            e.Graphics.PageUnit = GraphicsUnit.Point;
            var m = e.MarginBounds;
            e.HasMorePages = DrawPage(e.Graphics, Rectangle.Round(new RectangleF(m.X * 0.72f, m.Y * 0.72f, m.Width * 0.72f, m.Height * 0.72f)));
        }

        /// <summary>The pages drawn as pictures, one unit a pixel, without a printer.</summary>
        internal List<Bitmap> RenderPages()
        {
            Start();
            var pages = new List<Bitmap>();
            var size = _link.PageSize;
            var m = _link.Margins;
            bool more;
            do
            {
                var page = new Bitmap(size.Width, size.Height);
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    more = DrawPage(g, new Rectangle(m.Left, m.Top, size.Width - m.Left - m.Right, size.Height - m.Top - m.Bottom));
                }
                pages.Add(page);
            } while (more);
            return pages;
        }

        private void Start()
        {
            _current = _table();
            _row = 0;
        }

        /// <summary>Draws the header and as many rows as fit; true while rows are left.</summary>
        private bool DrawPage(Graphics g, Rectangle bounds)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            using (var bold = new Font(font, FontStyle.Bold))
            {
                var height = font.GetHeight(g) + 4;
                var width = _current.Headers.Count == 0 ? 0 : (float)bounds.Width / _current.Headers.Count;
                var y = (float)bounds.Top;
                Draw(g, _current.Headers, bounds.Left, y, width, height, bold);
                y += height;
                var first = _row;
                while (_row < _current.Texts.Count && (y + height <= bounds.Bottom || _row == first))
                {
                    Draw(g, _current.Texts[_row++], bounds.Left, y, width, height, font);
                    y += height;
                }
            }
            return _row < _current.Texts.Count;
        }

        private static void Draw(Graphics g, IList<string> cells, float x, float y, float width, float height, Font font)
        {
            using (var format = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter })
                for (var c = 0; c < cells.Count; c++)
                {
                    var cell = new RectangleF(x + c * width, y, width, height);
                    g.DrawRectangle(Pens.Gray, cell.X, cell.Y, cell.Width, cell.Height);
                    g.DrawString(cells[c] ?? "", font, Brushes.Black, RectangleF.Inflate(cell, -2, -1), format);
                }
        }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>
    /// The print preview window: the document's pages one below the other, drawn without a printer,
    /// and a button that prints them.
    /// </summary>
    public class PrintPreviewFormEx : Form
    {
        private readonly FlowLayoutPanel _pages = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = SystemColors.AppWorkspace };

        public PrintPreviewFormEx()
        {
            Text = "Preview";
            Size = new Size(900, 700);
            var tools = new ToolStrip();
            tools.Items.Add("Print", null, (s, e) => Document?.Print());
            Controls.Add(_pages);
            Controls.Add(tools);
        }

        internal PrintDocument Document { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _pages.Controls.Clear();
            foreach (var page in (Document as TablePrintDocument)?.RenderPages() ?? new List<Bitmap>())
                _pages.Controls.Add(new PictureBox { Image = page, Size = page.Size, Margin = new Padding(10) });
        }
    }
}
