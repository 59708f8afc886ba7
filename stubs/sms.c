/* Stand-in for sms.dll on Linux: the SIM's phone number comes from ZENDENEX_PHONE_NUMBER; without
 * it the device has no SIM and the call fails. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Fills address with a 4-byte length and the null-terminated UTF-16 number (256 characters at
 * most); returns 0 on success. */
void *SmsGetPhoneNumber(unsigned char *address)
{
    const char *number = getenv("ZENDENEX_PHONE_NUMBER");
    if (!number || !*number) return (void *)(intptr_t)0x80004005; /* E_FAIL */
    int32_t n = (int32_t)strlen(number);
    if (n > 255) n = 255;
    memcpy(address, &n, 4);
    uint16_t *w = (uint16_t *)(address + 4);
    for (int i = 0; i < n; i++) w[i] = (unsigned char)number[i];
    w[n] = 0;
    return NULL;
}
