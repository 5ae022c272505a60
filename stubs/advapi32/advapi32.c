/*
 * Stand-in for Windows' advapi32.dll (CryptoAPI), which does not exist under Mono: only the
 * functions CRAWizConnector.CRAEncryptionHelper calls. A failure sets errno, which Mono hands to
 * Marshal.GetLastWin32Error as Windows hands it the last error. A CALG_MD5 hash
 * of the data, a CALG_RC4 key made of that hash's 16 bytes, unsalted, as the enhanced provider
 * derives it, and RC4 in place, from Debian's libcrypto. Mono maps the DLL name here through
 * TALLENEX.Wiz.Common.DAL.dll.config.
 *
 * Mono marshals the ANSI and VBByRefStr strings as UTF-8 and copies back as many bytes as the
 * string had characters, so the data comes in as UTF-8 characters, each turned back into the
 * Windows-1252 byte that Windows' ANSI marshalling would have handed over.
 */
#define OPENSSL_SUPPRESS_DEPRECATED
#include <openssl/md5.h>
#include <openssl/rc4.h>
#include <errno.h>
#include <string.h>

#define CALG_MD5 0x8003
#define CALG_RC4 0x6801
#define NTE_BAD_HASH ((int)0x80090002)
#define NTE_BAD_KEY ((int)0x80090003)
#define NTE_BAD_ALGID ((int)0x80090008)
#define ERROR_INVALID_PARAMETER 87
#define SLOTS 64

static MD5_CTX hashes[SLOTS];
static int hash_used[SLOTS];
static unsigned char keys[SLOTS][MD5_DIGEST_LENGTH];
static int key_used[SLOTS];

/* The Unicode characters of Windows-1252's bytes 0x80 to 0x9F. */
static const unsigned short cp1252_high[32] = {
    0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F,
    0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178};

static int fail(int error)
{
    errno = error;
    return 0;
}

/* Reads count UTF-8 characters from in and writes their Windows-1252 bytes to out. */
static void utf8_to_cp1252(const unsigned char *in, int count, unsigned char *out)
{
    for (int i = 0; i < count; i++) {
        unsigned int c = *in++;
        if (c >= 0xE0) { c = ((c & 0x0F) << 12) | ((in[0] & 0x3F) << 6) | (in[1] & 0x3F); in += 2; }
        else if (c >= 0xC0) { c = ((c & 0x1F) << 6) | (in[0] & 0x3F); in += 1; }
        out[i] = (unsigned char)c;
        for (int b = 0; b < 32; b++)
            if (cp1252_high[b] == c) out[i] = (unsigned char)(0x80 + b);
    }
}

static int rc4_in_place(int hKey, unsigned char *pbData, int *pdwDataLen)
{
    if (hKey <= 0 || hKey > SLOTS || !key_used[hKey - 1]) return fail(NTE_BAD_KEY);
    if (!pbData || !pdwDataLen || *pdwDataLen < 0) return fail(ERROR_INVALID_PARAMETER);
    int n = *pdwDataLen;
    unsigned char plain[n > 0 ? n : 1], out[n > 0 ? n : 1];
    RC4_KEY key;
    utf8_to_cp1252(pbData, n, plain);
    RC4_set_key(&key, MD5_DIGEST_LENGTH, keys[hKey - 1]);
    RC4(&key, (size_t)n, plain, out);
    memcpy(pbData, out, (size_t)n);
    return 1;
}

int CryptAcquireContextA(int *phProv, void *pszContainer, const char *pszProvider, int dwProvType, int dwFlags)
{
    if (!phProv) return fail(ERROR_INVALID_PARAMETER);
    *phProv = 1;
    return 1;
}

int CryptReleaseContext(int hProv, int dwFlags)
{
    return hProv == 1 ? 1 : fail(ERROR_INVALID_PARAMETER);
}

int CryptCreateHash(int hProv, int Algid, int hKey, int dwFlags, int *phHash)
{
    if (Algid != CALG_MD5) return fail(NTE_BAD_ALGID);
    for (int i = 0; i < SLOTS; i++) {
        if (hash_used[i]) continue;
        hash_used[i] = 1;
        MD5_Init(&hashes[i]);
        *phHash = i + 1;
        return 1;
    }
    return fail(NTE_BAD_HASH);
}

int CryptHashData(int hHash, const unsigned char *pbData, int dwDataLen, int dwFlags)
{
    if (hHash <= 0 || hHash > SLOTS || !hash_used[hHash - 1]) return fail(NTE_BAD_HASH);
    unsigned char bytes[dwDataLen > 0 ? dwDataLen : 1];
    utf8_to_cp1252(pbData, dwDataLen, bytes);
    MD5_Update(&hashes[hHash - 1], bytes, (size_t)dwDataLen);
    return 1;
}

int CryptDeriveKey(int hProv, int Algid, int hBaseData, int dwFlags, int *phKey)
{
    if (Algid != CALG_RC4) return fail(NTE_BAD_ALGID);
    if (hBaseData <= 0 || hBaseData > SLOTS || !hash_used[hBaseData - 1]) return fail(NTE_BAD_HASH);
    for (int i = 0; i < SLOTS; i++) {
        if (key_used[i]) continue;
        MD5_CTX copy = hashes[hBaseData - 1];
        MD5_Final(keys[i], &copy);
        key_used[i] = 1;
        *phKey = i + 1;
        return 1;
    }
    return fail(NTE_BAD_KEY);
}

int CryptEncrypt(int hKey, int hHash, int Final, int dwFlags, unsigned char *pbData, int *pdwDataLen, int dwBufLen)
{
    return rc4_in_place(hKey, pbData, pdwDataLen);
}

int CryptDecrypt(int hKey, int hHash, int Final, int dwFlags, unsigned char *pbData, int *pdwDataLen)
{
    return rc4_in_place(hKey, pbData, pdwDataLen);
}

int CryptDestroyHash(int hHash)
{
    if (hHash <= 0 || hHash > SLOTS || !hash_used[hHash - 1]) return fail(NTE_BAD_HASH);
    hash_used[hHash - 1] = 0;
    return 1;
}

int CryptDestroyKey(int hKey)
{
    if (hKey <= 0 || hKey > SLOTS || !key_used[hKey - 1]) return fail(NTE_BAD_KEY);
    key_used[hKey - 1] = 0;
    return 1;
}
