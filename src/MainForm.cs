/*
 * Supplies validation hooks and lazily walks a control tree.
 */
using System.Net.Http;
using System.Text.Json;
using System.Net.NetworkInformation;
using System.Windows.Forms;

interface IValidatorProvider
{
	IValidationHook GetValidator();
}

static class ControlTreeExtensions
{
	/// <summary>
	/// Pre-order and depth-first: each control comes before its children, and recursion depth
	/// equals nesting depth.
	/// </summary>
	internal static IEnumerable<Control> EnumerateControls(Control parent)
	{
		foreach (Control control in parent.Controls)
		{
			yield return control;
			foreach (Control child in EnumerateControls(control))
			{
				yield return child;
			}
		}
	}
}
