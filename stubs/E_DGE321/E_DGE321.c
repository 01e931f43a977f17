/*
 * Stand-in for E_DGE321.dll, the vendor's native library that GoMivolix asks for the address of
 * its redirect server (GE_GetURLW) and that frees the answer (GE_freeW). The real library knows
 * the vendor's server; this one takes the server's address from the environment variable
 * E_DGE321_URL (for example http://127.0.0.1:8080/go) and answers
 *     <E_DGE321_URL>?CAT=<category>&PRN=<product name>[&<additional parameter>]
 * as a UTF-16 string. Without the variable it fails (returns -1), as the real one does when it
 * finds no server. Strings are UTF-16 on both sides (CharSet.Unicode).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

static size_t utf16_length(const uint16_t *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
    {
        length++;
    }
    return length;
}

/* Appends an ASCII string to a UTF-16 buffer. */
static size_t append_ascii(uint16_t *buffer, size_t at, const char *text)
{
    while (*text != 0)
    {
        buffer[at++] = (unsigned char)*text++;
    }
    return at;
}

static size_t append_utf16(uint16_t *buffer, size_t at, const uint16_t *text)
{
    size_t length = utf16_length(text);
    memcpy(buffer + at, text, length * sizeof(uint16_t));
    return at + length;
}

EXPORT int GE_GetURLW(unsigned char bCategory, const uint16_t *pcDriverName, const uint16_t *pcAdditionalParam, uint16_t **pURL)
{
    const char *server = getenv("E_DGE321_URL");
    char category[16];
    size_t size;
    size_t at = 0;
    uint16_t *url;

    *pURL = NULL;
    if (server == NULL || *server == 0)
    {
        return -1;
    }
    snprintf(category, sizeof(category), "%u", (unsigned)bCategory);
    size = strlen(server) + strlen(category) + utf16_length(pcDriverName) + utf16_length(pcAdditionalParam) + 16;
    url = (uint16_t *)malloc(size * sizeof(uint16_t));
    if (url == NULL)
    {
        return -1;
    }
    at = append_ascii(url, at, server);
    at = append_ascii(url, at, "?CAT=");
    at = append_ascii(url, at, category);
    at = append_ascii(url, at, "&PRN=");
    at = append_utf16(url, at, pcDriverName);
    if (utf16_length(pcAdditionalParam) > 0)
    {
        at = append_ascii(url, at, "&");
        at = append_utf16(url, at, pcAdditionalParam);
    }
    url[at] = 0;
    *pURL = url;
    return 0;
}

EXPORT int GE_freeW(uint16_t *pURL)
{
    free(pURL);
    return 0;
}
