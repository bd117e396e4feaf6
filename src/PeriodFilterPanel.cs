/*
 * A user control that lays out a collecting-body selector, two optional dates and two option
 * checkboxes in a two-column grid, and raises Changed whenever any of them changes. The
 * constructor builds the grid and wires each control to one of three handlers, all of which raise
 * Changed. It then calls OrganChanged, so the dates and options start enabled only when a body is
 * selected. Callers read AssessmentDate and Excluded, and ApplyDefaults returns everything to the
 * first body with no dates or options.
 */
using System;
using System.Windows.Forms;

internal sealed partial class PeriodFilterPanel : UserControl
{
    internal event EventHandler? Changed;

    internal PeriodFilterPanel(bool noExemption = false)
    {
        Height = 180;
        Dock = DockStyle.Fill;

        // Five fixed-height rows hold, in order, the selector, the two date captions, the two
        // pickers and the two checkboxes; the two columns split the width evenly.
        var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5 };
        foreach (var height in new float[] { 24f, 20f, 28f, 32f, 50f })
        {
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        }
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));

        _organComboBox.Items.AddRange(["Agenzia delle Entrate", "ANCC", "INPS", "Comune", "Regione", "Inail"]);
        // With noExemption true no body is selected, so the OrganChanged call below leaves both
        // dates and both checkboxes disabled; the handler is not attached yet, so this assignment
        // raises no event.
        _organComboBox.SelectedIndex = noExemption ? -1 : 0;
        root.Controls.Add(_organComboBox, 0, 0);
        // The selector and both checkboxes span both columns, while the captions and pickers sit
        // side by side.
        root.SetColumnSpan(_organComboBox, 2);
        root.Controls.Add(new Label { Text = "Data riversamento", Dock = DockStyle.Fill }, 0, 1);
        root.Controls.Add(new Label { Text = "Data accertamento", Dock = DockStyle.Fill }, 1, 1);
        root.Controls.Add(_fromDatePicker, 0, 2);
        root.Controls.Add(_toDatePicker, 1, 2);
        root.Controls.Add(_earlierPaymentCheckBox, 0, 3);
        root.SetColumnSpan(_earlierPaymentCheckBox, 2);
        root.Controls.Add(_successionCheckBox, 0, 4);
        root.SetColumnSpan(_successionCheckBox, 2);

        Controls.Add(root);

        _organComboBox.SelectedIndexChanged += OrganChanged;

        foreach (var picker in new[] { _fromDatePicker, _toDatePicker })
        {
            picker.ValueChanged += DateChanged;
        }

        foreach (var toggle in new[] { _earlierPaymentCheckBox, _successionCheckBox })
        {
            toggle.CheckedChanged += OptionChanged;
        }

        // Called directly to set the initial enabled state; nothing can have subscribed to Changed
        // during construction, so no one is notified yet.
        OrganChanged();
    }

    private readonly ComboBox _organComboBox = new() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
    private readonly DateTimePicker _fromDatePicker = new() { ShowCheckBox = true, Checked = false, Format = DateTimePickerFormat.Short };
    private readonly DateTimePicker _toDatePicker = new() { ShowCheckBox = true, Checked = false, Format = DateTimePickerFormat.Short };
    private readonly CheckBox _earlierPaymentCheckBox = new() { Dock = DockStyle.Fill, Text = "Non applicare l'istituto del ravvedimento operoso (lett.c)" };
    private readonly CheckBox _successionCheckBox = new() { Dock = DockStyle.Fill, Text = "Agevolazione solo per il contribuente che effettua il ravvedimento (lett.d)" };

    /// <summary>
    /// The date a notice of assessment was served, when one is given.
    /// </summary>
    internal DateTime? AssessmentDate => _toDatePicker.Checked ? _toDatePicker.Value.Date : null;

    /// <summary>
    /// Ticked "lett.c": the ravvedimento is not applied.
    /// </summary>
    internal bool Excluded => _earlierPaymentCheckBox.Checked;

    /// <summary>
    /// Same as subscribing to Changed directly; the handler then runs on every selection, date or
    /// option change.
    /// </summary>
    internal void AddChangedHandler(EventHandler handler)
    {
        Changed += handler;
    }

    /// <summary>
    /// The starting state: the first collecting body, no dates, no options.
    /// </summary>
    internal void ApplyDefaults()
    {
        _fromDatePicker.Checked = false;
        _toDatePicker.Checked = false;
        _earlierPaymentCheckBox.Checked = false;
        _successionCheckBox.Checked = false;
        // Guards the assignment below, because setting SelectedIndex to 0 on an empty list throws.
        if (_organComboBox.Items.Count > 0)
        {
            _organComboBox.SelectedIndex = 0;
        }
        // Called explicitly because re-selecting the index that is already selected raises no
        // SelectedIndexChanged, yet the enabled state must still be refreshed; with the checkbox
        // handlers fired by the resets above, Changed may be raised several times.
        OrganChanged();
    }

    /// <summary>
    /// The dates and options apply only once a collecting body is chosen.
    /// </summary>
    private void OrganChanged(object? sender = null, EventArgs? e = null)
    {
        // SelectedIndex is -1 when nothing is selected, as after constructing with noExemption
        // true.
        bool chosen = _organComboBox.SelectedIndex >= 0;
        foreach (Control control in new Control[] { _fromDatePicker, _toDatePicker, _earlierPaymentCheckBox, _successionCheckBox })
        {
            control.Enabled = chosen;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void DateChanged(object? sender, EventArgs e)
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void OptionChanged(object? sender, EventArgs e)
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
