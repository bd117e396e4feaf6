internal sealed partial class InputErrorHighlighter : IDisposable {
    private readonly ErrorProvider errorProvider;
    private readonly Action onStateChanged;
    /// <summary>
    /// The colours a control had before its first error, kept until the error is cleared; the
    /// ReadOnly slot is null for controls that aren't TextBoxBase.
    /// </summary>
    private readonly Dictionary<Control, (Color BaseBackground, Color BaseForeground, bool? Readonly)> controlStyles = [];
    private readonly Dictionary<DataGridViewCell, (DataGridViewCellStyle BaseStyle, string BaseError)> cellStyles = [];
    /// <summary>
    /// The frame panel and caption label for each framed control, with their colours when framed,
    /// used to restore them.
    /// </summary>
    private readonly Dictionary<Control, (Panel Panel, Label Label, Color BaseBackground, Color BaseForeground)> badges = [];

    /// <summary>
    /// The ErrorProvider's icons never blink; the highlighter disposes itself when the form is
    /// disposed.
    /// </summary>
    internal InputErrorHighlighter(Form form, Action onStateChanged) {
        this.onStateChanged = onStateChanged;
        this.errorProvider = new ErrorProvider {
            ContainerControl = form,
            BlinkStyle = ErrorBlinkStyle.NeverBlink
        };
        form.Disposed += OnFormDisposed;
    }

    /// <summary>
    /// Places the control in a frame with room for its error badge and returns the frame; the
    /// caption label turns red with the frame while the control holds an error.
    /// </summary>
    internal Control Frame(Control control, Label label) {
        // The extra 24 pixels of width leave room for the error icon, and 2 pixels sit on each
        // side of the height; a 100×20 control gets a 124×24 frame.
        Panel panel = new() { Size = new Size(control.Width + 24, control.Height + 4), Margin = control.Margin };
        control.Location = new Point(2, 2);
        panel.Controls.Add(control);
        this.errorProvider.SetIconPadding(control, 2);
        this.badges[control] = (panel, label, panel.BackColor, label.ForeColor);
        return panel;
    }

    /// <summary>
    /// Watches the control and calls back whenever the user changes it.
    /// </summary>
    internal void Watch(Control control) {
        // Every watched control calls the same callback, which carries no information about which
        // control changed.
        EventHandler changed = (_, _) => this.onStateChanged();
        switch (control) {
            case CheckBox box: box.CheckedChanged += changed; break;
            case DateTimePicker picker: picker.ValueChanged += changed; break;
            case ComboBox combo: combo.SelectedIndexChanged += changed; break;
            default: control.TextChanged += changed; break;
        }
    }

    /// <summary>
    /// Marks the control with the message, or with an empty message puts its own colours back.
    /// </summary>
    internal void SetError(Control control, string message) {
        this.errorProvider.SetError(control, message);
        // A control that was never framed yields a default tuple with a null Panel, which the
        // checks below skip.
        this.badges.TryGetValue(control, out var badge);
        if (message.Length > 0) {
            // Only the first error records colours, so a repeated error doesn't save MistyRose as
            // the base colour.
            if (!this.controlStyles.ContainsKey(control)) {
                this.controlStyles[control] = (control.BackColor, control.ForeColor, (control as TextBoxBase)?.ReadOnly);
            }
            control.BackColor = Color.MistyRose;
            control.ForeColor = Color.DarkRed;
            if (badge.Panel != null) {
                badge.Panel.BackColor = Color.Red;
                badge.Label.ForeColor = Color.Red;
            }
        } else if (this.controlStyles.TryGetValue(control, out var style)) {
            control.BackColor = style.BaseBackground;
            control.ForeColor = style.BaseForeground;
            if (badge.Panel != null) {
                badge.Panel.BackColor = badge.BaseBackground;
                badge.Label.ForeColor = badge.BaseForeground;
            }
            this.controlStyles.Remove(control);
        }
    }

    private void OnFormDisposed(object sender, EventArgs e) {
        this.Dispose();
    }

    /// <summary>
    /// Forgets the saved colours without restoring them on the controls.
    /// </summary>
    public void Dispose() {
        this.errorProvider.Dispose();
        this.controlStyles.Clear();
        this.cellStyles.Clear();
        this.badges.Clear();
    }
}
