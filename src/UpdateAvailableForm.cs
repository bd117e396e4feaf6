/*
 * Builds a modal dialog that shows the running version next to `update.Version`, the update's
 * release notes, and a pair of buttons. The whole layout is created in the constructor, and there
 * are no event handlers. Each button carries a `DialogResult` value. Clicking either one closes a
 * dialog opened with `ShowDialog` and reports the choice through the form's `DialogResult`.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RavvedimentoCalc;

/// <summary>
/// Dialog that announces an available update.
/// </summary>
internal sealed class UpdateAvailableForm : Form
{
    /// <summary>
    /// Initializes a new instance of this class.
    /// </summary>
    /// <param name="currentVersion">The current version.</param>
    /// <param name="update">The new version information.</param>
    internal UpdateAvailableForm(Version currentVersion, ApplicationUpdate update)
    {
        // Both arguments are checked before any control exists. Later, `currentVersion` and
        // `update.Version` are concatenated into a label and `update.Notes` is read, so a null
        // here would fail partway through building the form.
        ArgumentNullException.ThrowIfNull(currentVersion, TextLookup.Get(1156140838));
        // The parameter names passed to the exception come from `TextLookup` rather than from
        // literals.
        ArgumentNullException.ThrowIfNull(update, TextLookup.Get(1156140845));
        // `mainPanel` stacks four rows: an 82-pixel header, an auto-sized version line, the notes
        // box taking all leftover height, and an auto-sized button area. In high-contrast mode the
        // header's fixed blue and white give way to the system highlight colors. Notes that are
        // null or whitespace are replaced by a lookup text. Because `buttonFlow` runs right to
        // left, `cancelButton` is added first and sits rightmost, with OK to its left.
        // `AcceptButton` and `CancelButton` bind Enter and Esc, and `ActiveControl` starts focus
        // on OK.
        Text = TextLookup.Get(1156140848); Font = new Font(TextLookup.Get(1156140481), 9.0F); AutoScaleDimensions = new SizeF(96F, 96F); AutoScaleMode = AutoScaleMode.Dpi; ClientSize = new Size(660, 500); MinimumSize = new Size(570, 460); StartPosition = FormStartPosition.CenterParent; Label currentVersionLabel; TableLayoutPanel mainPanel, headerPanel; ShowInTaskbar = MinimizeBox = MaximizeBox = false; mainPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 }; mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 82F)); mainPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize)); mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F)); mainPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize)); Controls.Add(mainPanel); headerPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Padding = new(20, 12, 20, 12), Margin = Padding.Empty, BackColor = SystemInformation.HighContrast ? SystemColors.Highlight : Color.FromArgb(32, 69, 116), ForeColor = SystemInformation.HighContrast ? SystemColors.HighlightText : Color.White }; headerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); headerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 60F)); headerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 40F)); headerPanel.Controls.Add(new Label { Text = TextLookup.Get(1156141021), AutoSize = true, Font = new(Font.FontFamily, 14F, FontStyle.Bold), Margin = Padding.Empty }, 0, 0); headerPanel.Controls.Add(new Label { Text = TextLookup.Get(1156140932), AutoSize = true, Margin = Padding.Empty }, 0, 1); mainPanel.Controls.Add(headerPanel, 0, 0); currentVersionLabel = new Label { Text = TextLookup.Get(1156140971) + currentVersion + TextLookup.Get(1156137039) + update.Version, AutoSize = true, Dock = DockStyle.Fill, Padding = new(18, 16, 18, 14), Margin = Padding.Empty }; mainPanel.Controls.Add(currentVersionLabel, 0, 1); GroupBox groupBoxRelease = new GroupBox { Text = TextLookup.Get(1156136960), Dock = DockStyle.Fill, Padding = new(10, 8, 10, 10), Margin = new(18, 0, 18, 12) }; groupBoxRelease.Controls.Add(new TextBox { Name = TextLookup.Get(1156136992), Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, WordWrap = true, BackColor = SystemColors.Window, ForeColor = SystemColors.WindowText, BorderStyle = BorderStyle.FixedSingle, AccessibleName = TextLookup.Get(1156136960), Text = string.IsNullOrWhiteSpace(update.Notes) ? TextLookup.Get(1156137022) : update.Notes }); mainPanel.Controls.Add(groupBoxRelease, 0, 2); TableLayoutPanel buttonPanel; FlowLayoutPanel buttonFlow; Button cancelButton, okButton; buttonPanel = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 1, RowCount = 2, Padding = new(18, 0, 18, 14), Margin = Padding.Empty }; buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); buttonPanel.Controls.Add(new Label { AutoSize = true, Dock = DockStyle.Fill, Text = TextLookup.Get(1156137186), Margin = new(0, 0, 0, 12) }, 0, 0); buttonFlow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, WrapContents = true, Margin = Padding.Empty }; cancelButton = new Button { Name = TextLookup.Get(1156137299), Text = TextLookup.Get(1156137314), DialogResult = DialogResult.Cancel, AutoSize = true, MinimumSize = new(100, 32), Margin = new(8, 0, 0, 0) }; buttonFlow.Controls.Add(cancelButton); okButton = new Button { Name = TextLookup.Get(1156137330), Text = TextLookup.Get(1156137226), DialogResult = DialogResult.OK, AutoSize = true, MinimumSize = new(180, 32), Margin = Padding.Empty }; buttonFlow.Controls.Add(okButton); buttonPanel.Controls.Add(buttonFlow, 0, 1); mainPanel.Controls.Add(buttonPanel, 0, 3); AcceptButton = okButton; CancelButton = cancelButton; ActiveControl = okButton;
    }
}
