using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Identità del firmatario del pacchetto aggiornamento: verifica della firma digitale via
/// WinVerifyTrust nativo ed estrazione dell'impronta SHA-256 della chiave pubblica del
/// certificato del firmatario.
/// </summary>
internal static class AuthenticodeHelper
{
    [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(nint hwnd, ref Guid actionId, ref TrustData data);

    /// <summary>
    /// Verifica la firma del file e restituisce l'impronta SHA-256 (maiuscola, come
    /// Convert.ToHexString) della chiave pubblica del certificato del firmatario. Lancia
    /// InvalidDataException se la firma manca o non è valida.
    /// </summary>
    internal static string ComputeSignerKeyHash(string filePath)
    {
        var fileInfo = new TrustFileInfo { StructSize = (uint)Marshal.SizeOf<TrustFileInfo>(), FilePath = filePath };
        var fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<TrustFileInfo>());
        try {
            Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
            var trustData = new TrustData {
                StructSize = (uint)Marshal.SizeOf<TrustData>(),
                UiChoice = 2, // WTD_UI_NONE: nessuna finestra, l'utente è già dentro l'applicazione
                RevocationChecks = 1, // WTD_REVOKE_WHOLECHAIN
                UnionChoice = 1, // WTD_CHOICE_FILE
                FileInfoPointer = fileInfoPointer,
                ProviderFlags = 0x80 // WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT
            };
            var actionId = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
            // A window handle of -1 keeps WinVerifyTrust from showing any UI. Any nonzero result
            // rejects the file, whether it is unsigned, altered or revoked.
            if (WinVerifyTrust((nint)(-1), ref actionId, ref trustData) is not 0)
                throw new InvalidDataException("Firma digitale dell'applicazione non valida o assente.");
            // The certificate is read only after the trust check passes. The hash covers the
            // public key alone, so a reissued certificate with the same key gives the same hash.
            using var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
            // A 32-byte SHA-256 digest gives 64 uppercase hex characters.
            return Convert.ToHexString(SHA256.HashData(certificate.GetPublicKey()));
        } finally {
            // DestroyStructure frees the path string marshalled by StructureToPtr, so it must run
            // before FreeHGlobal releases the block.
            Marshal.DestroyStructure<TrustFileInfo>(fileInfoPointer);
            Marshal.FreeHGlobal(fileInfoPointer);
        }
    }

    /// <summary>
    /// Field order and types must mirror the native WINTRUST_FILE_INFO. Using nint keeps pointers
    /// and handles the right size on both 32-bit and 64-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct TrustFileInfo
    {
        internal uint StructSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string FilePath;
        internal nint FileHandle;
        internal nint KnownSubject;
    }

    /// <summary>
    /// This mirrors WINTRUST_DATA. StateAction left at 0 keeps no verification state open, so no
    /// closing call is needed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct TrustData
    {
        internal uint StructSize;
        internal nint PolicyCallbackData;
        internal nint SipClientData;
        internal uint UiChoice;
        internal uint RevocationChecks;
        internal uint UnionChoice;
        internal nint FileInfoPointer;
        internal uint StateAction;
        internal nint StateData;
        internal nint UrlReference;
        internal uint ProviderFlags;
        internal uint UiContext;
    }
}

namespace RavvedimentoCalc
{
    internal sealed record ApplicationUpdate(int Schema, bool Available, string? Channel, string? Version, string? Url, string? Sha256, long SizeBytes, string? Notes) {
        public string? Authorization { get; init; }
        public string? PublisherKey { get; init; }
    }
}
