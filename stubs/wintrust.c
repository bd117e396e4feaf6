/*
 * Stand-in for Windows' WinVerifyTrust (wintrust.dll), which these machines lack. Mono maps
 * wintrust.dll to this library (libwintrust-standin.so) through the dllmap in the program's config.
 * It answers only whether the file named in WINTRUST_FILE_INFO carries an Authenticode signature
 * at all: a PE file whose security directory holds a PKCS#7 WIN_CERTIFICATE gives 0. It checks
 * no chain, revocation or digest. Build: gcc -shared -fPIC -o libwintrust-standin.so stubs/wintrust.c
 */
#include <stdint.h>
#include <stdio.h>

#define TRUST_E_NOSIGNATURE 0x800B0100u
#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003u
#define TRUST_E_PROVIDER_UNKNOWN 0x800B0001u

typedef struct {
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

static uint32_t read32(FILE *file, long offset)
{
    unsigned char b[4] = {0};
    if (fseek(file, offset, SEEK_SET) != 0 || fread(b, 1, 4, file) != 4)
        return 0;
    return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24;
}

/* The UTF-16 path as UTF-8. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

int32_t WinVerifyTrust(void *hwnd, void *actionId, WINTRUST_DATA *data)
{
    char path[4096];
    if (data == NULL || data->dwUnionChoice != 1 || data->pFile == NULL || data->pFile->pcwszFilePath == NULL)
        return (int32_t)TRUST_E_PROVIDER_UNKNOWN;
    to_utf8(data->pFile->pcwszFilePath, path, sizeof path);
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return (int32_t)TRUST_E_SUBJECT_FORM_UNKNOWN;
    uint32_t result = TRUST_E_SUBJECT_FORM_UNKNOWN;
    long pe = (long)read32(file, 0x3C);
    if ((read32(file, 0) & 0xFFFF) == 0x5A4D && read32(file, pe) == 0x4550) {
        /* Optional header magic: 0x10B (PE32) puts the security directory at 128, 0x20B (PE32+) at 144. */
        uint32_t magic = read32(file, pe + 24) & 0xFFFF;
        long directory = pe + 24 + (magic == 0x20B ? 144 : 128);
        uint32_t offset = read32(file, directory), size = read32(file, directory + 4);
        /* WIN_CERTIFICATE: dwLength, wRevision, wCertificateType 2 = WIN_CERT_TYPE_PKCS_SIGNED_DATA. */
        result = offset != 0 && size >= 8 && read32(file, offset + 4) >> 16 == 2 ? 0 : TRUST_E_NOSIGNATURE;
    }
    fclose(file);
    return (int32_t)result;
}
