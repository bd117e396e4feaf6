/*
 * Lists procedure states and wraps a string-keyed lookup table in a private struct.
 */
using System.Runtime.InteropServices;

enum ProcedureStatus
{
	None,
	Pvc,
	Schema,
	SchemaAfterPvc,
	Preclusive,
	Uncertain
}

static class LookupHolder
{
	[StructLayout(LayoutKind.Auto)]
	struct LookupState
	{
		public Dictionary<string, LookupKey> entries;
	}
}
