internal sealed partial class InputErrorHighlighter : IDisposable {
    private readonly ErrorProvider errorProvider;
    private readonly Action onStateChanged;
    /// <summary>
    /// Base colours are kept per control so they can be put back when the error clears.
    /// </summary>
    private readonly Dictionary<Control, (Color BaseBackground, Color BaseForeground, bool? Readonly)> controlStyles = [];
    private readonly Dictionary<DataGridViewCell, (DataGridViewCellStyle BaseStyle, string BaseError)> cellStyles = [];
    private readonly Dictionary<Control, (Panel Panel, Label Label, Color BaseBackground, Color BaseForeground)> badges = [];

    internal InputErrorHighlighter(Form form, Action onStateChanged) {
        this.onStateChanged = onStateChanged;
        // Icons stay steady instead of blinking.
        this.errorProvider = new ErrorProvider {
            ContainerControl = form,
            BlinkStyle = ErrorBlinkStyle.NeverBlink
        };
        // Registered so the highlighter learns when its form is disposed.
        form.Disposed += OnFormDisposed;
    }

    public void Dispose() {
        this.errorProvider.Dispose();
        this.controlStyles.Clear();
        this.cellStyles.Clear();
        this.badges.Clear();
    }
}
