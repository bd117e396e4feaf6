using System.Reflection;

// Mono's Windows Forms keeps one set of native windows: tests that open windows run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Reads a window's private controls by field name, as the user sees them on screen.
/// </summary>
internal static class TestSupport
{
    internal static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    internal static Button Button(Control root, string text)
    {
        return ControlTreeExtensions.EnumerateControls(root).OfType<Button>().First(b => b.Text == text);
    }
}
